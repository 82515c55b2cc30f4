<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popRuleFixedValueEntry" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxNavBar" TagPrefix="dxnb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server" id="Head1"><title>GalveVo</title>
<script type="text/javascript">
  // Hands the value typed to the screen that opened the popup (cpParentReturnMethod, set by the page) and closes it.
  function returnFixedValue() {
    var v = document.getElementById('txtFixedValue').value, m = cbpMain.cpParentReturnMethod, p = cbpMain.cpParentPopup;
    if (typeof m == 'function') m(v);
    if (p && p.Hide) p.Hide();
  }
</script>
</head>
<body>
<form id="form1" runat="server">
  <dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
  <dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" ClientInstanceName="cbpMain" OnCallback="cbpMain_CallBack">
    <PanelCollection>
      <dxp:PanelContent ID="PanelContent6" runat="server">
        <dxnb:ASPxNavBar ID="navbarColValueSelectOptions" runat="server" />
        <label for="txtFixedValue">Fixed value</label>
        <input type="text" id="txtFixedValue" />
        <input type="button" value="OK" onclick="returnFixedValue();" />
      </dxp:PanelContent>
    </PanelCollection>
  </dxcp:ASPxCallbackPanel>
</form>
</body>
</html>

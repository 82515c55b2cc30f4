<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popRuleFixedValueEntry" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxNavBar" TagPrefix="dxnb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server" id="Head1"><title>GalveVo</title>
<script type="text/javascript">
  // Hands the value typed to the screen that opened the popup and closes it: its function and popup are named by the
  // query's returnJSMethod and parentPopup (hdnControl), on the window that holds the popup.
  function returnFixedValue() {
    var v = document.getElementById('txtFixedValue').value, m = window.parent[hdnControl.Get('parentReturnJSMethod')], p = window.parent[hdnControl.Get('parentPopup')];
    if (typeof m == 'function') m('fixedvalue', v);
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

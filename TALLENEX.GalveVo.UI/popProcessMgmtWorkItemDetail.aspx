<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popProcessMgmtWorkItemDetail" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server" id="Head1"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
  <dxcp:ASPxCallbackPanel ID="cbpWorkItemDetail" runat="server">
    <PanelCollection>
      <dxp:PanelContent ID="cbpWorkItemDetailControlContent" runat="server">
      </dxp:PanelContent>
    </PanelCollection>
  </dxcp:ASPxCallbackPanel>
  <dxcp:ASPxCallbackPanel ID="WorkItemDetail" runat="server" OnCallback="WorkItemDetail_Callback" />
</form>
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popColumnPicker" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxLoadingPanel" TagPrefix="dxlp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server" id="Head1"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
  <asp:ObjectDataSource ID="dsColumns" runat="server">
    <SelectParameters><asp:Parameter Name="selEntityId" /></SelectParameters>
  </asp:ObjectDataSource>
  <dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
  <dxcb:ASPxCallback ID="cbkUseColumns" runat="server" OnCallback="cbkUseColumns_Callback" />
  <dxe:ASPxLabel ID="lblMessage" runat="server" />
  <dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" OnCallback="cbpMain_CallBack">
    <PanelCollection>
      <dxp:PanelContent ID="PanelContent2" runat="server">
        <dxlp:ASPxLoadingPanel ID="fakeLoadingPanel" runat="server" />
        <dxwgv:ASPxGridView ID="grdColumnPicker" runat="server" OnPageIndexChanged="grdColumnPicker_PageIndexChanged" />
      </dxp:PanelContent>
    </PanelCollection>
  </dxcp:ASPxCallbackPanel>
</form>
</body>
</html>

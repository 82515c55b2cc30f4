<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popMappingColumnSelection" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
  <dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
  <dxrp:ASPxRoundPanel ID="pnlFieldSelection" runat="server">
    <PanelCollection>
      <dxp:PanelContent ID="PanelContent3" runat="server">
        <dxwgv:ASPxGridView ID="grdColumnOrder" runat="server" OnCustomCallback="grdColumnOrder_CustomCallback" />
        <asp:SqlDataSource ID="SqlDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
        <dxe:ASPxButton ID="cmdClose" runat="server" />
      </dxp:PanelContent>
    </PanelCollection>
  </dxrp:ASPxRoundPanel>
</form>
</body>
</html>

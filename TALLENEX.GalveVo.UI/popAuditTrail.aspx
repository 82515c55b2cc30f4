<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popAuditTrail" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTabControl" TagPrefix="dxtc" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
  <dxrp:ASPxRoundPanel ID="ASPxRoundPanel1" runat="server">
    <PanelCollection>
      <dxp:PanelContent ID="PanelContent3" runat="server">
        <dxtc:ASPxPageControl ID="ASPxPageControl1" runat="server">
          <TabPages>
          </TabPages>
        </dxtc:ASPxPageControl>
        <dxwgv:ASPxGridView ID="ASPxGridView3" runat="server" />
        <asp:SqlDataSource ID="SqlDataSource3" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
        <dxwgv:ASPxGridView ID="ASPxGridView4" runat="server" />
        <asp:SqlDataSource ID="SqlDataSource4" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
      </dxp:PanelContent>
    </PanelCollection>
  </dxrp:ASPxRoundPanel>
</form>
</body>
</html>

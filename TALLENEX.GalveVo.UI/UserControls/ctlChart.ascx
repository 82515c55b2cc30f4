<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlChart" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<dxcp:ASPxCallbackPanel ID="ASPxCallbackPanel1" runat="server" />
<asp:Label ID="lblChartTitle" runat="server" />
<dxp:ASPxPanel ID="pnlChart" runat="server">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent1" runat="server">
      <asp:Label ID="lblChartSubTitle" runat="server" />
    </dxp:PanelContent>
  </PanelCollection>
</dxp:ASPxPanel>
<dxpc:ASPxPopupControl ID="popSearch" runat="server" />
<dxe:ASPxLabel ID="ASPxLabel1" runat="server" />

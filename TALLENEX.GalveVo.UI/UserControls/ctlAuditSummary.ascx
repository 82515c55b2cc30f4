<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlAuditSummary" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView.Export" TagPrefix="dxwgv2" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<dxwgv2:ASPxGridViewExporter ID="gridExporter" runat="server" />
<dxwgv:ASPxGridView ID="gvwAuditItemGridView" runat="server" OnHtmlRowPrepared="gvwAuditItemGridView_HtmlRowPrepared" />
<asp:SqlDataSource ID="AuditInterfaceDataSource" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
<dxpc:ASPxPopupControl ID="popup" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
      <dxcp:ASPxCallbackPanel ID="cpPopup" runat="server">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent3" runat="server">
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxm:ASPxMenu ID="mnuToolbar" runat="server" OnItemClick="mnuToolbar_ItemClick" />

<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlDashboard" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Data.Linq" TagPrefix="dxdl" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxClasses" TagPrefix="dxw" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView.Export" TagPrefix="dxwgv2" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPivotGrid" TagPrefix="dxpg" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTabControl" TagPrefix="dxtc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.XtraCharts.Web" TagPrefix="dxchartsui" %>
<dxrp:ASPxRoundPanel ID="rplTotals" runat="server">
  <PanelCollection>
    <dxp:PanelContent ID="pnlExceptionTotalsContent" runat="server">
      <dxwgv2:ASPxGridViewExporter ID="gridExportTotals" runat="server" />
      <dxe:ASPxLabel ID="lblTitle" runat="server" />
      <dxpg:ASPxPivotGrid ID="pvtGridExceptions" runat="server" />
      <dxdl:LinqServerModeDataSource ID="dsExceptionsPivotGrid" runat="server" />
      <dxcp:ASPxCallbackPanel ID="cbpRefreshChart" runat="server" />
      <dxchartsui:WebChartControl ID="dynamicChart1" runat="server" />
      <dxchartsui:WebChartControl ID="dynamicChart2" runat="server" />
      <dxchartsui:WebChartControl ID="dynamicChart3" runat="server" />
      <dxtc:ASPxPageControl ID="pgcDashboard" runat="server">
        <TabPages>
          <dxtc:TabPage Name="Tab1" Text="Tab1">
            <ContentCollection>
              <dxw:ContentControl ID="ContentControl2" runat="server">
                <dxwgv2:ASPxGridViewExporter ID="gridExportOutbound" runat="server" />
                <dxwgv:ASPxGridView ID="gvwOutboundDashbound" runat="server" />
                <dxdl:LinqServerModeDataSource ID="dsActivities" runat="server" />
              </dxw:ContentControl>
            </ContentCollection>
          </dxtc:TabPage>
          <dxtc:TabPage Name="Tab2" Text="Tab2">
            <ContentCollection>
              <dxw:ContentControl ID="inboxContent" runat="server">
              </dxw:ContentControl>
            </ContentCollection>
          </dxtc:TabPage>
        </TabPages>
      </dxtc:ASPxPageControl>
    </dxp:PanelContent>
  </PanelCollection>
</dxrp:ASPxRoundPanel>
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
<dxdl:LinqServerModeDataSource ID="ExceptionsSummary" runat="server" OnSelecting="ExceptionsSummary_Selecting" />
<dxdl:LinqServerModeDataSource ID="ActivitiesLog" runat="server" OnSelecting="ActivitiesLog_Selecting" />
<dxcp:ASPxCallbackPanel ID="RefreshChart" runat="server" OnCallback="RefreshChart_Callback" />
<dxpg:ASPxPivotGrid ID="GridExceptions" runat="server" OnFieldValueDisplayText="GridExceptions_FieldValueDisplayText" />

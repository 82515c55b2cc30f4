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
      <%-- Pending exceptions by process and severity (DashBoardHelper.GetExceptionPivotGridDataSource through dsExceptionsPivotGrid's Selecting). --%>
      <dxpg:ASPxPivotGrid ID="pvtGridExceptions" runat="server" DataSourceID="dsExceptionsPivotGrid" OnFieldValueDisplayText="GridExceptions_FieldValueDisplayText">
        <Fields>
          <dxpg:PivotGridField ID="fieldProcess" FieldName="ProcessName" Caption="Process" Area="RowArea" AreaIndex="0" />
          <dxpg:PivotGridField ID="fieldSeverity" FieldName="Severity" Caption="Severity" Area="ColumnArea" AreaIndex="0" />
          <dxpg:PivotGridField ID="fTotals" FieldName="Exceptions" Caption="Exceptions" Area="DataArea" AreaIndex="0" />
          <dxpg:PivotGridField ID="fOverwrites" FieldName="LastRunExceptions" Caption="Overwrites" Area="DataArea" AreaIndex="1" />
          <dxpg:PivotGridField ID="PivotGridField1" FieldName="AcitvityOrder" Caption="Activity order" Area="FilterArea" Visible="False" />
        </Fields>
      </dxpg:ASPxPivotGrid>
      <dxdl:LinqServerModeDataSource ID="dsExceptionsPivotGrid" runat="server" />
      <dxcp:ASPxCallbackPanel ID="cbpRefreshChart" runat="server" OnCallback="RefreshChart_Callback" />
      <dxchartsui:WebChartControl ID="dynamicChart1" runat="server" />
      <dxchartsui:WebChartControl ID="dynamicChart2" runat="server" />
      <dxchartsui:WebChartControl ID="dynamicChart3" runat="server" />
      <dxtc:ASPxPageControl ID="pgcDashboard" runat="server">
        <TabPages>
          <dxtc:TabPage Name="Tab1" Text="Last runs">
            <ContentCollection>
              <dxw:ContentControl ID="ContentControl2" runat="server">
                <dxwgv2:ASPxGridViewExporter ID="gridExportOutbound" runat="server" />
                <%-- The last run of each process and data source (DashBoardHelper.GetActivitiesLog through dsActivities' Selecting). --%>
                <dxwgv:ASPxGridView ID="gvwOutboundDashbound" runat="server" DataSourceID="dsActivities" KeyFieldName="log_id">
                  <Columns>
                    <dxwgv:GridViewDataTextColumn FieldName="Process" Caption="Process" />
                    <dxwgv:GridViewDataTextColumn FieldName="Status" Caption="Status" />
                    <dxwgv:GridViewDataTextColumn FieldName="Exceptions" Caption="Exceptions" />
                    <dxwgv:GridViewDataTextColumn FieldName="start_time" Caption="Start" />
                    <dxwgv:GridViewDataTextColumn FieldName="end_time" Caption="End" />
                    <dxwgv:GridViewDataTextColumn FieldName="insert_count" Caption="Inserted" />
                    <dxwgv:GridViewDataTextColumn FieldName="update_count" Caption="Updated" />
                    <dxwgv:GridViewDataTextColumn FieldName="Alert_desc" Caption="Alert" />
                  </Columns>
                </dxwgv:ASPxGridView>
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

<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlViewLog" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView.Export" TagPrefix="dxwgv2" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxSplitter" TagPrefix="dxsp" %>
<dxrp:ASPxRoundPanel ID="rplHeader" runat="server">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent1" runat="server">
      <dxsp:ASPxSplitter ID="viewLogsSplitter" runat="server">
        <Panes>
          <dxsp:SplitterPane Name="Pane1">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="LHSPane" runat="server">
                <dxcp:ASPxCallbackPanel ID="cbpViewLogSearch" runat="server" ClientInstanceName="cbpViewLogsSearch" OnCallback="cbpViewLogSearch_CallBack">
                  <PanelCollection>
                    <dxp:PanelContent ID="PanelContent2" runat="server">
                      <dxe:ASPxLabel ID="ASPxLabel1" runat="server" Text="Process (names separated by ;)" />
                      <dxe:ASPxDropDownEdit ID="cboProcess" runat="server" />
                      <dxe:ASPxLabel ID="ASPxLabel2" runat="server" Text="From" />
                      <dxe:ASPxDateEdit ID="cboFromDate" runat="server" />
                      <dxe:ASPxTimeEdit ID="cboFromTime" runat="server" />
                      <dxe:ASPxLabel ID="ASPxLabel3" runat="server" Text="To" />
                      <dxe:ASPxDateEdit ID="cboToDate" runat="server" />
                      <dxe:ASPxTimeEdit ID="cboToTime" runat="server" />
                      <dxe:ASPxLabel ID="ASPxLabel4" runat="server" Text="Severity (separated by ;)" />
                      <dxe:ASPxDropDownEdit ID="cboSeverity" runat="server" />
                      <dxe:ASPxButton ID="cmdClear" runat="server" Text="Clear">
                        <ClientSideEvents Click="function(s, e) { e.processOnServer = false; cbpViewLogsSearch.PerformCallback('cmd~clear'); cbpViewLogs.PerformCallback('cmd~clear'); }" />
                      </dxe:ASPxButton>
                      <dxe:ASPxButton ID="cmdApply" runat="server" Text="Apply">
                        <ClientSideEvents Click="function(s, e) { e.processOnServer = false; cbpViewLogs.PerformCallback('cmd~select'); }" />
                      </dxe:ASPxButton>
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
                <%-- The log rows of adm.process_log (written by 028 LoggingManager); Apply filters them by the search above. --%>
                <dxcp:ASPxCallbackPanel ID="cbpViewLogs" runat="server" ClientInstanceName="cbpViewLogs" OnCallback="cbpViewLogs_CallBack">
                  <PanelCollection>
                    <dxp:PanelContent runat="server">
                      <dxwgv:ASPxGridView ID="grd" runat="server" ClientInstanceName="c_grid" DataSourceID="SqlDataSource2" KeyFieldName="log_id" OnCustomCallback="c_grid_CustomCallback">
                        <Columns>
                          <dxwgv:GridViewDataTextColumn FieldName="log_id" Caption="Log id" />
                          <dxwgv:GridViewDataTextColumn FieldName="process_name" Caption="Process" />
                          <dxwgv:GridViewDataTextColumn FieldName="data_source_name" Caption="Data source" />
                          <dxwgv:GridViewDataTextColumn FieldName="status" Caption="Status" />
                          <dxwgv:GridViewDataTextColumn FieldName="exception_count" Caption="Exceptions" />
                          <dxwgv:GridViewDataTextColumn FieldName="insert_count" Caption="Inserted" />
                          <dxwgv:GridViewDataTextColumn FieldName="update_count" Caption="Updated" />
                          <dxwgv:GridViewDataTextColumn FieldName="start_time" Caption="Start" />
                          <dxwgv:GridViewDataTextColumn FieldName="end_time" Caption="End" />
                          <dxwgv:GridViewDataTextColumn FieldName="alert_severity" Caption="Severity" />
                          <dxwgv:GridViewDataTextColumn FieldName="alert_desc" Caption="Alert" />
                          <dxwgv:GridViewDataTextColumn FieldName="duration" Caption="Duration" />
                        </Columns>
                        <SettingsPager PageSize="20" />
                      </dxwgv:ASPxGridView>
                      <%-- The grid's custom command ExportCSV (c_grid_CustomCallback) sent as a postback, so the file downloads. --%>
                      <dxe:ASPxButton ID="cmdExportCsv" runat="server" Text="Export to CSV">
                        <ClientSideEvents Click="function(s, e) { e.processOnServer = false; __doPostBack(c_grid.id.split('_').join('$'), 'CUSTOM|ExportCSV~1'); }" />
                      </dxe:ASPxButton>
                      <dxwgv2:ASPxGridViewExporter ID="grid_Exporter" runat="server" GridViewID="grd" FileName="ProcessLog" />
                      <asp:SqlDataSource ID="SqlDataSource2" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient"
                        SelectCommand="SELECT log_id, process_name, data_source_name, status, exception_count, insert_count, update_count, start_time, end_time, alert_severity, alert_desc, duration FROM adm.process_log ORDER BY log_id DESC" />
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
              </dxsp:SplitterContentControl>
            </ContentCollection>
          </dxsp:SplitterPane>
        </Panes>
      </dxsp:ASPxSplitter>
    </dxp:PanelContent>
  </PanelCollection>
</dxrp:ASPxRoundPanel>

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
                <dxcp:ASPxCallbackPanel ID="cbpViewLogSearch" runat="server" OnCallback="cbpViewLogSearch_CallBack">
                  <PanelCollection>
                    <dxp:PanelContent ID="PanelContent2" runat="server">
                      <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
                      <dxe:ASPxDropDownEdit ID="cboProcess" runat="server" />
                      <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
                      <dxe:ASPxDateEdit ID="cboFromDate" runat="server" />
                      <dxe:ASPxTimeEdit ID="cboFromTime" runat="server" />
                      <dxe:ASPxLabel ID="ASPxLabel3" runat="server" />
                      <dxe:ASPxDateEdit ID="cboToDate" runat="server" />
                      <dxe:ASPxTimeEdit ID="cboToTime" runat="server" />
                      <dxe:ASPxLabel ID="ASPxLabel4" runat="server" />
                      <dxe:ASPxDropDownEdit ID="cboSeverity" runat="server" />
                      <dxe:ASPxButton ID="cmdClear" runat="server" />
                      <dxe:ASPxButton ID="cmdApply" runat="server" />
                      <dxcp:ASPxCallbackPanel ID="cbpViewLogs" runat="server" OnCallback="cbpViewLogs_CallBack" />
                      <dxwgv:ASPxGridView ID="grd" runat="server" />
                      <dxwgv2:ASPxGridViewExporter ID="grid_Exporter" runat="server" />
                      <asp:SqlDataSource ID="SqlDataSource2" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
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
<dxwgv:ASPxGridView ID="c_grid" runat="server" OnCustomCallback="c_grid_CustomCallback" />

<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlExceptionMatchingDetail" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<dxm:ASPxPopupMenu ID="popContextMenu1" runat="server" />
<dxrp:ASPxRoundPanel ID="ASPxRoundPanel1" runat="server">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent2" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbkMatching" runat="server" />
      <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
      <dxe:ASPxTextBox ID="txtRuleId" runat="server" />
      <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
      <dxe:ASPxTextBox ID="txtMatchRuleTitle" runat="server" />
      <dxe:ASPxButton ID="btnApplyMatch" runat="server" />
      <asp:SqlDataSource ID="sqlGetMatchingRules" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient">
        <SelectParameters><asp:Parameter Name="matchRuleID" /></SelectParameters>
      </asp:SqlDataSource>
      <dxcp:ASPxCallbackPanel ID="cbkApplyMatch" runat="server" OnCallback="cbkApplyMatch_CallBack" />
      <dxwgv:ASPxGridView ID="grdMatching" runat="server" OnCustomCallback="grdMatching_Callback" OnCellEditorInitialize="grdMatching_CellEditorInitialize" OnHtmlRowCreated="grdMatching_HtmlRowCreated" OnHtmlDataCellPrepared="grdMatching_HtmlDataCellPrepared" OnDataBound="grdMatching_DataBound">
        <Columns>
          <dxwgv:GridViewDataTextColumn Name="tplcbSelected">
            <DataItemTemplate>
              <dxe:ASPxCheckBox ID="cbSelected" runat="server" OnLoad="cbSelected_Load" />
            </DataItemTemplate>
          </dxwgv:GridViewDataTextColumn>
        </Columns>
      </dxwgv:ASPxGridView>
      <asp:SqlDataSource ID="AttributesDataSource" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
      <asp:SqlDataSource ID="MatchActionDataSource" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
      <asp:SqlDataSource ID="MatchingResultsDataSource" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient">
        <SelectParameters><asp:Parameter Name="matchRuleID" /><asp:Parameter Name="DataSourceID" /></SelectParameters>
      </asp:SqlDataSource>
      <asp:SqlDataSource ID="MatchSelectedDataSource" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient">
        <UpdateParameters><asp:Parameter Name="MatchResultID" /><asp:Parameter Name="MatchId" /></UpdateParameters>
        <SelectParameters><asp:Parameter Name="RuleID" /><asp:Parameter Name="DataSourceGroupId" /><asp:Parameter Name="MatchId" /></SelectParameters>
      </asp:SqlDataSource>
      <dxwgv:ASPxGridView ID="grdOtherMatching" runat="server">
        <Columns>
          <dxwgv:GridViewDataTextColumn Name="tplcbOther1Selected">
            <DataItemTemplate>
              <dxe:ASPxCheckBox ID="cbOther1Selected" runat="server" OnLoad="cbOther1Selected_Load" />
            </DataItemTemplate>
          </dxwgv:GridViewDataTextColumn>
        </Columns>
      </dxwgv:ASPxGridView>
      <asp:SqlDataSource ID="MatchingResultsDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient">
        <SelectParameters><asp:Parameter Name="matchRuleID" /><asp:Parameter Name="DataSourceID" /></SelectParameters>
      </asp:SqlDataSource>
      <dxwgv:ASPxGridView ID="grdOtherMatching2" runat="server">
        <Columns>
          <dxwgv:GridViewDataTextColumn Name="tplcbOther2Selected">
            <DataItemTemplate>
              <dxe:ASPxCheckBox ID="cbOther2Selected" runat="server" OnLoad="cbOther2Selected_Load" />
            </DataItemTemplate>
          </dxwgv:GridViewDataTextColumn>
        </Columns>
      </dxwgv:ASPxGridView>
      <asp:SqlDataSource ID="MatchingResultsDataSource2" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient">
        <SelectParameters><asp:Parameter Name="matchRuleID" /><asp:Parameter Name="DataSourceID" /></SelectParameters>
      </asp:SqlDataSource>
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

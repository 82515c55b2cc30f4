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
      <dxe:ASPxButton ID="btnApplyMatch" runat="server" Text="Apply match" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){cbkApplyMatch.PerformCallback('1');}" />
      </dxe:ASPxButton>
      <%-- The matching rule (master rule id) whose results are shown: its current version's name. --%>
      <asp:SqlDataSource ID="sqlGetMatchingRules" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient"
        SelectCommand="SELECT rule_name AS name FROM adm.rules WHERE master_rule_id = @matchRuleID AND enabled = 1">
        <SelectParameters><asp:Parameter Name="matchRuleID" Type="Int32" /></SelectParameters>
      </asp:SqlDataSource>
      <dxcp:ASPxCallbackPanel ID="cbkApplyMatch" runat="server" ClientInstanceName="cbkApplyMatch" OnCallback="cbkApplyMatch_CallBack" />
      <dxwgv:ASPxGridView ID="grdMatching" runat="server" ClientInstanceName="grdMatching" DataSourceID="MatchingResultsDataSource" KeyFieldName="matchID" OnCustomCallback="grdMatching_Callback" OnCellEditorInitialize="grdMatching_CellEditorInitialize" OnHtmlRowCreated="grdMatching_HtmlRowCreated" OnHtmlDataCellPrepared="grdMatching_HtmlDataCellPrepared" OnDataBound="grdMatching_DataBound">
        <Columns>
          <dxwgv:GridViewDataTextColumn Name="tplcbSelected">
            <DataItemTemplate>
              <%-- Ticking a row's box makes it the one chosen match (grdMatching_Callback takes the row's index). --%>
              <dxe:ASPxCheckBox ID="cbSelected" runat="server" OnLoad="cbSelected_Load" ClientSideEvents-CheckedChanged='<%# "function(s,e){grdMatching.PerformCallback(\"" + Container.VisibleIndex + "\");}" %>' />
            </DataItemTemplate>
          </dxwgv:GridViewDataTextColumn>
          <dxwgv:GridViewDataTextColumn FieldName="MatchResultID" Caption="Bucket" />
          <dxwgv:GridViewDataTextColumn FieldName="ac_id" Caption="Row" />
          <dxwgv:GridViewDataTextColumn FieldName="status" Caption="Quality" />
        </Columns>
      </dxwgv:ASPxGridView>
      <asp:SqlDataSource ID="AttributesDataSource" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
      <asp:SqlDataSource ID="MatchActionDataSource" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
      <%-- The rows of one data source (adm.row_source) that the matching rule's buckets hold: a row's match
           (adm.match_no_hash) is matchID, its bucket MatchResultID, the matching rule version RuleId. --%>
      <asp:SqlDataSource ID="MatchingResultsDataSource" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient"
        SelectCommand="SELECT m.match_id AS matchID, m.bucket_id AS MatchResultID, m.parent_rule_id AS RuleId, rs.source_id AS DataSourceGroupId, m.ac_id, s.status FROM adm.match_no_hash m JOIN adm.bucket_no_hash b ON b.bucket_id = m.bucket_id JOIN adm.row_source rs ON rs.ac_id = m.ac_id JOIN adm.matching_status s ON s.status_id = m.status_id WHERE b.matching_rule_id = @matchRuleID AND rs.source_id = @DataSourceID AND m.bucket_is_active = 1 ORDER BY m.bucket_id, m.match_id">
        <SelectParameters><asp:Parameter Name="matchRuleID" Type="Int32" /><asp:Parameter Name="DataSourceID" Type="Int64" /></SelectParameters>
      </asp:SqlDataSource>
      <%-- A chosen match is the row's match marked actioned in its bucket. --%>
      <asp:SqlDataSource ID="MatchSelectedDataSource" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient"
        SelectCommand="SELECT COUNT(*) AS cbSelected FROM adm.match_no_hash m JOIN adm.row_source rs ON rs.ac_id = m.ac_id WHERE m.match_id = @MatchId AND m.parent_rule_id = @RuleID AND rs.source_id = @DataSourceGroupId AND m.actioned = 1"
        UpdateCommand="UPDATE adm.match_no_hash SET actioned = 1 WHERE match_id = @MatchId AND bucket_id = @MatchResultID">
        <UpdateParameters><asp:Parameter Name="MatchResultID" Type="Int64" /><asp:Parameter Name="MatchId" Type="Int64" /></UpdateParameters>
        <SelectParameters><asp:Parameter Name="RuleID" Type="Int32" /><asp:Parameter Name="DataSourceGroupId" Type="Int64" /><asp:Parameter Name="MatchId" Type="Int64" /></SelectParameters>
      </asp:SqlDataSource>
      <dxwgv:ASPxGridView ID="grdOtherMatching" runat="server" DataSourceID="MatchingResultsDataSource1" KeyFieldName="matchID">
        <Columns>
          <dxwgv:GridViewDataTextColumn Name="tplcbOther1Selected">
            <DataItemTemplate>
              <dxe:ASPxCheckBox ID="cbOther1Selected" runat="server" OnLoad="cbOther1Selected_Load" />
            </DataItemTemplate>
          </dxwgv:GridViewDataTextColumn>
          <dxwgv:GridViewDataTextColumn FieldName="MatchResultID" Caption="Bucket" />
          <dxwgv:GridViewDataTextColumn FieldName="ac_id" Caption="Row" />
          <dxwgv:GridViewDataTextColumn FieldName="status" Caption="Quality" />
        </Columns>
      </dxwgv:ASPxGridView>
      <%-- The rows of one data source (adm.row_source) that the matching rule's buckets hold: a row's match
           (adm.match_no_hash) is matchID, its bucket MatchResultID, the matching rule version RuleId. --%>
      <asp:SqlDataSource ID="MatchingResultsDataSource1" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient"
        SelectCommand="SELECT m.match_id AS matchID, m.bucket_id AS MatchResultID, m.parent_rule_id AS RuleId, rs.source_id AS DataSourceGroupId, m.ac_id, s.status FROM adm.match_no_hash m JOIN adm.bucket_no_hash b ON b.bucket_id = m.bucket_id JOIN adm.row_source rs ON rs.ac_id = m.ac_id JOIN adm.matching_status s ON s.status_id = m.status_id WHERE b.matching_rule_id = @matchRuleID AND rs.source_id = @DataSourceID AND m.bucket_is_active = 1 ORDER BY m.bucket_id, m.match_id">
        <SelectParameters><asp:Parameter Name="matchRuleID" Type="Int32" /><asp:Parameter Name="DataSourceID" Type="Int64" /></SelectParameters>
      </asp:SqlDataSource>
      <dxwgv:ASPxGridView ID="grdOtherMatching2" runat="server" DataSourceID="MatchingResultsDataSource2" KeyFieldName="matchID">
        <Columns>
          <dxwgv:GridViewDataTextColumn Name="tplcbOther2Selected">
            <DataItemTemplate>
              <dxe:ASPxCheckBox ID="cbOther2Selected" runat="server" OnLoad="cbOther2Selected_Load" />
            </DataItemTemplate>
          </dxwgv:GridViewDataTextColumn>
          <dxwgv:GridViewDataTextColumn FieldName="MatchResultID" Caption="Bucket" />
          <dxwgv:GridViewDataTextColumn FieldName="ac_id" Caption="Row" />
          <dxwgv:GridViewDataTextColumn FieldName="status" Caption="Quality" />
        </Columns>
      </dxwgv:ASPxGridView>
      <%-- The rows of one data source (adm.row_source) that the matching rule's buckets hold: a row's match
           (adm.match_no_hash) is matchID, its bucket MatchResultID, the matching rule version RuleId. --%>
      <asp:SqlDataSource ID="MatchingResultsDataSource2" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient"
        SelectCommand="SELECT m.match_id AS matchID, m.bucket_id AS MatchResultID, m.parent_rule_id AS RuleId, rs.source_id AS DataSourceGroupId, m.ac_id, s.status FROM adm.match_no_hash m JOIN adm.bucket_no_hash b ON b.bucket_id = m.bucket_id JOIN adm.row_source rs ON rs.ac_id = m.ac_id JOIN adm.matching_status s ON s.status_id = m.status_id WHERE b.matching_rule_id = @matchRuleID AND rs.source_id = @DataSourceID AND m.bucket_is_active = 1 ORDER BY m.bucket_id, m.match_id">
        <SelectParameters><asp:Parameter Name="matchRuleID" Type="Int32" /><asp:Parameter Name="DataSourceID" Type="Int64" /></SelectParameters>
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

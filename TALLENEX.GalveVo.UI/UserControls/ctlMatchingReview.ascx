<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlMatchingReview" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Data.Linq" TagPrefix="dxdl" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxLoadingPanel" TagPrefix="dxlp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxSplitter" TagPrefix="dxsp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<asp:ObjectDataSource ID="dsMatchStatuses" runat="server" TypeName="TALLENEX.GalveVo.UI.MatchingHelper" SelectMethod="getCompositionQualities" />
<script type="text/javascript">
  // A detail row's Action link (GridCellLinkTemplate, cpmatch_id): the make/break view of that row.
  function OpenMakeAndBreak(s, e) {
    contentCBP.PerformCallback('view~makebreak|arg01~' + s.cpmatch_id);
  }
  // The name box of the rule tree's new or renamed entry (TreeListImageTextEditCellTemplate): Enter keeps the name where
  // the tree's NodeInserting reads it (hParams txtNewVis) and ends the edit; leaving the box keeps the name.
  function editor_Init(s, e, tree) {
    var i = document.getElementById(s.id + '_I');
    if (i) { i.focus(); i.select(); }
  }
  function editor_KeyPress(s, e, tree) {
    if (e.htmlEvent.keyCode != 13) return;
    e.htmlEvent.preventDefault();
    hParams.Set('txtNewVis', s.GetText());
    tree.UpdateEdit();
  }
  function editor_LostFocus(s, e, tree) {
    hParams.Set('txtNewVis', s.GetText());
  }
</script>
<dxrp:ASPxRoundPanel ID="matchingRpl" runat="server" />
<dxhf:ASPxHiddenField ID="hParams" runat="server" ClientInstanceName="hParams" />
<dxdl:LinqServerModeDataSource ID="ds1" runat="server" />
<dxcb:ASPxCallback ID="cbkUseAttributes" runat="server" ClientInstanceName="cbkUseAttributes" OnCallback="cbkUseAttributes_Callback">
  <ClientSideEvents CallbackComplete="function(s,e){popSelectAttributes.Hide();cbpRefreshAttributeText.PerformCallback(e.result);}" />
</dxcb:ASPxCallback>
<dxcb:ASPxCallback ID="cbkAddMatchingRule" runat="server" ClientInstanceName="cbkAddMatchingRule" OnCallback="cbkAddMatchingRule_Callback">
  <ClientSideEvents CallbackComplete="function(s,e){if(e.result.indexOf('New Rule Id:|')!=0){alert(e.result);return;}popAddSchemaEntity.Hide();lhsCBP.PerformCallback('refresh~1');contentCBP.PerformCallback('view~setup');}" />
</dxcb:ASPxCallback>
<dxcp:ASPxCallbackPanel ID="cbpMatching" runat="server" ClientInstanceName="cbpMatching" OnCallback="MatchingCallBack">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContentMatching" runat="server">
<dxsp:ASPxSplitter ID="matchingSplitter" runat="server">
  <Panes>
    <dxsp:SplitterPane Name="Pane1">
      <ContentCollection>
        <dxsp:SplitterContentControl ID="SplitterContentControl1" runat="server">
          <dxcp:ASPxCallbackPanel ID="lhsCBP" runat="server" ClientInstanceName="lhsCBP" OnCallback="LhsCbpCallback">
            <PanelCollection>
              <dxp:PanelContent ID="PanelContentLhs" runat="server">
          <dxe:ASPxButton ID="btnAddEntity" runat="server" Text="Add matching rule" AutoPostBack="False">
            <ClientSideEvents Click="function(s,e){popAddSchemaEntity.Show();}" />
          </dxe:ASPxButton>
          <%-- Rename: the focused rule's row (level 2) becomes its name box; Enter there ends the edit (the tree's NodeUpdating). --%>
          <dxe:ASPxButton ID="btnRenameRule" runat="server" Text="Rename" AutoPostBack="False">
            <ClientSideEvents Click="function(s,e){var k=ruleTree.GetFocusedNodeKey();if(ruleTree.cpData[k]==2)ruleTree.StartEdit(k);}" />
          </dxe:ASPxButton>
          <dxwtl:ASPxTreeList ID="ruleTree" runat="server" ClientInstanceName="ruleTree" KeyFieldName="Id" ParentFieldName="ParentId" OnHtmlRowPrepared="tree_HtmlRowPrepared" OnNodeInserting="tree_NodeInserting" OnNodeInserted="tree_NodeInserted" OnNodeUpdating="tree_NodeUpdating" OnNodeUpdated="tree_NodeUpdated" OnNodeDeleting="tree_NodeDeleting" OnNodeDeleted="tree_NodeDeleted" OnCustomJSProperties="tree_CustomJSProperties">
            <Columns>
              <dxwtl:TreeListDataColumn FieldName="RuleName" Caption="Matching rules" />
            </Columns>
            <SettingsBehavior AllowFocusedNode="True" FocusNodeOnExpandButtonClick="False" />
            <%-- A rule's row (level 2 in the tree's cpData) loads the rule; an entity's row has no rule to load. --%>
            <ClientSideEvents FocusedNodeChanged="function(s,e){var k=s.GetFocusedNodeKey();if(s.cpData[k]==2)contentCBP.PerformCallback('load~'+k);}" />
          </dxwtl:ASPxTreeList>
          <dxpc:ASPxPopupControl ID="popTreeMessage" runat="server">
            <ContentCollection>
              <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
                <dxe:ASPxLabel ID="treeMessage" runat="server" />
              </dxpc:PopupControlContentControl>
            </ContentCollection>
          </dxpc:ASPxPopupControl>
              </dxp:PanelContent>
            </PanelCollection>
          </dxcp:ASPxCallbackPanel>
        </dxsp:SplitterContentControl>
      </ContentCollection>
    </dxsp:SplitterPane>
    <dxsp:SplitterPane Name="Pane2">
      <ContentCollection>
        <dxsp:SplitterContentControl ID="SplitterContentControl2" runat="server">
          <dxcp:ASPxCallbackPanel ID="contentCBP" runat="server" ClientInstanceName="contentCBP" OnCallback="ContentCbpCallback">
            <PanelCollection>
              <dxp:PanelContent ID="PanelContentMain" runat="server">
          <div id="headerBox" runat="server">
          </div>
          <dxe:ASPxLabel ID="lblRuleId" runat="server" />
          <dxe:ASPxLabel ID="lblRuleName" runat="server" />
          <dxe:ASPxLabel ID="lblScopeName" runat="server" />
          <div id="liMatchingRule" runat="server">
          </div>
          <dxe:ASPxButton ID="btnViewMatchingRule" runat="server" Text="Matching rule" AutoPostBack="False">
            <ClientSideEvents Click="function(s,e){contentCBP.PerformCallback('view~setup');}" />
          </dxe:ASPxButton>
          <div id="liDetails" runat="server">
          </div>
          <dxe:ASPxButton ID="btnViewDetail" runat="server" Text="Detail" AutoPostBack="False">
            <ClientSideEvents Click="function(s,e){contentCBP.PerformCallback('view~detail');}" />
          </dxe:ASPxButton>
          <div id="lnkSummaryViewSeparator" runat="server">
          </div>
          <div id="liSummary" runat="server">
          </div>
          <dxe:ASPxButton ID="btnViewMatchingSummary" runat="server" Text="Summary" AutoPostBack="False">
            <ClientSideEvents Click="function(s,e){contentCBP.PerformCallback('view~summary');}" />
          </dxe:ASPxButton>
          <div id="liSaveMatchingRule" runat="server">
          </div>
          <dxe:ASPxButton ID="btnSave" runat="server" Text="Save" AutoPostBack="False">
            <ClientSideEvents Click="function(s,e){lhsCBP.PerformCallback('save~1');}" />
          </dxe:ASPxButton>
          <div id="liScope" runat="server">
          </div>
          <dxe:ASPxComboBox ID="cbxScope" runat="server" />
          <div id="liScopeLabel" runat="server">
          </div>
          <asp:MultiView ID="mView" runat="server">
            <asp:View ID="SummaryView" runat="server">
              <dxrp:ASPxRoundPanel ID="SummaryViewRP" runat="server">
                <PanelCollection>
                  <dxp:PanelContent runat="server">
              <%-- The buckets shown: 0 only those with issues (as at first), 1 all. --%>
              <dxe:ASPxRadioButtonList ID="rblMatchingIssues" runat="server" SelectedIndex="0" RepeatDirection="Horizontal">
                <Items>
                  <dxe:ListEditItem Text="Issues only" Value="0" />
                  <dxe:ListEditItem Text="All" Value="1" />
                </Items>
                <ClientSideEvents SelectedIndexChanged="function(s,e){summaryGrid.PerformCallback('issues~'+s.GetValue());}" />
              </dxe:ASPxRadioButtonList>
              <dxwgv:ASPxGridView ID="summaryGrid" runat="server" ClientInstanceName="summaryGrid" KeyFieldName="bucket_id" OnHtmlRowPrepared="GridHtmlRowPrepared" OnCustomCallback="SummaryGridCustomCallback" OnPageIndexChanged="SummaryGridPageIndexChanged" OnBeforeGetCallbackResult="grid_OnBeforeGetCallbackResult">
                <Settings ShowStatusBar="True" />
                <Templates>
                  <StatusBar>
                    <dxe:ASPxHyperLink ID="lnkViewQualityDetails" runat="server" Text="View Quality Details" Cursor="pointer">
                      <ClientSideEvents Click="function(s,e){summaryGrid.PerformCallback('quality~1');}" />
                    </dxe:ASPxHyperLink>
                  </StatusBar>
                </Templates>
              </dxwgv:ASPxGridView>
                  </dxp:PanelContent>
                </PanelCollection>
              </dxrp:ASPxRoundPanel>
            </asp:View>
            <asp:View ID="detailView" runat="server">
              <dxrp:ASPxRoundPanel ID="detailViewRP" runat="server" />
              <dxwgv:ASPxGridView ID="detailsGrid" runat="server" OnHtmlRowPrepared="GridHtmlRowPrepared" OnCustomCallback="grid_CustomCallback" OnBeforeGetCallbackResult="grid_OnBeforeGetCallbackResult" />
            </asp:View>
            <asp:View ID="makeBreakView" runat="server">
              <dxlp:ASPxLoadingPanel ID="mabFakeLoadingPanel" runat="server" />
              <dxrp:ASPxRoundPanel ID="makeBreakViewRP" runat="server" />
              <dxcp:ASPxCallbackPanel ID="makeBreakViewCbp" runat="server" />
              <dxe:ASPxComboBox ID="cbxBucketRowEntities" runat="server" />
              <dxwgv:ASPxGridView ID="makeBreakBucketRowGrid" runat="server" ClientInstanceName="makeBreakBucketRowGrid" OnCustomCallback="MakeBreakGridCustomCallback">
                <Settings ShowTitlePanel="True" />
                <Templates>
                  <%-- The row's columns after the fixed ones, four at a time (Next steps by the columns left, cpAvailableScrollableColumns). --%>
                  <TitlePanel>
                    <dxe:ASPxButton ID="btnMoveFirst" runat="server" Text="&lt;&lt;" AutoPostBack="False">
                      <ClientSideEvents Click="function(s,e){makeBreakBucketRowGrid.PerformCallback('navigateColumn~first');}" />
                    </dxe:ASPxButton>
                    <dxe:ASPxButton ID="btnMovePrevious" runat="server" Text="&lt;" AutoPostBack="False">
                      <ClientSideEvents Click="function(s,e){makeBreakBucketRowGrid.PerformCallback('navigateColumn~previous');}" />
                    </dxe:ASPxButton>
                    <dxe:ASPxButton ID="btnMoveNext" runat="server" Text="&gt;" AutoPostBack="False">
                      <ClientSideEvents Click="function(s,e){makeBreakBucketRowGrid.PerformCallback('navigateColumn~next|available~'+s.cpAvailableScrollableColumns);}" />
                    </dxe:ASPxButton>
                    <dxe:ASPxButton ID="btnMoveLast" runat="server" Text="&gt;&gt;" AutoPostBack="False">
                      <ClientSideEvents Click="function(s,e){makeBreakBucketRowGrid.PerformCallback('navigateColumn~last');}" />
                    </dxe:ASPxButton>
                  </TitlePanel>
                </Templates>
              </dxwgv:ASPxGridView>
              <dxrp:ASPxRoundPanel ID="makeBreakInputPanel" runat="server" />
              <dxcp:ASPxCallbackPanel ID="MakeAndBreakCbp" runat="server" />
              <dxe:ASPxLabel ID="lblDescription" runat="server" />
              <dxe:ASPxTextBox ID="txtDescription" runat="server" />
              <dxe:ASPxLabel ID="lblMakeBreakAction" runat="server" />
              <dxe:ASPxComboBox ID="cbxMakeBreakAction" runat="server" />
              <%-- The rows of a source entity (the list) that a Make can put the row with; the box widens them to every scope. --%>
              <dxe:ASPxListBox ID="lbxEntitiesOfChoice" runat="server">
                <ClientSideEvents SelectedIndexChanged="function(s,e){gvwSrcEntityOptionRows.PerformCallback('load~'+s.GetValue());}" />
              </dxe:ASPxListBox>
              <dxe:ASPxCheckBox ID="chkIgnoreMatchingScope" runat="server" Text="Ignore scope">
                <ClientSideEvents CheckedChanged="function(s,e){gvwSrcEntityOptionRows.PerformCallback('filter~ignoreScope');}" />
              </dxe:ASPxCheckBox>
              <dxwgv:ASPxGridView ID="gvwSrcEntityOptionRows" runat="server" ClientInstanceName="gvwSrcEntityOptionRows" OnCustomCallback="MakeBreakGridCustomCallback" />
              <dxe:ASPxButton ID="btnApply" runat="server" Text="Apply" AutoPostBack="False">
            <ClientSideEvents Click="function(s,e){contentCBP.PerformCallback('makeBreakAction~1');}" />
          </dxe:ASPxButton>
              <dxe:ASPxLabel ID="lblExpiryDate" runat="server" />
              <dxe:ASPxDateEdit ID="dteExpiryDate" runat="server" />
              <dxe:ASPxCheckBox ID="chkApplyCondition" runat="server" />
              <%-- The action's result; OK reloads the rule (its tree node and this view) from the buckets as they are now. --%>
              <dxpc:ASPxPopupControl ID="popMakeAndBreakResult" runat="server" ClientInstanceName="popMakeAndBreakResult">
                <ContentCollection>
                  <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
                    <dxe:ASPxLabel ID="lblMakeBreakResult" runat="server" />
                    <dxe:ASPxButton ID="btnMakeAndBreakResult" runat="server" Text="OK" AutoPostBack="False">
                      <ClientSideEvents Click="function(s,e){popMakeAndBreakResult.Hide();cbpMatching.PerformCallback('reloadActive~1');}" />
                    </dxe:ASPxButton>
                  </dxpc:PopupControlContentControl>
                </ContentCollection>
              </dxpc:ASPxPopupControl>
            </asp:View>
            <asp:View ID="setupView" runat="server">
              <dxcp:ASPxCallbackPanel ID="setupViewCbp" runat="server" />
              <dxe:ASPxLabel ID="lblDesignFocusEntity" runat="server" />
              <dxcb:ASPxCallback ID="cbkCheckEntityUsed" runat="server" OnCallback="cbkCheckEntityUsed_Callback" />
              <dxcp:ASPxCallbackPanel ID="cbpRefreshAttributeText" runat="server" ClientInstanceName="cbpRefreshAttributeText" OnCallback="cbpRefreshAttributeText_CallBack">
                <PanelCollection>
                  <dxp:PanelContent ID="PanelContent11" runat="server">
                    <div id="liKeywords" runat="server">
                    </div>
                    <dxe:ASPxTextBox ID="txtKeywords" runat="server" />
                    <div id="liNotes" runat="server">
                    </div>
                    <dxe:ASPxTextBox ID="txtMatchNotes" runat="server" />
                    <dxwgv:ASPxGridView ID="grdMatchRules" runat="server" ClientInstanceName="grdMatchRules" KeyFieldName="AlternateId" OnCustomCallback="grdMatchRules_Callback" OnCellEditorInitialize="grdMatchRules_CellEditorInitialize" OnHtmlRowCreated="grdMatchRules_HtmlRowCreated" OnParseValue="grdMatchRules_ParseValue" OnRowUpdating="grdMatchRules_RowUpdating" OnRowInserting="grdMatchRules_RowInserting" OnRowDeleting="grdMatchRules_RowDeleting" OnInitNewRow="grdMatchRules_InitNewRow" OnRowValidating="grdMatchRules_RowValidating">
                      <Columns>
                        <dxwgv:GridViewCommandColumn NewButton-Visible="True" EditButton-Visible="True" DeleteButton-Visible="True" />
                        <dxwgv:GridViewDataTextColumn FieldName="Priority" ReadOnly="True" />
                        <dxwgv:GridViewDataTextColumn FieldName="AttributesAsText" Caption="Attributes">
                          <EditItemTemplate>
                            <%-- The key's attributes; its button opens popSelectAttributes with their labels checked. --%>
                            <dxe:ASPxButtonEdit ID="btnDisplayAttributes" runat="server" Text='<%# Container.Text %>'>
                              <Buttons><dxe:EditButton /></Buttons>
                              <ClientSideEvents ButtonClick="function(s,e){popSelectAttributes.Show();cbpAttributes.PerformCallback('loadSelections~'+s.GetText());}" />
                            </dxe:ASPxButtonEdit>
                          </EditItemTemplate>
                        </dxwgv:GridViewDataTextColumn>
                        <dxwgv:GridViewDataComboBoxColumn FieldName="Action" Caption="Quality">
                          <PropertiesComboBox DataSourceID="dsMatchStatuses" ValueField="Id" TextField="Name" />
                        </dxwgv:GridViewDataComboBoxColumn>
                        <dxwgv:GridViewDataComboBoxColumn FieldName="Scope" Name="Scope" />
                      </Columns>
                    </dxwgv:ASPxGridView>
                  </dxp:PanelContent>
                </PanelCollection>
              </dxcp:ASPxCallbackPanel>
            </asp:View>
          </asp:MultiView>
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
</dxcp:ASPxCallbackPanel>
<%-- The attributes checked in the picker go back (cbkUseAttributes, labels with ';' after each) to the key's box. --%>
<dxpc:ASPxPopupControl ID="popSelectAttributes" runat="server" ClientInstanceName="popSelectAttributes" HeaderText="Attributes">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl4" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbpAttributes" runat="server" ClientInstanceName="cbpAttributes" OnCallback="cbpAttributes_Callback">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent1" runat="server">
            <dxlp:ASPxLoadingPanel ID="fakeLoadingPanel" runat="server" />
            <dxwgv:ASPxGridView ID="grdAttributesPicker" runat="server" KeyFieldName="Id">
              <Columns>
                <dxwgv:GridViewCommandColumn ShowSelectCheckbox="True" />
                <dxwgv:GridViewDataTextColumn FieldName="Label" Caption="Attribute" />
              </Columns>
            </dxwgv:ASPxGridView>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
      <dxe:ASPxButton ID="btnUseAttributes" runat="server" Text="OK" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){cbkUseAttributes.PerformCallback('useattributes');}" />
      </dxe:ASPxButton>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<%-- Add matching rule: the ldm schema (the code lists its enabled entities, whatever the schema sent), an entity, one of
     its scopes and the rule's name; Add sends them to cbkAddMatchingRule. --%>
<dxpc:ASPxPopupControl ID="popAddSchemaEntity" runat="server" ClientInstanceName="popAddSchemaEntity" HeaderText="Add matching rule">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
      <dxe:ASPxComboBox ID="cbxPopSchema" runat="server" ClientInstanceName="cbxPopSchema" Caption="Schema">
        <Items><dxe:ListEditItem Text="LDM" Value="ldm" /></Items>
        <ClientSideEvents SelectedIndexChanged="function(s,e){lbPopEntity.PerformCallback(s.GetValue());}" />
      </dxe:ASPxComboBox>
      <dxe:ASPxListBox ID="lbPopEntity" runat="server" ClientInstanceName="lbPopEntity" ValueField="Id" TextField="Label" Caption="Entity" OnCallback="LbPopEntityCallback">
        <ClientSideEvents SelectedIndexChanged="function(s,e){cbxNewScope.PerformCallback('load~'+s.GetValue());}" />
      </dxe:ASPxListBox>
      <dxe:ASPxComboBox ID="cbxNewScope" runat="server" ClientInstanceName="cbxNewScope" Caption="Scope" OnCallback="cbxNewScope_Callback" />
      <dxe:ASPxTextBox ID="txtPopMatchRuleName" runat="server" ClientInstanceName="txtPopMatchRuleName" Caption="Rule name" />
      <dxe:ASPxButton ID="btnPopAdd" runat="server" Text="Add" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){cbkAddMatchingRule.PerformCallback('sch~'+cbxPopSchema.GetValue()+'|ent~'+lbPopEntity.GetValue()+'|scope~'+cbxNewScope.GetValue()+'|name~'+txtPopMatchRuleName.GetText());}" />
      </dxe:ASPxButton>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="errpopup" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl2" runat="server">
      <dxe:ASPxLabel ID="errmessage" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>

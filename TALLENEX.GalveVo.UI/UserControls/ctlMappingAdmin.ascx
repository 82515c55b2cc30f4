<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlMappingAdmin" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxSplitter" TagPrefix="dxsp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<%@ Register Src="~/UserControls/AttributePicker.ascx" TagPrefix="uc" TagName="AttributePicker" %>
<script type="text/javascript">
  // The rule popups that the action menu opens (returnJSMethod=CloseRuleSelection_MAP) hand back their choice: the task box
  // shows it and cbpComplexRuleDataHelper_Callback keeps the rule (SetData: fixedvalue, function, rule; a rule is complex).
  function CloseRuleSelection_MAP(kind, value, ruleId) {
    bteRuleTask.SetText(value);
    cbpComplexRuleDataHelper.PerformCallback('SetData~' + kind + '|subrulevalue~' + value + '|ruleId~' + (ruleId || 0) + '|rulescope~' + (kind == 'rule' ? 'complex' : 'simple') + '|ruleLabel~' + value);
  }
</script>
<asp:ObjectDataSource ID="dsLDMSchema" runat="server" />
<asp:ObjectDataSource ID="dsSourceSchemas" runat="server" />
<dxrp:ASPxRoundPanel ID="rplHeader" runat="server">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent1" runat="server">
      <dxhf:ASPxHiddenField ID="hParams" runat="server" />
      <dxcp:ASPxCallbackPanel ID="MainCbPnl" runat="server" ClientInstanceName="MainCbPnl" OnCallback="MainCbPnl_CallBack" OnCustomJSProperties="Callback_CustomJSProperties">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent2" runat="server">
            <dxsp:ASPxSplitter ID="mappingSplitter" runat="server">
              <Panes>
                <dxsp:SplitterPane Name="Pane1">
                  <ContentCollection>
                    <dxsp:SplitterContentControl ID="SplitterContentControl1" runat="server">
                      <dxcp:ASPxCallbackPanel ID="cbpMappingSets" runat="server" ClientInstanceName="cbpMappingSets" OnCallback="cbpMappingSets_CallBack">
                        <PanelCollection>
                          <dxp:PanelContent ID="PanelContent4" runat="server">
                            <dxe:ASPxButton ID="btnAddMappingSet" runat="server" Text="Add mapping set" AutoPostBack="False">
                              <ClientSideEvents Click="function(s,e){popAddMappingSet.Show();cbpNewMappingRuleSet.PerformCallback('reload~1');}" />
                            </dxe:ASPxButton>
                            <dxwtl:ASPxTreeList ID="tree" runat="server" ClientInstanceName="tree" KeyFieldName="RuleSetId" ParentFieldName="ParentId" OnCustomJSProperties="tree_CustomJSProperties" OnNodeDeleting="tree_NodeDeleting" OnNodeDeleted="tree_NodeDeleted" OnCustomCallback="tree_CustomCallback">
                              <Columns>
                                <dxwtl:TreeListDataColumn FieldName="RuleSetName" Caption="Mapping sets" />
                              </Columns>
                              <SettingsBehavior AllowFocusedNode="True" />
                              <SettingsEditing AllowNodeDragDrop="True" />
                              <ClientSideEvents FocusedNodeChanged="function(s,e){ContentCbp.PerformCallback('load~'+s.GetFocusedNodeKey());}"
                                ContextMenu="function(s,e){if(s.cpData[e.objectKey]!=2)return;e.htmlEvent.preventDefault();popMenuNavigationTree.cpKey=e.objectKey;popMenuNavigationTree.ShowAtPos(e.htmlEvent.pageX,e.htmlEvent.pageY);}"
                                EndDragNode="function(s,e){var k=s.GetNodeKeyByRow(e.targetElement);if(k!=null&&k!=e.nodeKey)tree.PerformCallback('reorder:'+e.nodeKey+':'+k);}" />
                            </dxwtl:ASPxTreeList>
                            <%-- A set's menu (a right click on it): Edit opens the set in the add-set popup, Delete deletes it (tree_NodeDeleting). --%>
                            <dxm:ASPxPopupMenu ID="popMenuNavigationTree" runat="server" ClientInstanceName="popMenuNavigationTree">
                              <Items>
                                <dxm:MenuItem Name="edit" Text="Edit" />
                                <dxm:MenuItem Name="delete" Text="Delete" />
                              </Items>
                              <ClientSideEvents ItemClick="function(s,e){s.Hide();if(e.item.name=='delete'){tree.DeleteNode(s.cpKey);return;}popAddMappingSet.Show();cbpNewMappingRuleSet.PerformCallback('edit~'+s.cpKey);}" />
                            </dxm:ASPxPopupMenu>
                          </dxp:PanelContent>
                        </PanelCollection>
                      </dxcp:ASPxCallbackPanel>
                    </dxsp:SplitterContentControl>
                  </ContentCollection>
                </dxsp:SplitterPane>
                <dxsp:SplitterPane Name="Pane2">
                  <ContentCollection>
                    <dxsp:SplitterContentControl ID="SplitterContentControl2" runat="server">
                      <dxcp:ASPxCallbackPanel ID="ContentCbp" runat="server" ClientInstanceName="ContentCbp" OnCallback="ContentCbpCallback">
                        <PanelCollection>
                          <dxp:PanelContent ID="InnerContentCbp" runat="server">
                            <div id="dataContentDiv" runat="server">
                            </div>
                            <dxcp:ASPxCallbackPanel ID="cbpRuleMapSetTopBar" runat="server" ClientInstanceName="cbpRuleMapSetTopBar" OnCallback="cbpRuleMapSetTopBar_Callback">
                              <PanelCollection>
                                <dxp:PanelContent ID="PanelContent8" runat="server">
                                  <dxe:ASPxLabel ID="lblMappingId" runat="server" />
                                  <dxe:ASPxLabel ID="lblSchema" runat="server" />
                                  <dxe:ASPxLabel ID="lblSchemaEntity" runat="server" />
                                  <dxe:ASPxLabel ID="lblMappingRule" runat="server" />
                                  <dxe:ASPxLabel ID="lblScope" runat="server" />
                                </dxp:PanelContent>
                              </PanelCollection>
                            </dxcp:ASPxCallbackPanel>
                            <div id="headerBox" runat="server">
                            </div>
                            <dxcp:ASPxCallbackPanel ID="MapDtlCbPnl" runat="server" ClientInstanceName="MapDtlCbPnl" OnCallback="MapDtlCbPnl_Callback">
                              <ClientSideEvents EndCallback="function(s,e){cbpRuleMapSetTopBar.PerformCallback('load~1');}" />
                              <PanelCollection>
                                <dxp:PanelContent ID="PanelContent3" runat="server">
                                  <dxrp:ASPxRoundPanel ID="MappingRuleRpl" runat="server" />
                                  <dxm:ASPxMenu ID="mnuToolbar" runat="server">
                                    <Items>
                                      <dxm:MenuItem Name="btnAddNew">
                                        <Template>
                                          <dxe:ASPxButton ID="btnAddNew" runat="server" Text="New" AutoPostBack="False">
                                            <ClientSideEvents Click="function(s,e){ContentCbp.PerformCallback('new~1');}" />
                                          </dxe:ASPxButton>
                                        </Template>
                                      </dxm:MenuItem>
                                      <dxm:MenuItem Name="btnSave">
                                        <Template>
                                          <dxe:ASPxButton ID="btnSave" runat="server" Text="Save" AutoPostBack="False">
                                            <ClientSideEvents Click="function(s,e){ContentCbp.PerformCallback('save~1');}" />
                                          </dxe:ASPxButton>
                                        </Template>
                                      </dxm:MenuItem>
                                      <dxm:MenuItem Name="btnClear">
                                        <Template>
                                          <dxe:ASPxButton ID="btnClear" runat="server" Text="Clear" AutoPostBack="False">
                                            <ClientSideEvents Click="function(s,e){MainCbPnl.PerformCallback('Clear~1');}" />
                                          </dxe:ASPxButton>
                                        </Template>
                                      </dxm:MenuItem>
                                      <dxm:MenuItem Name="btnRemove">
                                        <Template>
                                          <dxe:ASPxButton ID="btnRemove" runat="server" Text="Remove" AutoPostBack="False">
                                            <ClientSideEvents Click="function(s,e){ContentCbp.PerformCallback('delete~'+tree.GetFocusedNodeKey());}" />
                                          </dxe:ASPxButton>
                                        </Template>
                                      </dxm:MenuItem>
                                    </Items>
                                  </dxm:ASPxMenu>
                                  <dxe:ASPxLabel ID="lblValidation" runat="server" />
                                  <dxp:ASPxPanel ID="pnlRule" runat="server" />
                                  <dxrp:ASPxRoundPanel ID="ASPxRoundPanel1" runat="server" />
                                  <dxe:ASPxTextBox ID="txtRuleId" runat="server" />
                                  <dxe:ASPxTextBox ID="txtSourceEntity" runat="server" />
                                  <uc:AttributePicker ID="srcAttributePicker" runat="server" />
                                  <dxrp:ASPxRoundPanel ID="rulesTypeGrpBox" runat="server" />
                                  <dxcp:ASPxCallbackPanel ID="cbpComplex" runat="server" OnCallback="cbpComplex_CallBack">
                                    <PanelCollection>
                                      <dxp:PanelContent ID="PanelContent7" runat="server">
                                        <dxcp:ASPxCallbackPanel ID="cbpComplexRuleDataHelper" runat="server" ClientInstanceName="cbpComplexRuleDataHelper" OnCallback="cbpComplexRuleDataHelper_Callback">
                                          <PanelCollection>
                                            <dxp:PanelContent ID="PanelContent9" runat="server">
                                              <dxhf:ASPxHiddenField ID="hbteRuleTaskData" runat="server" ClientInstanceName="hbteRuleTaskData" />
                                              <dxe:ASPxButtonEdit ID="bteRuleTask" runat="server" ClientInstanceName="bteRuleTask">
                                                <Buttons><dxe:EditButton /></Buttons>
                                                <ClientSideEvents ButtonClick="function(s,e){var r=document.getElementById(s.name).querySelector('input[type=button]').getBoundingClientRect();c_popActionMenu.ShowAtPos(r.left+window.pageXOffset,r.bottom+window.pageYOffset);}" />
                                              </dxe:ASPxButtonEdit>
                                              <dxe:ASPxCheckBox ID="cbRuleGroup" runat="server">
                                                <ClientSideEvents CheckedChanged="function(s,e){cpRuleGroups.PerformCallback(String(s.GetChecked()));}" />
                                              </dxe:ASPxCheckBox>
                                              <dxcp:ASPxCallbackPanel ID="cpRuleGroups" runat="server" ClientInstanceName="cpRuleGroups" OnCallback="cpRuleGroups_CallBack">
                                                <PanelCollection>
                                                  <dxp:PanelContent ID="PanelContent5" runat="server">
                                                    <dxe:ASPxComboBox ID="cboRuleGroups" runat="server" ValueField="Id" TextField="Name">
                                                      <ClientSideEvents SelectedIndexChanged="function(s,e){cpRuleGroups.PerformCallback('select~1');}" />
                                                    </dxe:ASPxComboBox>
                                                    <dxrp:ASPxRoundPanel ID="ASPxRoundPanel2" runat="server" />
                                                    <dxcp:ASPxCallbackPanel ID="cbpEntity" runat="server" ClientInstanceName="cbpEntity" OnCallback="cbpEntity_CallBack">
                                                      <PanelCollection>
                                                        <dxp:PanelContent ID="PanelContent6" runat="server">
                                                          <dxe:ASPxComboBox ID="cboDestinationEntity" runat="server" ValueField="Id" TextField="Label" OnCallback="cboDestinationEntity_Callback">
                                                            <ClientSideEvents SelectedIndexChanged="function(s,e){cbpEntity.PerformCallback('load~'+s.GetValue());}" />
                                                          </dxe:ASPxComboBox>
                                                          <uc:AttributePicker ID="ldmAttributePicker" runat="server" />
                                                          <%-- What the action menu's item (ItemClick, set by the code-behind) opens in c_popRuleSelection for bteRuleTask. --%>
                                                          <dxm:ASPxPopupMenu ID="popActionMenu" runat="server" ClientInstanceName="c_popActionMenu">
                                                            <Items>
                                                              <dxm:MenuItem Name="ldm" Text="LDM attribute" />
                                                              <dxm:MenuItem Name="source" Text="Source attribute" />
                                                              <dxm:MenuItem Name="fixedvalue" Text="Fixed value" />
                                                              <dxm:MenuItem Name="function" Text="Function" />
                                                              <dxm:MenuItem Name="rule" Text="Rule" />
                                                            </Items>
                                                          </dxm:ASPxPopupMenu>
                                                          <dxcp:ASPxCallbackPanel ID="cbpMappingRulesGrid" runat="server" OnCallback="cbpMappingRulesGrid_Callback">
                                                            <PanelCollection>
                                                              <dxp:PanelContent ID="PanelContent10" runat="server">
                                                                <dxp:ASPxPanel ID="pnlGrid" runat="server" />
                                                                <dxwgv:ASPxGridView ID="MapDtlGv" runat="server" KeyFieldName="VersionId" OnProcessColumnAutoFilter="MapDtlGv_OnProcessColumnAutoFilter" OnBeforePerformDataSelect="MapDtlGv_BeforePerformDataSelect" OnPageIndexChanged="MapDtlGv_OnPageIndexChanged">
                                                                  <SettingsBehavior AllowSelectByRowClick="True" AllowSelectSingleRowOnly="True" />
                                                                  <ClientSideEvents SelectionChanged="function(s,e){MapDtlCbPnl.PerformCallback('selectedRowChanged~1');}" />
                                                                </dxwgv:ASPxGridView>
                                                              </dxp:PanelContent>
                                                            </PanelCollection>
                                                          </dxcp:ASPxCallbackPanel>
                                                          <div id="noDataContentDiv" runat="server">
                                                          </div>
                                                        </dxp:PanelContent>
                                                      </PanelCollection>
                                                    </dxcp:ASPxCallbackPanel>
                                                  </dxp:PanelContent>
                                                </PanelCollection>
                                              </dxcp:ASPxCallbackPanel>
                                            </dxp:PanelContent>
                                          </PanelCollection>
                                        </dxcp:ASPxCallbackPanel>
                                      </dxp:PanelContent>
                                    </PanelCollection>
                                  </dxcp:ASPxCallbackPanel>
                                </dxp:PanelContent>
                              </PanelCollection>
                            </dxcp:ASPxCallbackPanel>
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
    </dxp:PanelContent>
  </PanelCollection>
</dxrp:ASPxRoundPanel>
<dxpc:ASPxPopupControl ID="popMappingMessage" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
      <dxe:ASPxLabel ID="lblMappingMessage" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popSearch" runat="server" />
<dxpc:ASPxPopupControl ID="popAttributeSearch" runat="server" />
<dxpc:ASPxPopupControl ID="popRuleGroup" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
      <dxe:ASPxTextBox ID="txtPopRuleGroupName" runat="server" />
      <dxe:ASPxButton ID="ASPxButton1" runat="server" />
      <dxe:ASPxButton ID="ASPxButton2" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popAddMappingSet" runat="server" ClientInstanceName="popAddMappingSet">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbpNewMappingRuleSet" runat="server" ClientInstanceName="cbpNewMappingRuleSet" OnCallback="cbpNewMappingRuleSet_Callback">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent11" runat="server">
            <dxe:ASPxTextBox ID="txtMappingSetName" runat="server" ClientInstanceName="txtMappingSetName" />
            <dxe:ASPxComboBox ID="cbxPopSchema" runat="server" ClientInstanceName="cbxPopSchema" ValueField="Id" TextField="Name">
              <ClientSideEvents SelectedIndexChanged="function(s,e){lbPopEntity.PerformCallback(s.GetText());}" />
            </dxe:ASPxComboBox>
            <dxe:ASPxListBox ID="lbPopEntity" runat="server" ClientInstanceName="lbPopEntity" ValueField="Id" TextField="Name" OnCallback="lbPopEntity_Callback">
              <ClientSideEvents SelectedIndexChanged="function(s,e){cboMSScope.PerformCallback(cbxPopSchema.GetText()+'.'+s.GetText());}" />
            </dxe:ASPxListBox>
            <dxe:ASPxComboBox ID="cboMSScope" runat="server" ClientInstanceName="cboMSScope" ValueField="TagId" TextField="Label" OnCallback="cboMSScope_Callback" />
            <dxe:ASPxCheckBox ID="chkActivePopupNewSet" runat="server" />
            <dxe:ASPxButton ID="btnAddNewSet" runat="server" Text="Add" AutoPostBack="False">
              <ClientSideEvents Click="function(s,e){popAddMappingSet.Hide();cbpMappingSets.PerformCallback('add~1|name~'+txtMappingSetName.GetText()+'|entity~'+lbPopEntity.GetValue()+'|scope~'+(cboMSScope.GetValue()||-1)+'|active~true');}" />
            </dxe:ASPxButton>
            <dxe:ASPxButton ID="btnEditSet" runat="server" Text="Save" AutoPostBack="False" Visible="False">
              <ClientSideEvents Click="function(s,e){popAddMappingSet.Hide();cbpMappingSets.PerformCallback('edit~'+s.cpSetId);}" />
            </dxe:ASPxButton>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
      <dxe:ASPxButton ID="ASPxButton4" runat="server" />
      <dxm:ASPxPopupMenu ID="popMenuMappingRules" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popRuleSelection" runat="server" ClientInstanceName="c_popRuleSelection" />

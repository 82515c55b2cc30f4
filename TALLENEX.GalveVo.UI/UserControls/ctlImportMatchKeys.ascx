<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlImportMatchKeys" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxClasses" TagPrefix="dxw" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxSplitter" TagPrefix="dxsp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTabControl" TagPrefix="dxtc" %>
<asp:ObjectDataSource ID="dsGetRules" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetRulesByType">
  <SelectParameters>
    <asp:Parameter Name="process" DefaultValue="ImportMatching" />
    <asp:Parameter Name="subprocess" DefaultValue="" ConvertEmptyStringToNull="False" />
    <asp:Parameter Name="ruletype" DefaultValue="MatchingRule" />
  </SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="dsImportMatchingRules" runat="server" TypeName="TALLENEX.GalveVo.Service.Import.LogicRules.ImportMatchingRuleHelper" SelectMethod="GetAllMatchingRules" />
<asp:ObjectDataSource ID="dsEntities" runat="server" />
<asp:ObjectDataSource ID="dsScope" runat="server" />
<asp:ObjectDataSource ID="dsMatchStatuses" runat="server" />
<asp:ObjectDataSource ID="dsSourceAttributesForSelection" runat="server" TypeName="TALLENEX.GalveVo.UI.SourceData" SelectMethod="GetSourceColumns">
  <SelectParameters><asp:Parameter Name="schema" /><asp:Parameter Name="entity" /></SelectParameters>
</asp:ObjectDataSource>
<dxhf:ASPxHiddenField ID="hidControl" runat="server" />
<dxcp:ASPxCallbackPanel ID="cbpMatching" runat="server" ClientInstanceName="cbpMatching" OnCallback="cbpMatching_CallBack">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent123" runat="server">
      <dxsp:ASPxSplitter ID="ASPxSplitter1" runat="server">
        <Panes>
          <dxsp:SplitterPane Name="Pane1">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="SplitterContentControl1" runat="server">
                <dxcp:ASPxCallbackPanel ID="cbpFinder" runat="server" OnCallback="cbpFinder_Callback">
                  <PanelCollection>
                    <dxp:PanelContent runat="server">
                <dxp:ASPxPanel ID="pnlFinder" runat="server">
                  <PanelCollection>
                    <dxp:PanelContent ID="PanelContent6" runat="server">
                      <dxp:ASPxPanel ID="pnlSearchFields" runat="server">
                        <PanelCollection>
                          <dxp:PanelContent ID="PanelContent7" runat="server">
                            <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
                            <dxe:ASPxTextBox ID="txtName" runat="server" />
                            <dxe:ASPxLabel ID="ASPxLabel21" runat="server" />
                            <dxe:ASPxTextBox ID="txtId" runat="server" />
                            <dxe:ASPxButton ID="menuSearch" runat="server" />
                            <dxp:ASPxPanel ID="pnlResults" runat="server">
                              <PanelCollection>
                                <dxp:PanelContent ID="PanelContent8" runat="server">
                                  <dxe:ASPxButton ID="btnNewRule" runat="server" Text="New Rule" AutoPostBack="False">
                                    <ClientSideEvents Click="function(s,e){popupNewRule.Show();}" />
                                  </dxe:ASPxButton>
                                  <dxe:ASPxButton ID="btnDeleteRule" runat="server" Text="Delete Rule" AutoPostBack="False">
                                    <ClientSideEvents Click="function(s,e){cbpMatching.PerformCallback('remove~1');}" />
                                  </dxe:ASPxButton>
                                  <dxwgv:ASPxGridView ID="grdRuleList" runat="server" ClientInstanceName="grdRuleList" DataSourceID="dsGetRules" KeyFieldName="RuleId" AutoGenerateColumns="False" OnCustomCallback="grdRuleList_CustomCallback">
                                    <Columns>
                                      <dxwgv:GridViewCommandColumn ShowSelectCheckbox="True" />
                                      <dxwgv:GridViewDataTextColumn FieldName="RuleId" Caption="Id" />
                                      <dxwgv:GridViewDataTextColumn FieldName="RuleName" Caption="Match Rule" />
                                    </Columns>
                                    <SettingsBehavior AllowSelectSingleRowOnly="True" />
                                    <ClientSideEvents SelectionChanged="function(s,e){if(s.GetSelectedKeysOnPage().length>0){cbpRuleDetail.PerformCallback('selectedRule~1');}else{cbpMatching.PerformCallback('unselect~1');}}" />
                                  </dxwgv:ASPxGridView>
                                </dxp:PanelContent>
                              </PanelCollection>
                            </dxp:ASPxPanel>
                          </dxp:PanelContent>
                        </PanelCollection>
                      </dxp:ASPxPanel>
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxp:ASPxPanel>
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
              </dxsp:SplitterContentControl>
            </ContentCollection>
          </dxsp:SplitterPane>
          <dxsp:SplitterPane Name="Pane2">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="SplitterContentControl2" runat="server">
                <dxcp:ASPxCallbackPanel ID="cbpRuleDetail" runat="server" ClientInstanceName="cbpRuleDetail" OnCallback="cbpRuleDetail_CallBack">
                  <PanelCollection>
                    <dxp:PanelContent ID="PanelContent2" runat="server">
                      <dxtc:ASPxPageControl ID="pagMatching" runat="server">
                        <TabPages>
                          <dxtc:TabPage Name="Tab1" Text="Tab1">
                            <ContentCollection>
                              <dxw:ContentControl ID="ContentControl3" runat="server">
                                <dxe:ASPxButton ID="menuSave" runat="server" Text="Save" AutoPostBack="False">
                                  <ClientSideEvents Click="function(s,e){cbpRuleDetail.PerformCallback('save~1');}" />
                                </dxe:ASPxButton>
                                <dxe:ASPxLabel ID="ASPxLabel7" runat="server" Text="Id" />
                                <dxe:ASPxTextBox ID="txtRuleId" runat="server" />
                                <dxe:ASPxLabel ID="ASPxLabel8" runat="server" Text="Name" />
                                <dxe:ASPxTextBox ID="txtMatchingName" runat="server" />
                                <dxe:ASPxLabel ID="ASPxLabel11" runat="server" Text="Keywords" />
                                <dxe:ASPxTextBox ID="txtkeywords" runat="server" />
                                <dxe:ASPxLabel ID="ASPxLabel9" runat="server" Text="Notes" />
                                <dxe:ASPxMemo ID="txtMatchNotes" runat="server" />
                                <dxcp:ASPxCallbackPanel ID="cbpRefreshAttributeText" runat="server" ClientInstanceName="cbpRefreshAttributeText" OnCallback="cbpRefreshAttributeText_CallBack">
                                  <PanelCollection>
                                    <dxp:PanelContent ID="PanelContent4" runat="server">
                                      <dxwgv:ASPxGridView ID="grdMatchRules" runat="server" ClientInstanceName="grdMatchRules" KeyFieldName="AlternateId" AutoGenerateColumns="False" EnableCallBacks="False" OnCustomCallback="grdMatchRules_Callback" OnCellEditorInitialize="grdMatchRules_CellEditorInitialize" OnHtmlRowCreated="grdMatchRules_HtmlRowCreated" OnParseValue="grdMatchRules_ParseValue" OnRowUpdating="grdMatchRules_RowUpdating" OnRowInserting="grdMatchRules_RowInserting" OnRowDeleting="grdMatchRules_RowDeleting" OnInitNewRow="grdMatchRules_InitNewRow" OnRowValidating="grdMatchRules_RowValidating">
                                        <Columns>
                                          <dxwgv:GridViewCommandColumn ShowSelectCheckbox="True" NewButton-Visible="True" EditButton-Visible="True" DeleteButton-Visible="True" />
                                          <dxwgv:GridViewDataTextColumn FieldName="Priority" ReadOnly="True" />
                                          <dxwgv:GridViewDataTextColumn FieldName="AttributesAsText" Caption="Match Keys">
                                            <EditItemTemplate>
                                              <dxe:ASPxButtonEdit ID="btnDisplayAttributes" runat="server" ClientInstanceName="btnDisplayAttributes">
                                                <Buttons><dxe:EditButton /></Buttons>
                                                <ClientSideEvents ButtonClick="function(s,e){popSelectAttributes.Show();cbkRefreshAttributes.PerformCallback('');}" />
                                              </dxe:ASPxButtonEdit>
                                            </EditItemTemplate>
                                          </dxwgv:GridViewDataTextColumn>
                                        </Columns>
                                      </dxwgv:ASPxGridView>
                                    </dxp:PanelContent>
                                  </PanelCollection>
                                </dxcp:ASPxCallbackPanel>
                              </dxw:ContentControl>
                            </ContentCollection>
                          </dxtc:TabPage>
                          <dxtc:TabPage Name="Tab2" Text="Tab2">
                            <ContentCollection>
                              <dxw:ContentControl ID="ContentControl1" runat="server">
                                <dxrp:ASPxRoundPanel ID="ASPxRoundPanel1" runat="server">
                                  <PanelCollection>
                                    <dxp:PanelContent ID="PanelContent5" runat="server">
                                      <dxcb:ASPxCallback ID="cbkAssignSourceTable" runat="server" OnCallback="cbkAssignSourceTable_Callback" />
                                    </dxp:PanelContent>
                                  </PanelCollection>
                                </dxrp:ASPxRoundPanel>
                              </dxw:ContentControl>
                            </ContentCollection>
                          </dxtc:TabPage>
                        </TabPages>
                      </dxtc:ASPxPageControl>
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
<dxpc:ASPxPopupControl ID="popupNewRule" runat="server" ClientInstanceName="popupNewRule" HeaderText="New Match Rule">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
      <dxe:ASPxLabel ID="lblName" runat="server" Text="Name" />
      <dxe:ASPxTextBox ID="txtRuleName" runat="server" />
      <dxe:ASPxButton ID="btnNewOk" runat="server" Text="OK" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){cbkNewRule.PerformCallback('new');}" />
      </dxe:ASPxButton>
      <dxe:ASPxButton ID="ASPxButton6" runat="server" Text="Cancel" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){popupNewRule.Hide();}" />
      </dxe:ASPxButton>
      <dxcb:ASPxCallback ID="cbkNewRule" runat="server" ClientInstanceName="cbkNewRule" OnCallback="cbkNewRule_Callback">
        <ClientSideEvents CallbackComplete="function(s,e){if(e.result!='-1'){popupNewRule.Hide();grdRuleList.PerformCallback('newruleid~'+e.result);cbpRuleDetail.PerformCallback('selectnewrule~'+e.result);}}" />
      </dxcb:ASPxCallback>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popSelectAttributes" runat="server" ClientInstanceName="popSelectAttributes" HeaderText="Match Keys">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbpRefreshAttributes" runat="server">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent1" runat="server">
            <dxcp:ASPxCallbackPanel ID="cbkRefreshAttributes" runat="server" ClientInstanceName="cbkRefreshAttributes" OnCallback="cbkRefreshAttributes_CallBack">
              <PanelCollection>
                <dxp:PanelContent runat="server">
            <dxe:ASPxDropDownEdit ID="cboAttributes" runat="server" ClientInstanceName="cboAttributes" />
                </dxp:PanelContent>
              </PanelCollection>
            </dxcp:ASPxCallbackPanel>
            <dxe:ASPxButton ID="btnUseAttributes" runat="server" Text="OK" AutoPostBack="False">
              <ClientSideEvents Click="function(s,e){popSelectAttributes.Hide();cbpRefreshAttributeText.PerformCallback(cboAttributes.GetText());}" />
            </dxe:ASPxButton>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxm:ASPxMenu ID="mnuToolbar" runat="server" OnItemClick="mnuToolbar_ItemClick" />

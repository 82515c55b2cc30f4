<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlRulesManagement" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxClasses" TagPrefix="dxw" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxSplitter" TagPrefix="dxsp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTabControl" TagPrefix="dxtc" %>
<asp:ObjectDataSource ID="dsContextList" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetContextList" />
<asp:ObjectDataSource ID="dsKeywordList" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetKeywordList" />
<dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
<dxhf:ASPxHiddenField ID="hidControls" runat="server" />
<dxrp:ASPxRoundPanel ID="ASPxRoundPanel1" runat="server" />
<dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" OnCallback="cbpMain_CallBack">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent6" runat="server">
      <dxsp:ASPxSplitter ID="RuleMgtSplitter" runat="server">
        <Panes>
          <dxsp:SplitterPane Name="Pane1">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="LHSPane" runat="server">
                <dxcp:ASPxCallbackPanel ID="cbpFinder" runat="server" ClientInstanceName="cbpFinder" OnCallback="cbpFinder_Callback">
                <PanelCollection>
                <dxp:PanelContent runat="server">
                <dxp:ASPxPanel ID="pnlFinder" runat="server">
                  <PanelCollection>
                    <dxp:PanelContent ID="PanelContent1" runat="server">
                      <dxp:ASPxPanel ID="pnlSearchFields" runat="server">
                        <PanelCollection>
                          <dxp:PanelContent ID="PanelContent4" runat="server">
                            <dxe:ASPxLabel ID="ASPxLabel6" runat="server" />
                            <dxe:ASPxComboBox ID="cboContext" runat="server" DataSourceID="dsContextList" TextField="GroupValue" ValueField="GroupValue" />
                            <dxe:ASPxHyperLink ID="hypClearContext" runat="server" />
                            <dxe:ASPxLabel ID="ASPxLabel5" runat="server" />
                            <dxe:ASPxComboBox ID="cboKeyword" runat="server" DataSourceID="dsKeywordList" TextField="GroupValue" ValueField="GroupValue" />
                            <dxe:ASPxHyperLink ID="hypClearKeyword" runat="server" />
                            <dxe:ASPxButton ID="btnSearch" runat="server" Text="Search" AutoPostBack="false">
                              <ClientSideEvents Click="function(s,e){cbpFinder.PerformCallback('search~1');}" />
                            </dxe:ASPxButton>
                            <dxe:ASPxButton ID="btnClear" runat="server" Text="Clear" AutoPostBack="false">
                              <ClientSideEvents Click="function(s,e){cbpFinder.PerformCallback('clearfilter~1');cbpDetails.PerformCallback('clearruledetail~1');}" />
                            </dxe:ASPxButton>
                            <dxp:ASPxPanel ID="pnlResults" runat="server">
                              <PanelCollection>
                                <dxp:PanelContent ID="PanelContent3" runat="server">
                                  <dxwgv:ASPxGridView ID="grdAllRules" runat="server" KeyFieldName="RuleId" OnPageIndexChanged="grid_PageIndexChanged" OnAutoFilterCellEditorInitialize="grid_AutoFilterCellEditorInitialize">
                                    <Columns>
                                      <dxwgv:GridViewCommandColumn ShowSelectCheckbox="true" />
                                      <dxwgv:GridViewDataTextColumn FieldName="RuleId" Caption="Id" />
                                      <dxwgv:GridViewDataTextColumn FieldName="RuleLabel" Caption="Rule">
                                        <DataItemTemplate>
                                          <a href="javascript:void(0)" onclick="grdRule.SendCallback('SelectByMasterId~<%# DataBinder.Eval(((IDataItemContainer)Container).DataItem, "RuleId") %>');cbpRuleTabs.PerformCallback('tabs~1');c_cbkAddToRecentUsed.PerformCallback('ruletype~R|rulevalue~<%# DataBinder.Eval(((IDataItemContainer)Container).DataItem, "RuleId") %>');"><%# Server.HtmlEncode(Convert.ToString(DataBinder.Eval(((IDataItemContainer)Container).DataItem, "RuleLabel"))) %></a>
                                        </DataItemTemplate>
                                      </dxwgv:GridViewDataTextColumn>
                                      <dxwgv:GridViewDataTextColumn FieldName="Process" />
                                      <dxwgv:GridViewDataTextColumn FieldName="SubProcess" />
                                    </Columns>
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
              <dxsp:SplitterContentControl ID="RHSpane" runat="server">
                <dxcp:ASPxCallbackPanel ID="cbpDetails" runat="server" ClientInstanceName="cbpDetails" OnCallback="cbpDetails_CallBack" />
                <dxcp:ASPxCallbackPanel ID="cbpRuleDetail" runat="server" OnCallback="cbpRuleDetail_Callback" />
                <div id="headerBox" runat="server">
                </div>
                <dxe:ASPxLabel ID="lblRuleId" runat="server" />
                <dxe:ASPxLabel ID="lblRuleName" runat="server" />
                <dxe:ASPxLabel ID="lblRuleDescription" runat="server" />
                <div id="Div1" runat="server">
                </div>
                <dxrp:ASPxRoundPanel ID="ruleGridGroupBox" runat="server" />
                <dxwgv:ASPxGridView ID="grdRule" runat="server" ClientInstanceName="grdRule" OnCallback="grdRule_Callback" />
                <dxcp:ASPxCallbackPanel ID="cbpRuleTabs" runat="server" ClientInstanceName="cbpRuleTabs" OnCallback="cbpRuleTabs_Callback">
                <PanelCollection>
                <dxp:PanelContent runat="server">
                <dxtc:ASPxPageControl ID="pgcRuleMgmt" runat="server">
                  <TabPages>
                    <dxtc:TabPage Name="Tab1" Text="Authorship">
                      <ContentCollection>
                        <dxw:ContentControl ID="tabAuthorshipContent" runat="server">
                          <dxwgv:ASPxGridView ID="grdAuthorship" runat="server" />
                        </dxw:ContentControl>
                      </ContentCollection>
                    </dxtc:TabPage>
                    <dxtc:TabPage Name="Tab2" Text="Used by">
                      <ContentCollection>
                        <dxw:ContentControl ID="tabUsedByContent" runat="server">
                          <dxwgv:ASPxGridView ID="grdWhereUsed" runat="server" />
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
<dxcb:ASPxCallback ID="c_cbkAddToRecentUsed" runat="server" ClientInstanceName="c_cbkAddToRecentUsed" OnCallback="c_cbkAddToRecentUsed_Callback" />

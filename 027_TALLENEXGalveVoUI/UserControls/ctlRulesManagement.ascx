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
<asp:ObjectDataSource ID="dsContextList" runat="server" />
<asp:ObjectDataSource ID="dsKeywordList" runat="server" />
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
                <dxcp:ASPxCallbackPanel ID="cbpFinder" runat="server" OnCallback="cbpFinder_Callback" />
                <dxp:ASPxPanel ID="pnlFinder" runat="server">
                  <PanelCollection>
                    <dxp:PanelContent ID="PanelContent1" runat="server">
                      <dxp:ASPxPanel ID="pnlSearchFields" runat="server">
                        <PanelCollection>
                          <dxp:PanelContent ID="PanelContent4" runat="server">
                            <dxe:ASPxLabel ID="ASPxLabel6" runat="server" />
                            <dxe:ASPxComboBox ID="cboContext" runat="server" />
                            <dxe:ASPxHyperLink ID="hypClearContext" runat="server" />
                            <dxe:ASPxLabel ID="ASPxLabel5" runat="server" />
                            <dxe:ASPxComboBox ID="cboKeyword" runat="server" />
                            <dxe:ASPxHyperLink ID="hypClearKeyword" runat="server" />
                            <dxe:ASPxButton ID="btnSearch" runat="server" />
                            <dxe:ASPxButton ID="btnClear" runat="server" />
                            <dxp:ASPxPanel ID="pnlResults" runat="server">
                              <PanelCollection>
                                <dxp:PanelContent ID="PanelContent3" runat="server">
                                  <dxwgv:ASPxGridView ID="grdAllRules" runat="server" OnPageIndexChanged="grid_PageIndexChanged" OnAutoFilterCellEditorInitialize="grid_AutoFilterCellEditorInitialize" />
                                </dxp:PanelContent>
                              </PanelCollection>
                            </dxp:ASPxPanel>
                          </dxp:PanelContent>
                        </PanelCollection>
                      </dxp:ASPxPanel>
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxp:ASPxPanel>
              </dxsp:SplitterContentControl>
            </ContentCollection>
          </dxsp:SplitterPane>
          <dxsp:SplitterPane Name="Pane2">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="RHSpane" runat="server">
                <dxcp:ASPxCallbackPanel ID="cbpDetails" runat="server" OnCallback="cbpDetails_CallBack" />
                <dxcp:ASPxCallbackPanel ID="cbpRuleDetail" runat="server" OnCallback="cbpRuleDetail_Callback" />
                <div id="headerBox" runat="server">
                </div>
                <dxe:ASPxLabel ID="lblRuleId" runat="server" />
                <dxe:ASPxLabel ID="lblRuleName" runat="server" />
                <dxe:ASPxLabel ID="lblRuleDescription" runat="server" />
                <div id="Div1" runat="server">
                </div>
                <dxrp:ASPxRoundPanel ID="ruleGridGroupBox" runat="server" />
                <dxwgv:ASPxGridView ID="grdRule" runat="server" OnCallback="grdRule_Callback" />
                <dxcp:ASPxCallbackPanel ID="cbpRuleTabs" runat="server" OnCallback="cbpRuleTabs_Callback" />
                <dxtc:ASPxPageControl ID="pgcRuleMgmt" runat="server">
                  <TabPages>
                    <dxtc:TabPage Name="Tab1" Text="Tab1">
                      <ContentCollection>
                        <dxw:ContentControl ID="tabAuthorshipContent" runat="server">
                          <dxwgv:ASPxGridView ID="grdAuthorship" runat="server" />
                        </dxw:ContentControl>
                      </ContentCollection>
                    </dxtc:TabPage>
                    <dxtc:TabPage Name="Tab2" Text="Tab2">
                      <ContentCollection>
                        <dxw:ContentControl ID="tabUsedByContent" runat="server">
                          <dxwgv:ASPxGridView ID="grdWhereUsed" runat="server" />
                        </dxw:ContentControl>
                      </ContentCollection>
                    </dxtc:TabPage>
                  </TabPages>
                </dxtc:ASPxPageControl>
              </dxsp:SplitterContentControl>
            </ContentCollection>
          </dxsp:SplitterPane>
        </Panes>
      </dxsp:ASPxSplitter>
    </dxp:PanelContent>
  </PanelCollection>
</dxcp:ASPxCallbackPanel>
<dxcb:ASPxCallback ID="c_cbkAddToRecentUsed" runat="server" OnCallback="c_cbkAddToRecentUsed_Callback" />

<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popRuleSelection" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxLoadingPanel" TagPrefix="dxlp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxNavBar" TagPrefix="dxnb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxSplitter" TagPrefix="dxsp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
  <asp:ObjectDataSource ID="dsAllRules" runat="server" />
  <asp:ObjectDataSource ID="dsFunctionParams" runat="server">
    <SelectParameters><asp:Parameter Name="ruleId" /></SelectParameters>
  </asp:ObjectDataSource>
  <asp:ObjectDataSource ID="dsLDMSchema" runat="server" />
  <asp:ObjectDataSource ID="dsSourceSchemas" runat="server" />
  <asp:ObjectDataSource ID="dsContextList" runat="server" />
  <asp:ObjectDataSource ID="dsKeywordList" runat="server" />
  <dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
  <dxhf:ASPxHiddenField ID="hidControls" runat="server" />
  <dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" OnCallback="cbpMain_CallBack">
    <PanelCollection>
      <dxp:PanelContent ID="PanelContent6" runat="server">
        <dxsp:ASPxSplitter ID="ruleSplitter" runat="server">
          <Panes>
            <dxsp:SplitterPane Name="Pane1">
              <ContentCollection>
                <dxsp:SplitterContentControl ID="LHSPane" runat="server">
                  <dxcp:ASPxCallbackPanel ID="cbpFinder" runat="server" OnCallback="cbpFinder_Callback">
                    <PanelCollection>
                      <dxp:PanelContent runat="server">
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
                                          <dxwgv:ASPxGridView ID="grdAllRules" runat="server" OnCustomCallback="grdAllRules_CustomCallback" OnPageIndexChanged="grid_PageIndexChanged" OnAutoFilterCellEditorInitialize="grid_AutoFilterCellEditorInitialize" OnProcessColumnAutoFilter="grd_ProcessColumnAutoFilter" />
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
                  <dxm:ASPxMenu ID="mnuToolbar" runat="server" />
                  <dxe:ASPxLabel ID="lblMessage" runat="server" />
                  <dxcp:ASPxCallbackPanel ID="cbpDetails" runat="server" OnCallback="cbpDetails_CallBack" />
                  <dxcp:ASPxCallbackPanel ID="cbpRuleDetail" runat="server" />
                  <dxrp:ASPxRoundPanel ID="ruleDetailsGroupBox" runat="server" />
                  <dxe:ASPxLabel ID="lblHeadId" runat="server" />
                  <dxe:ASPxTextBox ID="txtRuleId" runat="server" />
                  <dxe:ASPxLabel ID="lblHeadRuleName" runat="server" />
                  <dxe:ASPxTextBox ID="txtRuleDetail" runat="server" />
                  <dxe:ASPxLabel ID="ASPxLabel9" runat="server" />
                  <dxe:ASPxMemo ID="txtDescription" runat="server" />
                  <dxwgv:ASPxGridView ID="grdRule" runat="server" OnCallback="grdRule_Callback" OnCustomCallback="grdRuleRefresh" />
                  <dxrp:ASPxRoundPanel ID="rdpkeywords" runat="server" />
                  <dxe:ASPxListBox ID="lstRuleKeywords" runat="server" />
                  <dxrp:ASPxRoundPanel ID="rdpWhereused" runat="server" />
                  <dxwgv:ASPxGridView ID="grdWhereUsed" runat="server" />
                  <dxcb:ASPxCallback ID="cbkAddToRecentUsed" runat="server" OnCallback="c_cbkAddToRecentUsed_Callback" />
                  <dxcb:ASPxCallback ID="cbkNewCondition" runat="server" OnCallback="cbkNewCondition_Callback" />
                </dxsp:SplitterContentControl>
              </ContentCollection>
            </dxsp:SplitterPane>
          </Panes>
        </dxsp:ASPxSplitter>
      </dxp:PanelContent>
    </PanelCollection>
  </dxcp:ASPxCallbackPanel>
  <dxpc:ASPxPopupControl ID="popSelectText" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl2" runat="server">
        <dxm:ASPxMenu ID="ASPxMenu1" runat="server" />
        <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
        <dxe:ASPxTextBox ID="txtTextParam" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popSelectNumParams" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl6" runat="server">
        <dxe:ASPxLabel ID="ASPxLabel8" runat="server" />
        <dxe:ASPxTextBox ID="txtNumberOfParams" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popSelectSchema" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
        <dxe:ASPxListBox ID="lstSelectSchema" runat="server" />
        <asp:ObjectDataSource ID="dsSchema" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popRuleEntryOptions" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl4" runat="server">
        <dxcp:ASPxCallbackPanel ID="cbpEntryOptions" runat="server" OnCallback="cbpEntryOptions_CallBack" />
        <dxnb:ASPxNavBar ID="navbarColValueSelectOptions" runat="server">
          <Groups>
            <dxnb:NavBarGroup Name="Group1" Text="Group1">
              <ContentTemplate>
                <dxcp:ASPxCallbackPanel ID="cbpLDM" runat="server" OnCallback="cbpLDM_CallBack">
                  <PanelCollection>
                    <dxp:PanelContent runat="server">
                      <dxwtl:ASPxTreeList ID="treLDM" runat="server" OnDataBound="tree_DataBound" />
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
                <dxe:ASPxButtonEdit ID="bedDestination" runat="server" />
                <dxe:ASPxListBox ID="lstDestination" runat="server" OnCallback="lstDestination_Callback" />
              </ContentTemplate>
            </dxnb:NavBarGroup>
            <dxnb:NavBarGroup Name="Group2" Text="Group2">
              <ContentTemplate>
                <dxcp:ASPxCallbackPanel ID="cbpSource" runat="server" OnCallback="cbpSource_CallBack">
                  <PanelCollection>
                    <dxp:PanelContent runat="server">
                      <dxwtl:ASPxTreeList ID="treSource" runat="server" OnDataBound="tree_DataBound" />
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
                <dxe:ASPxButtonEdit ID="bedSource" runat="server" />
                <dxe:ASPxListBox ID="lstSource" runat="server" OnCallback="lstSource_Callback" />
              </ContentTemplate>
            </dxnb:NavBarGroup>
            <dxnb:NavBarGroup Name="Group3" Text="Group3">
              <ContentTemplate>
                <dxe:ASPxTextBox ID="txtLiteralEntry" runat="server" />
              </ContentTemplate>
            </dxnb:NavBarGroup>
            <dxnb:NavBarGroup Name="Group4" Text="Group4" />
            <dxnb:NavBarGroup Name="Group5" Text="Group5">
              <ContentTemplate>
                <dxcp:ASPxCallbackPanel ID="cbpRecentList" runat="server" OnCallback="cbpRecentList_CallBack">
                  <PanelCollection>
                    <dxp:PanelContent runat="server">
                      <dxe:ASPxListBox ID="lstRecentFunctions" runat="server" />
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
              </ContentTemplate>
            </dxnb:NavBarGroup>
          </Groups>
        </dxnb:ASPxNavBar>
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popExceptionSelection" runat="server" />
  <dxpc:ASPxPopupControl ID="popupNewCondition" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
        <dxe:ASPxLabel ID="lblName" runat="server" />
        <dxe:ASPxTextBox ID="txtNewName" runat="server" />
        <dxe:ASPxLabel ID="lblNewRuleMessage" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popupSaveCondRule" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl7" runat="server">
        <dxe:ASPxLabel ID="lblSaveMessage" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popupSaveAs" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
        <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
        <dxe:ASPxTextBox ID="txtSaveAsName" runat="server" />
        <dxcb:ASPxCallback ID="cbkSaveAsCondition" runat="server" />
        <dxm:ASPxPopupMenu ID="popMenu" runat="server" />
        <dxm:ASPxPopupMenu ID="popEntryMenu" runat="server" />
        <dxm:ASPxPopupMenu ID="popActionsMenu" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="saveWarnpopup" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl8" runat="server">
        <dxlp:ASPxLoadingPanel ID="lpWarnMessage" runat="server" />
        <dxe:ASPxLabel ID="lblWarnMessage" runat="server" />
        <dxe:ASPxButton ID="btnYes" runat="server" />
        <dxe:ASPxButton ID="c_btnNo" runat="server" />
        <dxcb:ASPxCallback ID="cbkIsDirtySave" runat="server" OnCallback="cbkIsDirtySave_Callback" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popFunctionBuilder" runat="server" />
  <dxcb:ASPxCallback ID="cbkSaveAs" runat="server" OnCallback="cbkSaveAs_Callback" />
  <dxwgv:ASPxGridView ID="grdParameterList" runat="server" OnHtmlDataCellPrepared="grdParameterList_HtmlDataCellPrepared" OnBeforePerformDataSelect="grdParameterList_BeforePerformDataSelect">
    <Columns>
      <dxwgv:GridViewDataTextColumn Name="tplhypFuncParam">
        <DataItemTemplate>
          <dxe:ASPxHyperLink ID="hypFuncParam" runat="server" />
        </DataItemTemplate>
      </dxwgv:GridViewDataTextColumn>
    </Columns>
  </dxwgv:ASPxGridView>
</form>
</body>
</html>

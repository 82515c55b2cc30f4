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
<head runat="server"><title>GalveVo</title>
<script type="text/javascript">
  // Client side of the rule builder: the toolbar, the new/save/save-as callbacks and the entries of the rule grid
  // (RuleBuilderTemplate) post their choices back through cbpDetails and the callbacks below.
  function popupShow(id, show) { var d = document.getElementById(id); if (d) d.style.display = show ? '' : 'none'; }
  // A rule changed in cbpDetails and not saved (ruleDirty) asks first whether to save it (saveWarnpopup, cbkIsDirtySave).
  function openRule(id) {
    if (!(parseInt(id, 10) > 0)) return;
    if (window.ruleDirty) { window.pendingRuleId = id; popupShow('saveWarnpopup', true); return; }
    var q = location.search.replace(/([?&])ruleid=[^&]*&?/, '$1').replace(/[?&]$/, '');
    location.search = (q.length > 0 ? q + '&' : '?') + 'ruleid=' + id;
  }
  function toolbarClick(name) {
    if (name == 'new') popupShow('popupNewCondition', true);
    else if (name == 'save') cbkNewCondition.PerformCallback('saveNew~1');
    else if (name == 'saveas') popupShow('popupSaveAs', true);
    else if (name == 'remove') cbpMain.PerformCallback('remove~1');
    else if (name == 'select') returnRule();
  }
  // Select: hands the rule shown (saved) to the screen that opened the popup, adds it to the recently used and closes it:
  // grdAllRules' cpParentReturnMethod and cpParentPopup (Page_Load) name its function and popup, on the window that holds
  // the popup.
  function returnRule() {
    var id = document.querySelector('[id$=_txtRuleId_I]').value, m = window.parent[grdAllRules.cpParentReturnMethod], p = window.parent[String(grdAllRules.cpParentPopup).split('.').pop()];
    if (!(parseInt(id, 10) > 0)) { alert('Save the rule first.'); return; }
    if (typeof m == 'function') m('rule', document.querySelector('[id$=_txtRuleDetail_I]').value, id);
    cbkAddToRecentUsed.PerformCallback('ruletype~R|rulevalue~' + id);
    if (p && p.Hide) p.Hide();
  }
  function newConditionDone(arg, result) {
    if (arg.indexOf('setupNew') == 0) {
      if (result == '-2') { alert('A rule with this name exists already.'); return; }
      popupShow('popupNewCondition', false);
      cbpDetails.PerformCallback('selectnewrule~1');
    } else {
      if (result == '-1') { alert('The rule is not complete.'); return; }
      window.ruleDirty = false;
      openRule(result);
    }
  }
  function AddNewRuleBefore(parentId, position) { cbpDetails.PerformCallback('addbefore~' + position); }
  function AddNewRuleAfter(parentId, position) { cbpDetails.PerformCallback('addafter~' + position); }
  function DeleteRule(parentId, position) { cbpDetails.PerformCallback('deletenewrule~' + position); }
  function ChangeRuleOperator(parentId, position, value) { cbpDetails.PerformCallback('changeopnewrule~1|ruleid~' + position + '|opvalue~' + value); }
  // An entry of the rule (IF, THEN, ELSE or an action): asks for a fixed value and sets it. A parameter of a function entry
  // opens the entry menu (popEntryMenu), whose options give its value (setEntry).
  function ruleclick(proc, parentId, position, type, subRuleId, text, paramNo, elseDefault, entryPosition, evt) {
    if (/PARAM$/.test(proc)) {
      window.entry = { proc: proc, position: position, elseDefault: elseDefault, paramNo: paramNo, entryPosition: entryPosition };
      hidControls.Set('subruletype', type);
      hidControls.Set('subrulevalue', text);
      popEntryMenu.ShowAtPos(evt.pageX, evt.pageY);
      return;
    }
    var value = prompt('Value', text || '');
    if (value == null) return;
    cbpDetails.PerformCallback('reloadnewrule~1|proc~' + proc + '|ruleid~' + position + '|subruleid~0|subrulevalue~' + (value.length > 0 ? value : 'reset')
      + '|elseDefault~' + elseDefault + '|ruleType~L|paramno~' + (paramNo || 0) + '|ruleentryposition~' + (entryPosition || 0));
  }
  // The entry menu's option: the entry options popup shows its group (cbpEntryOptions), whose tree and the recently used
  // its panels then load.
  function entryOption(name) {
    window.entryOptionName = name;
    popupShow('popRuleEntryOptions', true);
    cbpEntryOptions.PerformCallback(name);
  }
  // The parameter's value chosen in the entry options: a fixed value (ruleType L; "" resets it) or an attribute (A, its
  // name), which is also added to the recently used.
  function setEntry(ruleType, value) {
    popupShow('popRuleEntryOptions', false);
    cbpDetails.PerformCallback('reloadnewrule~1|proc~' + entry.proc + '|ruleid~' + entry.position + '|subruleid~0|subrulevalue~' + (value.length > 0 ? value : 'reset')
      + '|elseDefault~' + entry.elseDefault + '|ruleType~' + ruleType + (ruleType == 'A' ? '|subruletype~AttributeName' : '') + '|paramno~' + entry.paramNo
      + '|ruleentryposition~' + entry.entryPosition);
    if (ruleType == 'A') cbkAddToRecentUsed.PerformCallback('ruletype~A|rulevalue~' + value);
  }
</script>
</head>
<body>
<form id="form1" runat="server">
  <asp:ObjectDataSource ID="dsAllRules" runat="server" />
  <asp:ObjectDataSource ID="dsFunctionParams" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetRuleParameters">
    <SelectParameters><asp:Parameter Name="ruleId" Type="Int32" /></SelectParameters>
  </asp:ObjectDataSource>
  <asp:ObjectDataSource ID="dsLDMSchema" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetLdmEntityTreeview" />
  <asp:ObjectDataSource ID="dsSourceSchemas" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetSourceEntityTreeview">
    <SelectParameters><asp:Parameter Name="excludePrimary" Type="Boolean" DefaultValue="false" /></SelectParameters>
  </asp:ObjectDataSource>
  <asp:ObjectDataSource ID="dsContextList" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetContextList" />
  <asp:ObjectDataSource ID="dsKeywordList" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetKeywordList" />
  <asp:ObjectDataSource ID="dsRecentRules" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetAllRecentUsedRules" />
  <dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
  <dxhf:ASPxHiddenField ID="hidControls" runat="server" />
  <dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" ClientInstanceName="cbpMain" OnCallback="cbpMain_CallBack">
    <PanelCollection>
      <dxp:PanelContent ID="PanelContent6" runat="server">
        <dxsp:ASPxSplitter ID="ruleSplitter" runat="server">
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
                                      <ClientSideEvents Click="function(s,e){cbpFinder.PerformCallback('clearfilter~1');}" />
                                    </dxe:ASPxButton>
                                  </dxp:PanelContent>
                                </PanelCollection>
                              </dxp:ASPxPanel>
                                <dxp:ASPxPanel ID="pnlResults" runat="server">
                                  <PanelCollection>
                                    <dxp:PanelContent ID="PanelContent3" runat="server">
                                      <dxe:ASPxButton ID="btnShowFilter" runat="server" Text="Show filter" AutoPostBack="False">
                                        <ClientSideEvents Click="function(s,e){grdAllRules.PerformCallback('showFilterRow');}" />
                                      </dxe:ASPxButton>
                                      <dxe:ASPxButton ID="btnHideFilter" runat="server" Text="Hide filter" AutoPostBack="False">
                                        <ClientSideEvents Click="function(s,e){grdAllRules.PerformCallback('hideFilterRow');}" />
                                      </dxe:ASPxButton>
                                      <dxwgv:ASPxGridView ID="grdAllRules" runat="server" ClientInstanceName="grdAllRules" OnCustomCallback="grdAllRules_CustomCallback" OnPageIndexChanged="grid_PageIndexChanged" OnAutoFilterCellEditorInitialize="grid_AutoFilterCellEditorInitialize" OnProcessColumnAutoFilter="grd_ProcessColumnAutoFilter" KeyFieldName="RuleId">
                                        <Columns>
                                          <dxwgv:GridViewCommandColumn ShowSelectCheckbox="true" />
                                          <dxwgv:GridViewDataTextColumn FieldName="RuleId" Caption="Id" />
                                          <dxwgv:GridViewDataTextColumn FieldName="RuleLabel" Caption="Rule">
                                            <DataItemTemplate>
                                              <a href="javascript:void(0)" onclick="openRule(<%# DataBinder.Eval(((IDataItemContainer)Container).DataItem, "RuleId") %>);"><%# Server.HtmlEncode(Convert.ToString(DataBinder.Eval(((IDataItemContainer)Container).DataItem, "RuleLabel"))) %></a>
                                            </DataItemTemplate>
                                          </dxwgv:GridViewDataTextColumn>
                                          <dxwgv:GridViewDataTextColumn FieldName="SubProcess" Caption="Context" />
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
                  </dxcp:ASPxCallbackPanel>
                </dxsp:SplitterContentControl>
              </ContentCollection>
            </dxsp:SplitterPane>
            <dxsp:SplitterPane Name="Pane2">
              <ContentCollection>
                <dxsp:SplitterContentControl ID="RHSpane" runat="server">
                  <dxm:ASPxMenu ID="mnuToolbar" runat="server">
                    <Items>
                      <dxm:MenuItem Name="new" Text="New" />
                      <dxm:MenuItem Name="save" Text="Save" />
                      <dxm:MenuItem Name="saveas" Text="Save as" />
                      <dxm:MenuItem Name="remove" Text="Delete" />
                      <dxm:MenuItem Name="select" Text="Select" />
                    </Items>
                    <ClientSideEvents ItemClick="function(s,e){toolbarClick(e.item.name);}" />
                  </dxm:ASPxMenu>
                  <dxe:ASPxLabel ID="lblMessage" runat="server" />
                  <dxcp:ASPxCallbackPanel ID="cbpDetails" runat="server" ClientInstanceName="cbpDetails" OnCallback="cbpDetails_CallBack">
                  <ClientSideEvents EndCallback="function(s,e){window.ruleDirty=true;}" />
                  <PanelCollection>
                  <dxp:PanelContent runat="server">
                  <dxcp:ASPxCallbackPanel ID="cbpRuleDetail" runat="server" />
                  <dxrp:ASPxRoundPanel ID="ruleDetailsGroupBox" runat="server" />
                  <dxe:ASPxLabel ID="lblHeadId" runat="server" />
                  <dxe:ASPxTextBox ID="txtRuleId" runat="server" />
                  <dxe:ASPxLabel ID="lblHeadRuleName" runat="server" />
                  <dxe:ASPxTextBox ID="txtRuleDetail" runat="server" />
                  <dxe:ASPxLabel ID="ASPxLabel9" runat="server" />
                  <dxe:ASPxMemo ID="txtDescription" runat="server" />
                  <dxwgv:ASPxGridView ID="grdRule" runat="server" ClientInstanceName="grdRule" OnCallback="grdRule_Callback" OnCustomCallback="grdRuleRefresh" />
                  <dxrp:ASPxRoundPanel ID="rdpkeywords" runat="server" />
                  <dxe:ASPxListBox ID="lstRuleKeywords" runat="server" SelectionMode="CheckColumn" TextField="GroupValue" ValueField="GroupValue" />
                  <dxrp:ASPxRoundPanel ID="rdpWhereused" runat="server" />
                  <dxwgv:ASPxGridView ID="grdWhereUsed" runat="server" />
                  </dxp:PanelContent>
                  </PanelCollection>
                  </dxcp:ASPxCallbackPanel>
                  <dxcb:ASPxCallback ID="cbkAddToRecentUsed" runat="server" ClientInstanceName="cbkAddToRecentUsed" OnCallback="c_cbkAddToRecentUsed_Callback" />
                  <dxcb:ASPxCallback ID="cbkNewCondition" runat="server" ClientInstanceName="cbkNewCondition" OnCallback="cbkNewCondition_Callback">
                    <ClientSideEvents CallbackComplete="function(s,e){newConditionDone(e.parameter,e.result);}" />
                  </dxcb:ASPxCallback>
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
        <dxcp:ASPxCallbackPanel ID="cbpEntryOptions" runat="server" ClientInstanceName="cbpEntryOptions" OnCallback="cbpEntryOptions_CallBack">
          <ClientSideEvents EndCallback="function(s,e){if(entryOptionName=='ldm')cbpLDM.PerformCallback('');else if(entryOptionName=='source')cbpSource.PerformCallback('');cbpRecentList.PerformCallback('');}" />
          <PanelCollection>
            <dxp:PanelContent runat="server">
        <dxnb:ASPxNavBar ID="navbarColValueSelectOptions" runat="server">
          <Groups>
            <dxnb:NavBarGroup Name="Group1" Text="Group1">
              <ContentTemplate>
                <dxcp:ASPxCallbackPanel ID="cbpLDM" runat="server" ClientInstanceName="cbpLDM" OnCallback="cbpLDM_CallBack">
                  <PanelCollection>
                    <dxp:PanelContent runat="server">
                      <dxwtl:ASPxTreeList ID="treLDM" runat="server" DataSourceID="dsLDMSchema" KeyFieldName="Field" ParentFieldName="ParentID" OnDataBound="tree_DataBound">
                        <Columns><dxwtl:TreeListDataColumn FieldName="FieldLabel" /></Columns>
                      </dxwtl:ASPxTreeList>
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
                <dxe:ASPxButtonEdit ID="bedDestination" runat="server" />
                <input type="button" value="Search" onclick="lstDestination.PerformCallback('desttxt~'+document.querySelector('[id$=_bedDestination_I]').value);" />
                <dxe:ASPxListBox ID="lstDestination" runat="server" ClientInstanceName="lstDestination" TextField="ObjectFullName" ValueField="ObjectFullName" OnCallback="lstDestination_Callback">
                  <ClientSideEvents ValueChanged="function(s,e){setEntry('A',s.GetValue());}" />
                </dxe:ASPxListBox>
              </ContentTemplate>
            </dxnb:NavBarGroup>
            <dxnb:NavBarGroup Name="Group2" Text="Group2">
              <ContentTemplate>
                <dxcp:ASPxCallbackPanel ID="cbpSource" runat="server" ClientInstanceName="cbpSource" OnCallback="cbpSource_CallBack">
                  <PanelCollection>
                    <dxp:PanelContent runat="server">
                      <dxwtl:ASPxTreeList ID="treSource" runat="server" DataSourceID="dsSourceSchemas" KeyFieldName="Field" ParentFieldName="ParentID" OnDataBound="tree_DataBound">
                        <Columns><dxwtl:TreeListDataColumn FieldName="FieldLabel" /></Columns>
                      </dxwtl:ASPxTreeList>
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
                <dxe:ASPxButtonEdit ID="bedSource" runat="server" />
                <input type="button" value="Search" onclick="lstSource.PerformCallback('srctxt~'+document.querySelector('[id$=_bedSource_I]').value);" />
                <dxe:ASPxListBox ID="lstSource" runat="server" ClientInstanceName="lstSource" TextField="ObjectFullName" ValueField="ObjectFullName" OnCallback="lstSource_Callback">
                  <ClientSideEvents ValueChanged="function(s,e){setEntry('A',s.GetValue());}" />
                </dxe:ASPxListBox>
              </ContentTemplate>
            </dxnb:NavBarGroup>
            <dxnb:NavBarGroup Name="Group3" Text="Group3">
              <ContentTemplate>
                <dxe:ASPxTextBox ID="txtLiteralEntry" runat="server">
                  <ClientSideEvents KeyPress="function(s,e){if(e.htmlEvent.keyCode==13)setEntry('L',s.GetText());}" />
                </dxe:ASPxTextBox>
              </ContentTemplate>
            </dxnb:NavBarGroup>
            <dxnb:NavBarGroup Name="Group4" Text="Group4" />
            <dxnb:NavBarGroup Name="Group5" Text="Group5">
              <ContentTemplate>
                <dxcp:ASPxCallbackPanel ID="cbpRecentList" runat="server" ClientInstanceName="cbpRecentList" OnCallback="cbpRecentList_CallBack">
                  <PanelCollection>
                    <dxp:PanelContent runat="server">
                      <dxe:ASPxListBox ID="lstRecentFunctions" runat="server" DataSourceID="dsRecentRules" TextField="RuleCleanName" ValueField="RuleId" />
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
              </ContentTemplate>
            </dxnb:NavBarGroup>
          </Groups>
        </dxnb:ASPxNavBar>
            </dxp:PanelContent>
          </PanelCollection>
        </dxcp:ASPxCallbackPanel>
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popExceptionSelection" runat="server" />
  <dxm:ASPxPopupMenu ID="popEntryMenu" runat="server" ClientInstanceName="popEntryMenu">
    <Items>
      <dxm:MenuItem Name="ldm" Text="LDM attribute" />
      <dxm:MenuItem Name="source" Text="Source attribute" />
      <dxm:MenuItem Name="fixedvalue" Text="Fixed value" />
    </Items>
    <ClientSideEvents ItemClick="function(s,e){s.Hide();entryOption(e.item.name);}" />
  </dxm:ASPxPopupMenu>
  <dxpc:ASPxPopupControl ID="popupNewCondition" runat="server" HeaderText="New conditional rule">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
        <dxe:ASPxLabel ID="lblName" runat="server" Text="Name" />
        <dxe:ASPxTextBox ID="txtNewName" runat="server" />
        <dxe:ASPxLabel ID="lblNewRuleMessage" runat="server" />
        <input type="button" value="Create" onclick="cbkNewCondition.PerformCallback('setupNew~1');" />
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
  <dxpc:ASPxPopupControl ID="popupSaveAs" runat="server" HeaderText="Save as">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
        <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
        <dxe:ASPxTextBox ID="txtSaveAsName" runat="server" />
        <input type="button" value="Save as" onclick="popupShow('popupSaveAs', false);cbkSaveAs.PerformCallback('saveas~1');" />
        <dxcb:ASPxCallback ID="cbkSaveAsCondition" runat="server" />
        <dxm:ASPxPopupMenu ID="popMenu" runat="server" />
        <dxm:ASPxPopupMenu ID="popActionsMenu" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="saveWarnpopup" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl8" runat="server">
        <dxlp:ASPxLoadingPanel ID="lpWarnMessage" runat="server" />
        <dxe:ASPxLabel ID="lblWarnMessage" runat="server" Text="Save the changes to this rule?" />
        <dxe:ASPxButton ID="btnYes" runat="server" Text="Yes" AutoPostBack="false">
          <ClientSideEvents Click="function(s,e){cbkIsDirtySave.PerformCallback('save~1');}" />
        </dxe:ASPxButton>
        <dxe:ASPxButton ID="c_btnNo" runat="server" Text="No" AutoPostBack="false">
          <ClientSideEvents Click="function(s,e){window.ruleDirty=false;openRule(pendingRuleId);}" />
        </dxe:ASPxButton>
        <dxcb:ASPxCallback ID="cbkIsDirtySave" runat="server" ClientInstanceName="cbkIsDirtySave" OnCallback="cbkIsDirtySave_Callback">
          <ClientSideEvents CallbackComplete="function(s,e){if(e.result=='-1'){alert('The rule is not complete.');return;}window.ruleDirty=false;openRule(pendingRuleId);}" />
        </dxcb:ASPxCallback>
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popFunctionBuilder" runat="server" />
  <dxcb:ASPxCallback ID="cbkSaveAs" runat="server" ClientInstanceName="cbkSaveAs" OnCallback="cbkSaveAs_Callback">
    <ClientSideEvents CallbackComplete="function(s,e){window.ruleDirty=false;openRule(e.result);}" />
  </dxcb:ASPxCallback>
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

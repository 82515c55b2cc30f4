<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popSimpleRuleSelector" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxNavBar" TagPrefix="dxnb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server" id="Head1"><title>GalveVo</title>
<script type="text/javascript">
  // An entry of the chosen function (RuleEntryTemplate in grdRule), right-clicked: the function itself asks for its
  // number of parameters; a parameter opens the entry menu (popEntryMenu), whose options give its value (setEntry).
  // grdRule_Callback changes the entry kept in the session; the grid is then drawn again from it (grdRuleRefresh).
  function ruleclick(proc, parentId, position, type, subRuleId, text, paramNo, elseDefault, entryPosition, evt) {
    var arg;
    if (proc == 'TOPLEVEL') {
      var count = prompt('Number of parameters', '');
      if (count == null) return;
      arg = 'proc~TOPLEVEL|ruleType~R|subruleid~' + parentId + '|subrulevalue~' + text + '|paramCount~' + (parseInt(count, 10) || 0);
    } else {
      window.entry = { paramNo: paramNo, position: entryPosition };
      hidControls.Set('subruletype', type);
      hidControls.Set('subrulevalue', text);
      popEntryMenu.ShowAtPos(evt.pageX, evt.pageY);
      return;
    }
    window.ruleEntryChanged = true;
    grdRule.SendCallback(arg);
  }
  // The entry menu's option: the entry options popup shows its group (cbpEntryOptions), whose tree (and recently used
  // functions) its panels then load.
  function entryOption(name) {
    window.entryOptionName = name;
    popRuleEntryOptions.Show();
    cbpEntryOptions.PerformCallback(name);
  }
  // The parameter's value chosen in the entry options: a fixed value (ruleType L; "" resets it) or an attribute (A, an LDM
  // entry), which is also added to the recently used.
  function setEntry(ruleType, value) {
    popRuleEntryOptions.Hide();
    window.ruleEntryChanged = true;
    grdRule.SendCallback('proc~ENTRYLEVEL|ruleType~' + ruleType + '|subruleid~0|subrulevalue~' + (value.length > 0 ? value : 'reset') + '|paramno~' + entry.paramNo
      + '|ruleentryposition~' + entry.position);
    if (ruleType == 'A') cbkAddToRecentUsed.PerformCallback('ruletype~A|rulevalue~' + value);
  }
  // OK (cbkSaveInSessionAndClose): hands the chosen function (its entry, with its parameters, stays in the session) to the
  // screen that opened the popup, adds it to the recently used and closes it: its function and popup are named by the
  // query's returnJSMethod and parentPopup (hdnControl), on the window that holds the popup.
  function returnFunction() {
    var a = document.querySelector('[id*=_grdRule_] a'), m = window.parent[hdnControl.Get('parentReturnJSMethod')], p = window.parent[hdnControl.Get('parentPopup')], id = window.chosenRuleId || hidControls.Get('subruleid');
    if (typeof m == 'function' && a) m('function', a.textContent, id);
    if (a) cbkAddToRecentUsed.PerformCallback('ruletype~R|rulevalue~' + id);
    if (p && p.Hide) p.Hide();
  }
</script>
</head>
<body>
<form id="form1" runat="server">
  <asp:ObjectDataSource ID="dsAllRules" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetFunctions" />
  <asp:ObjectDataSource ID="dsFunctionParams" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetRuleParametersFromDB">
    <SelectParameters><asp:Parameter Name="ruleId" Type="Int32" DefaultValue="0" /></SelectParameters>
  </asp:ObjectDataSource>
  <asp:ObjectDataSource ID="dsLDMSchema" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetLdmEntityTreeview" />
  <asp:ObjectDataSource ID="dsSourceSchemas" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetSourceEntityTreeview">
    <SelectParameters><asp:Parameter Name="excludePrimary" Type="Boolean" DefaultValue="false" /></SelectParameters>
  </asp:ObjectDataSource>
  <asp:ObjectDataSource ID="dsSchema" runat="server" />
  <asp:ObjectDataSource ID="dsRecentRules" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetAllRecentUsedRules" />
  <dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
  <dxhf:ASPxHiddenField ID="hidControls" runat="server" />
  <dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" OnCallback="cbpMain_CallBack">
    <PanelCollection>
      <dxp:PanelContent ID="PanelContent6" runat="server">
        <dxcp:ASPxCallbackPanel ID="cbpMenu" runat="server" ClientInstanceName="cbpMenu" OnCallback="cbpMenu_CallBack">
          <PanelCollection>
            <dxp:PanelContent runat="server">
              <dxm:ASPxMenu ID="mnuToolbar" runat="server">
                <Items>
                  <dxm:MenuItem Name="Item1" Text="Item1" />
                  <dxm:MenuItem Name="Item2" Text="Item2" />
                  <dxm:MenuItem Name="Item3" Text="Item3">
                    <Template>
                      <dxe:ASPxButton ID="btnEdit" runat="server" />
                    </Template>
                  </dxm:MenuItem>
                </Items>
              </dxm:ASPxMenu>
            </dxp:PanelContent>
          </PanelCollection>
        </dxcp:ASPxCallbackPanel>
        <dxm:ASPxMenu ID="mnuToolbar2" runat="server" />
        <dxcp:ASPxCallbackPanel ID="cbpFunctionFinder" runat="server" ClientInstanceName="cbpFunctionFinder" OnCallback="cbpFunctionFinder_Callback">
          <ClientSideEvents EndCallback="function(s,e){grdRule.SendCallback('proc~SELRULE');}" />
          <PanelCollection>
            <dxp:PanelContent runat="server">
              <dxwgv:ASPxGridView ID="grdFunctions" runat="server" DataSourceID="dsAllRules" KeyFieldName="RuleId" OnPageIndexChanged="grdFunctions_PageIndexChanged" OnAutoFilterCellEditorInitialize="grid_AutoFilterCellEditorInitialize">
                <Columns>
                  <dxwgv:GridViewCommandColumn ShowSelectCheckbox="true" />
                  <dxwgv:GridViewDataTextColumn FieldName="RuleLabel" Caption="Function">
                    <DataItemTemplate>
                      <a href="javascript:void(0)" onclick="chosenRuleId=<%# DataBinder.Eval(((IDataItemContainer)Container).DataItem, "RuleId") %>;cbpFunctionFinder.PerformCallback('ruleid~'+chosenRuleId);cbpMenu.PerformCallback('type~<%# DataBinder.Eval(((IDataItemContainer)Container).DataItem, "RuleType") %>');"><%# Server.HtmlEncode(Convert.ToString(DataBinder.Eval(((IDataItemContainer)Container).DataItem, "RuleCleanName"))) %></a>
                    </DataItemTemplate>
                  </dxwgv:GridViewDataTextColumn>
                  <dxwgv:GridViewDataTextColumn FieldName="RuleDesc" Caption="Description" />
                </Columns>
              </dxwgv:ASPxGridView>
            </dxp:PanelContent>
          </PanelCollection>
        </dxcp:ASPxCallbackPanel>
        <dxcp:ASPxCallbackPanel ID="cbpRuleDetail" runat="server">
          <PanelCollection>
            <dxp:PanelContent runat="server">
              <dxwgv:ASPxGridView ID="grdRule" runat="server" ClientInstanceName="grdRule" OnCallback="grdRule_Callback" OnCustomCallback="grdRuleRefresh">
                <ClientSideEvents EndCallback="function(s,e){if(window.ruleEntryChanged){window.ruleEntryChanged=false;s.PerformCallback('');}}" />
              </dxwgv:ASPxGridView>
            </dxp:PanelContent>
          </PanelCollection>
        </dxcp:ASPxCallbackPanel>
        <dxcb:ASPxCallback ID="cbkAddToRecentUsed" runat="server" ClientInstanceName="cbkAddToRecentUsed" OnCallback="c_cbkAddToRecentUsed_Callback" />
      </dxp:PanelContent>
    </PanelCollection>
  </dxcp:ASPxCallbackPanel>
  <dxpc:ASPxPopupControl ID="popPickSelectNumParams" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl2" runat="server">
        <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
        <dxe:ASPxTextBox ID="txtNumberOfParameters" runat="server" />
        <dxe:ASPxButton ID="ASPxButton1" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popSelectNumParams" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl6" runat="server">
        <dxe:ASPxLabel ID="ASPxLabel8" runat="server" />
        <dxe:ASPxTextBox ID="txtNumberOfParams" runat="server" />
        <dxe:ASPxButton ID="ASPxButton5" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popSelectSchema" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
        <dxe:ASPxListBox ID="lstSelectSchema" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popSelectSchemaAndClose" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
        <dxe:ASPxListBox ID="lstSelectAndCloseSchema" runat="server" />
        <asp:ObjectDataSource ID="ObjectDataSource1" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popRuleEntryOptions" runat="server" ClientInstanceName="popRuleEntryOptions">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl4" runat="server">
        <dxcp:ASPxCallbackPanel ID="cbpEntryOptions" runat="server" ClientInstanceName="cbpEntryOptions" OnCallback="cbpEntryOptions_CallBack">
          <ClientSideEvents EndCallback="function(s,e){if(entryOptionName=='ldm')cbpLDM.PerformCallback('');else if(entryOptionName=='source'){cbpSource.PerformCallback('');cbpRecentList.PerformCallback('');}}" />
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
                <dxcp:ASPxCallbackPanel ID="cbpRecentList" runat="server" ClientInstanceName="cbpRecentList" OnCallback="cbpRecentList_CallBack">
                  <PanelCollection>
                    <dxp:PanelContent runat="server">
                      <dxe:ASPxListBox ID="lstRecentFunctions" runat="server" DataSourceID="dsRecentRules" TextField="RuleCleanName" ValueField="RuleId" />
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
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
          </Groups>
        </dxnb:ASPxNavBar>
            </dxp:PanelContent>
          </PanelCollection>
        </dxcp:ASPxCallbackPanel>
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popFunctionBuilder" runat="server" />
  <dxm:ASPxPopupMenu ID="popEntryMenu" runat="server" ClientInstanceName="popEntryMenu">
    <Items>
      <dxm:MenuItem Name="ldm" Text="LDM attribute" />
      <dxm:MenuItem Name="source" Text="Source attribute" />
      <dxm:MenuItem Name="fixedvalue" Text="Fixed value" />
    </Items>
    <ClientSideEvents ItemClick="function(s,e){s.Hide();entryOption(e.item.name);}" />
  </dxm:ASPxPopupMenu>
  <input type="button" value="OK" onclick="cbkSaveInSessionAndClose.PerformCallback('close~1');" />
  <dxcb:ASPxCallback ID="cbkSaveInSessionAndClose" runat="server" ClientInstanceName="cbkSaveInSessionAndClose" OnCallback="cbkSaveInSessionAndClose_Callback">
    <ClientSideEvents CallbackComplete="function(s,e){returnFunction();}" />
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

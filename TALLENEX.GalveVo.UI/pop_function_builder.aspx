<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popFunctionBuilder" %>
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
<head runat="server" id="Head1"><title>GalveVo</title>
<script type="text/javascript">
  // The function builder's toolbar: a new function (name popup, then cbkNewFunction), delete the ticked one, save.
  function functionToolbarClick(name) {
    if (name == 'new') document.getElementById('popupNewFunction').style.display = '';
    else if (name == 'remove') cbpMain.PerformCallback('remove~1');
    else if (name == 'save') cbpFunctionBuilderDetails.PerformCallback('savefunction~1');
  }
  // A function of the list: its details load and the list selects it (cbpFunctionBuilderFinder), as the test run and the
  // parameters read the list's selection. A function changed and not saved (functionDirty) is saved first (saveWarnpopup,
  // cbkIsDirtySave).
  function selectFunction(id) {
    if (window.functionDirty) { window.pendingFunctionId = id; saveWarnpopup.Show(); cbkIsDirtySave.PerformCallback('save~1'); return; }
    cbpFunctionBuilderDetails.PerformCallback('selectnewfunction~' + id);
    cbpFunctionBuilderFinder.PerformCallback('newruleid~' + id);
  }
  document.addEventListener('change', function (e) { if (e.target.closest('[id$=_cbpFunctionBuilderDetails]')) window.functionDirty = true; });
  // The script's right click opens the entry menu (popMenu), whose option shows its group of the entry options
  // (cbpEntryOptions) and loads its tree (cbpLDM, cbpSource); the attribute or fixed value chosen there is written into the
  // script where its caret was.
  function entryOption(name) {
    window.entryOptionName = name;
    popRuleEntryOptions.Show();
    cbpEntryOptions.PerformCallback(name);
  }
  function insertEntry(value) {
    var t = document.querySelector('textarea[id$=_funcTextArea]'), p = t.selectionStart;
    popRuleEntryOptions.Hide();
    t.value = t.value.substring(0, p) + value + t.value.substring(t.selectionEnd);
    window.functionDirty = true;
  }
</script>
</head>
<body>
<form id="form1" runat="server">
  <asp:ObjectDataSource ID="dsExpressionRules" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetExpressionRules" />
  <asp:ObjectDataSource ID="dsFunctionParams" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetRuleParameters">
    <SelectParameters><asp:Parameter Name="ruleId" Type="Int32" DefaultValue="0" /></SelectParameters>
  </asp:ObjectDataSource>
  <asp:ObjectDataSource ID="dsAllRules" runat="server" />
  <asp:ObjectDataSource ID="dsLDMSchema" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetLdmEntityTreeview" />
  <asp:ObjectDataSource ID="dsSourceSchemas" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetSourceEntityTreeview">
    <SelectParameters><asp:Parameter Name="excludePrimary" Type="Boolean" DefaultValue="false" /></SelectParameters>
  </asp:ObjectDataSource>
  <asp:ObjectDataSource ID="dsPopupFunctionParams" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetRuleParametersFromDB">
    <SelectParameters><asp:Parameter Name="ruleId" Type="Int32" DefaultValue="0" /></SelectParameters>
  </asp:ObjectDataSource>
  <asp:ObjectDataSource ID="dsSchema" runat="server" />
  <dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
  <dxhf:ASPxHiddenField ID="hidControls" runat="server" />
  <dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" ClientInstanceName="cbpMain" OnCallback="cbpMain_CallBack">
    <PanelCollection>
      <dxp:PanelContent ID="PanelContent6" runat="server">
        <dxsp:ASPxSplitter ID="ASPxSplitter1" runat="server">
          <Panes>
            <dxsp:SplitterPane Name="Pane1">
              <ContentCollection>
                <dxsp:SplitterContentControl ID="LHSPane" runat="server">
                  <dxcp:ASPxCallbackPanel ID="cbpFunctionBuilderFinder" runat="server" ClientInstanceName="cbpFunctionBuilderFinder" OnCallback="cbpFunctionBuilderFinder_Callback">
                    <PanelCollection>
                      <dxp:PanelContent runat="server">
                        <dxe:ASPxButton ID="btnShowFilter" runat="server" Text="Show filter" AutoPostBack="False">
                          <ClientSideEvents Click="function(s,e){grdFunctionBuilderList.PerformCallback('showFilterRow');}" />
                        </dxe:ASPxButton>
                        <dxe:ASPxButton ID="btnHideFilter" runat="server" Text="Hide filter" AutoPostBack="False">
                          <ClientSideEvents Click="function(s,e){grdFunctionBuilderList.PerformCallback('hideFilterRow');}" />
                        </dxe:ASPxButton>
                        <dxwgv:ASPxGridView ID="grdFunctionBuilderList" runat="server" ClientInstanceName="grdFunctionBuilderList" DataSourceID="dsExpressionRules" KeyFieldName="RuleId" OnCustomCallback="grdFunctionBuilderList_CustomCallback" OnProcessColumnAutoFilter="grd_ProcessColumnAutoFilter" OnPageIndexChanged="grid_PageIndexChanged" OnAutoFilterCellEditorInitialize="grid_AutoFilterCellEditorInitialize">
                          <Columns>
                            <dxwgv:GridViewCommandColumn ShowSelectCheckbox="true" />
                            <dxwgv:GridViewDataTextColumn FieldName="RuleId" Caption="Id" />
                            <dxwgv:GridViewDataTextColumn FieldName="RuleLabel" Caption="Function">
                              <DataItemTemplate>
                                <a href="javascript:void(0)" onclick="selectFunction(<%# DataBinder.Eval(((IDataItemContainer)Container).DataItem, "RuleId") %>);"><%# Server.HtmlEncode(Convert.ToString(DataBinder.Eval(((IDataItemContainer)Container).DataItem, "RuleLabel"))) %></a>
                              </DataItemTemplate>
                            </dxwgv:GridViewDataTextColumn>
                          </Columns>
                        </dxwgv:ASPxGridView>
                      </dxp:PanelContent>
                    </PanelCollection>
                  </dxcp:ASPxCallbackPanel>
                </dxsp:SplitterContentControl>
              </ContentCollection>
            </dxsp:SplitterPane>
            <dxsp:SplitterPane Name="Pane2">
              <ContentCollection>
                <dxsp:SplitterContentControl ID="RHSpane" runat="server">
                  <dxcp:ASPxCallbackPanel ID="cbpFunctionBuilderDetails" runat="server" ClientInstanceName="cbpFunctionBuilderDetails" OnCallback="cbpFunctionBuilderDetails_CallBack">
                    <ClientSideEvents EndCallback="function(s,e){window.functionDirty=false;}" />
                    <PanelCollection>
                      <dxp:PanelContent runat="server">
                        <dxm:ASPxMenu ID="mnuToolbarMain" runat="server">
                          <Items>
                            <dxm:MenuItem Name="new" Text="New" />
                            <dxm:MenuItem Name="remove" Text="Delete" />
                            <dxm:MenuItem Name="save" Text="Save" />
                          </Items>
                          <ClientSideEvents ItemClick="function(s,e){functionToolbarClick(e.item.name);}" />
                        </dxm:ASPxMenu>
                        <dxe:ASPxLabel ID="lblFuncMessage" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
                        <dxe:ASPxTextBox ID="txtFunctionId" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel6" runat="server" />
                        <dxe:ASPxTextBox ID="txtFunctionName" runat="server" />
                        <dxe:ASPxLabel ID="lblResultType" runat="server" />
                        <dxe:ASPxComboBox ID="cboResultType" runat="server">
                          <Items>
                            <dxe:ListEditItem Text="Text" Value="Text" />
                            <dxe:ListEditItem Text="Number" Value="Number" />
                            <dxe:ListEditItem Text="Date" Value="Date" />
                            <dxe:ListEditItem Text="Logical" Value="Logical" />
                            <dxe:ListEditItem Text="Any" Value="Any" />
                            <dxe:ListEditItem Text="ListOfText" Value="ListOfText" />
                            <dxe:ListEditItem Text="ListOfNumber" Value="ListOfNumber" />
                            <dxe:ListEditItem Text="ListOfAny" Value="ListOfAny" />
                          </Items>
                        </dxe:ASPxComboBox>
                        <dxe:ASPxLabel ID="ASPxLabel4" runat="server" />
                        <dxe:ASPxMemo ID="memoDescription" runat="server" />
                        <dxrp:ASPxRoundPanel ID="parametersGroupBox" runat="server" />
                        <dxwgv:ASPxGridView ID="grdFunctionParameters" runat="server" ClientInstanceName="grdFunctionParameters" DataSourceID="dsFunctionParams" KeyFieldName="Order" OnCustomCallback="grdFunctionParameters_CustomCallback" OnRowValidating="grdFunctionParameters_RowValidating" OnInitNewRow="grdFunctionParameters_InitNewRow" OnRowInserting="grdFunctionParameters_RowInserting" OnRowUpdating="grdFunctionParameters_RowUpdating" OnRowDeleting="grdFunctionParameters_RowDeleting">
                          <Columns>
                            <dxwgv:GridViewCommandColumn NewButton-Visible="True" DeleteButton-Visible="True" />
                            <dxwgv:GridViewDataTextColumn FieldName="Order" ReadOnly="True" />
                            <dxwgv:GridViewDataTextColumn FieldName="Description" />
                            <dxwgv:GridViewDataComboBoxColumn FieldName="Type">
                              <PropertiesComboBox ValueType="System.Int32">
                                <Items>
                                  <dxe:ListEditItem Text="Text" Value="37" />
                                  <dxe:ListEditItem Text="Number" Value="3" />
                                  <dxe:ListEditItem Text="Date" Value="4" />
                                  <dxe:ListEditItem Text="Logical" Value="0" />
                                  <dxe:ListEditItem Text="Any" Value="10" />
                                  <dxe:ListEditItem Text="ListOfText" Value="26" />
                                  <dxe:ListEditItem Text="ListOfNumber" Value="25" />
                                  <dxe:ListEditItem Text="ListOfAny" Value="24" />
                                </Items>
                              </PropertiesComboBox>
                            </dxwgv:GridViewDataComboBoxColumn>
                          </Columns>
                          <SettingsBehavior AllowSelectByRowClick="True" />
                          <ClientSideEvents RowDblClick="function(s,e){grdFunctionParameters.PerformCallback(e.visibleIndex);}" EndCallback="function(s,e){cbpMenu.PerformCallback('refreshParameterMenu~1');}" />
                        </dxwgv:ASPxGridView>
                        <dxe:ASPxButton ID="btnUp" runat="server" Text="Up" AutoPostBack="False">
                          <ClientSideEvents Click="function(s,e){grdFunctionParameters.PerformCallback('up');}" />
                        </dxe:ASPxButton>
                        <dxe:ASPxButton ID="btnDown" runat="server" Text="Down" AutoPostBack="False">
                          <ClientSideEvents Click="function(s,e){grdFunctionParameters.PerformCallback('down');}" />
                        </dxe:ASPxButton>
                        <dxcp:ASPxCallbackPanel ID="cbpMenu" runat="server" ClientInstanceName="cbpMenu" OnCallback="cbpMenu_CallBack">
                          <PanelCollection>
                            <dxp:PanelContent ID="PanelContent2" runat="server">
                              <dxm:ASPxMenu ID="mnuParameters" runat="server">
                                <Items>
                                  <dxm:MenuItem Name="Parameters" Text="Parameters" />
                                </Items>
                              </dxm:ASPxMenu>
                            </dxp:PanelContent>
                          </PanelCollection>
                        </dxcp:ASPxCallbackPanel>
                        <dxe:ASPxButton ID="btnTest" runat="server" Text="Test" AutoPostBack="False">
                          <ClientSideEvents Click="function(s,e){popupTestFunction.Show();cbpTest.PerformCallback('loadtestgrid~');}" />
                        </dxe:ASPxButton>
                        <dxhf:ASPxHiddenField ID="hfCaret" runat="server" />
                        <textarea id="funcTextArea" runat="server" oncontextmenu="popMenu.ShowAtPos(event.pageX,event.pageY);return false;"></textarea>
                        <dxcb:ASPxCallback ID="cbkGetRuleFullText" runat="server" OnCallback="cbkGetRuleFullText_Callback" />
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
  <dxpc:ASPxPopupControl ID="popupTestFunction" runat="server" ClientInstanceName="popupTestFunction">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl2" runat="server">
        <dxcp:ASPxCallbackPanel ID="cbpTest" runat="server" ClientInstanceName="cbpTest" OnCallback="cbpTest_CallBack">
          <PanelCollection>
            <dxp:PanelContent ID="PanelContent1" runat="server">
              <dxrp:ASPxRoundPanel ID="rpnlTestFunction" runat="server" />
              <dxwgv:ASPxGridView ID="grdTest" runat="server" ClientInstanceName="grdTest" KeyFieldName="Name" OnRowUpdating="grdTest_RowUpdating" OnCancelRowEditing="grdTest_CancelRowEditing" OnRowValidating="grdTest_RowValidating" OnCustomCallback="grdTest_CustomCallback" OnCellEditorInitialize="grdTest_CellEditorInitialize">
                <Columns>
                  <dxwgv:GridViewDataTextColumn FieldName="Name" />
                  <dxwgv:GridViewDataTextColumn FieldName="Value" />
                  <dxwgv:GridViewDataTextColumn FieldName="Type" />
                </Columns>
                <ClientSideEvents RowClick="function(s,e){grdTest.PerformCallback(e.visibleIndex);}" />
              </dxwgv:ASPxGridView>
              <dxe:ASPxButton ID="ASPxButton1" runat="server" Text="Run" AutoPostBack="False">
                <ClientSideEvents Click="function(s,e){cbkExecute.PerformCallback('run~1');}" />
              </dxe:ASPxButton>
              <dxe:ASPxLabel ID="ASPxLabel1" runat="server" Text="Result" />
              <dxe:ASPxTextBox ID="txtTestResult" runat="server" ClientInstanceName="txtTestResult" />
              <dxe:ASPxButton ID="btnCloseTest" runat="server" Text="Close" AutoPostBack="False">
                <ClientSideEvents Click="function(s,e){popupTestFunction.Hide();}" />
              </dxe:ASPxButton>
            </dxp:PanelContent>
          </PanelCollection>
        </dxcp:ASPxCallbackPanel>
        <dxcb:ASPxCallback ID="cbkExecute" runat="server" ClientInstanceName="cbkExecute" OnCallback="cbkSPExecute_Callback">
          <ClientSideEvents CallbackComplete="function(s,e){txtTestResult.SetText(e.result);}" />
        </dxcb:ASPxCallback>
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popupNewFunction" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
        <dxe:ASPxLabel ID="ASPxLabel7" runat="server" Text="Name" />
        <dxe:ASPxTextBox ID="txtNewFunctionName" runat="server" />
        <dxe:ASPxLabel ID="lblNewFuncMessage" runat="server" />
        <dxe:ASPxButton ID="btnNewFuncOk" runat="server" Text="OK" AutoPostBack="false">
          <ClientSideEvents Click="function(s,e){cbkNewFunction.PerformCallback('new~1');}" />
        </dxe:ASPxButton>
        <dxe:ASPxButton ID="ASPxButton4" runat="server" />
        <dxcb:ASPxCallback ID="cbkNewFunction" runat="server" ClientInstanceName="cbkNewFunction" OnCallback="cbkNewFunction_Callback">
          <ClientSideEvents CallbackComplete="function(s,e){if(e.result=='-1'){alert('A function with this name exists already.');return;}document.getElementById('popupNewFunction').style.display='none';cbpMain.PerformCallback('selectnewfunction~'+e.result);}" />
        </dxcb:ASPxCallback>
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
  <dxpc:ASPxPopupControl ID="popRuleEntryOptions" runat="server" ClientInstanceName="popRuleEntryOptions">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl4" runat="server">
        <dxcp:ASPxCallbackPanel ID="cbpEntryOptions" runat="server" ClientInstanceName="cbpEntryOptions" OnCallback="cbpEntryOptions_CallBack">
          <ClientSideEvents EndCallback="function(s,e){if(entryOptionName=='ldm')cbpLDM.PerformCallback('');else if(entryOptionName=='source')cbpSource.PerformCallback('');}" />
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
                        <ClientSideEvents ValueChanged="function(s,e){insertEntry(s.GetValue());}" />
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
                        <ClientSideEvents ValueChanged="function(s,e){insertEntry(s.GetValue());}" />
                      </dxe:ASPxListBox>
                    </ContentTemplate>
                  </dxnb:NavBarGroup>
                  <dxnb:NavBarGroup Name="Group3" Text="Group3">
                    <ContentTemplate>
                      <dxe:ASPxTextBox ID="txtLiteralEntry" runat="server">
                        <ClientSideEvents KeyPress="function(s,e){if(e.htmlEvent.keyCode==13)insertEntry(s.GetText());}" />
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
  <dxm:ASPxPopupMenu ID="popMenu" runat="server" ClientInstanceName="popMenu">
    <Items>
      <dxm:MenuItem Name="ldm" Text="LDM attribute" />
      <dxm:MenuItem Name="source" Text="Source attribute" />
      <dxm:MenuItem Name="fixedvalue" Text="Fixed value" />
    </Items>
    <ClientSideEvents ItemClick="function(s,e){s.Hide();entryOption(e.item.name);}" />
  </dxm:ASPxPopupMenu>
  <dxpc:ASPxPopupControl ID="saveWarnpopup" runat="server" ClientInstanceName="saveWarnpopup">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl7" runat="server">
        <dxlp:ASPxLoadingPanel ID="lpWarnMessage" runat="server" />
        <dxe:ASPxLabel ID="lblWarnMessage" runat="server" Text="Saving the changes to the function" />
        <dxcb:ASPxCallback ID="cbkIsDirtySave" runat="server" ClientInstanceName="cbkIsDirtySave" OnCallback="cbkIsDirtySave_Callback">
          <ClientSideEvents CallbackComplete="function(s,e){saveWarnpopup.Hide();window.functionDirty=false;selectFunction(pendingFunctionId);}" />
        </dxcb:ASPxCallback>
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="errpopup" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
        <dxe:ASPxLabel ID="errmessage" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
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

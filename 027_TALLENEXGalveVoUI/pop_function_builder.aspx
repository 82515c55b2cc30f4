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
<head runat="server" id="Head1"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
  <asp:ObjectDataSource ID="dsExpressionRules" runat="server" />
  <asp:ObjectDataSource ID="dsFunctionParams" runat="server">
    <SelectParameters><asp:Parameter Name="ruleId" /></SelectParameters>
  </asp:ObjectDataSource>
  <asp:ObjectDataSource ID="dsAllRules" runat="server" />
  <asp:ObjectDataSource ID="dsLDMSchema" runat="server" />
  <asp:ObjectDataSource ID="dsSourceSchemas" runat="server" />
  <asp:ObjectDataSource ID="dsPopupFunctionParams" runat="server">
    <SelectParameters><asp:Parameter Name="ruleId" /></SelectParameters>
  </asp:ObjectDataSource>
  <asp:ObjectDataSource ID="dsSchema" runat="server" />
  <dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
  <dxhf:ASPxHiddenField ID="hidControls" runat="server" />
  <dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" OnCallback="cbpMain_CallBack">
    <PanelCollection>
      <dxp:PanelContent ID="PanelContent6" runat="server">
        <dxsp:ASPxSplitter ID="ASPxSplitter1" runat="server">
          <Panes>
            <dxsp:SplitterPane Name="Pane1">
              <ContentCollection>
                <dxsp:SplitterContentControl ID="LHSPane" runat="server">
                  <dxcp:ASPxCallbackPanel ID="cbpFunctionBuilderFinder" runat="server" OnCallback="cbpFunctionBuilderFinder_Callback">
                    <PanelCollection>
                      <dxp:PanelContent runat="server">
                        <dxwgv:ASPxGridView ID="grdFunctionBuilderList" runat="server" KeyFieldName="RuleId" OnCustomCallback="grdFunctionBuilderList_CustomCallback" OnProcessColumnAutoFilter="grd_ProcessColumnAutoFilter" OnPageIndexChanged="grid_PageIndexChanged" OnAutoFilterCellEditorInitialize="grid_AutoFilterCellEditorInitialize">
                          <Columns>
                            <dxwgv:GridViewDataTextColumn FieldName="RuleId" />
                            <dxwgv:GridViewDataTextColumn FieldName="RuleName" />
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
                  <dxcp:ASPxCallbackPanel ID="cbpFunctionBuilderDetails" runat="server" OnCallback="cbpFunctionBuilderDetails_CallBack">
                    <PanelCollection>
                      <dxp:PanelContent runat="server">
                        <dxm:ASPxMenu ID="mnuToolbarMain" runat="server">
                          <Items>
                            <dxm:MenuItem Name="Item1" Text="Item1" />
                            <dxm:MenuItem Name="Item2" Text="Item2" />
                            <dxm:MenuItem Name="Item3" Text="Item3" />
                          </Items>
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
                        <dxwgv:ASPxGridView ID="grdFunctionParameters" runat="server" KeyFieldName="Order" OnCustomCallback="grdFunctionParameters_CustomCallback" OnRowValidating="grdFunctionParameters_RowValidating" OnInitNewRow="grdFunctionParameters_InitNewRow" OnRowInserting="grdFunctionParameters_RowInserting" OnRowUpdating="grdFunctionParameters_RowUpdating" OnRowDeleting="grdFunctionParameters_RowDeleting">
                          <Columns>
                            <dxwgv:GridViewDataTextColumn FieldName="Order" />
                            <dxwgv:GridViewDataTextColumn FieldName="Description" />
                            <dxwgv:GridViewDataTextColumn FieldName="Type" />
                          </Columns>
                        </dxwgv:ASPxGridView>
                        <dxe:ASPxButton ID="btnUp" runat="server" />
                        <dxe:ASPxButton ID="btnDown" runat="server" />
                        <dxcp:ASPxCallbackPanel ID="cbpMenu" runat="server" OnCallback="cbpMenu_CallBack">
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
                        <dxe:ASPxButton ID="btnTest" runat="server" />
                        <dxhf:ASPxHiddenField ID="hfCaret" runat="server" />
                        <textarea id="funcTextArea" runat="server"></textarea>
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
  <dxpc:ASPxPopupControl ID="popupTestFunction" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl2" runat="server">
        <dxcp:ASPxCallbackPanel ID="cbpTest" runat="server" OnCallback="cbpTest_CallBack">
          <PanelCollection>
            <dxp:PanelContent ID="PanelContent1" runat="server">
              <dxrp:ASPxRoundPanel ID="rpnlTestFunction" runat="server" />
              <dxwgv:ASPxGridView ID="grdTest" runat="server" KeyFieldName="Name" OnRowUpdating="grdTest_RowUpdating" OnCancelRowEditing="grdTest_CancelRowEditing" OnRowValidating="grdTest_RowValidating" OnCustomCallback="grdTest_CustomCallback" OnCellEditorInitialize="grdTest_CellEditorInitialize">
                <Columns>
                  <dxwgv:GridViewDataTextColumn FieldName="Name" />
                  <dxwgv:GridViewDataTextColumn FieldName="Value" />
                  <dxwgv:GridViewDataTextColumn FieldName="Type" />
                </Columns>
              </dxwgv:ASPxGridView>
              <dxe:ASPxButton ID="ASPxButton1" runat="server" />
              <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
              <dxe:ASPxTextBox ID="txtTestResult" runat="server" />
              <dxe:ASPxButton ID="btnCloseTest" runat="server" />
            </dxp:PanelContent>
          </PanelCollection>
        </dxcp:ASPxCallbackPanel>
        <dxcb:ASPxCallback ID="cbkExecute" runat="server" OnCallback="cbkSPExecute_Callback" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popupNewFunction" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
        <dxe:ASPxLabel ID="ASPxLabel7" runat="server" />
        <dxe:ASPxTextBox ID="txtNewFunctionName" runat="server" />
        <dxe:ASPxLabel ID="lblNewFuncMessage" runat="server" />
        <dxe:ASPxButton ID="btnNewFuncOk" runat="server" />
        <dxe:ASPxButton ID="ASPxButton4" runat="server" />
        <dxcb:ASPxCallback ID="cbkNewFunction" runat="server" OnCallback="cbkNewFunction_Callback" />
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
  <dxpc:ASPxPopupControl ID="popRuleEntryOptions" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl4" runat="server">
        <dxcp:ASPxCallbackPanel ID="cbpEntryOptions" runat="server" OnCallback="cbpEntryOptions_CallBack">
          <PanelCollection>
            <dxp:PanelContent runat="server">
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
                </Groups>
              </dxnb:ASPxNavBar>
            </dxp:PanelContent>
          </PanelCollection>
        </dxcp:ASPxCallbackPanel>
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxm:ASPxPopupMenu ID="popMenu" runat="server" />
  <dxpc:ASPxPopupControl ID="saveWarnpopup" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl7" runat="server">
        <dxlp:ASPxLoadingPanel ID="lpWarnMessage" runat="server" />
        <dxe:ASPxLabel ID="lblWarnMessage" runat="server" />
        <dxcb:ASPxCallback ID="cbkIsDirtySave" runat="server" OnCallback="cbkIsDirtySave_Callback" />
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

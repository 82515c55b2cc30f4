<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlActivityEventTasks" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxNavBar" TagPrefix="dxnb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxSplitter" TagPrefix="dxsp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<asp:ObjectDataSource ID="dsSourceSchemas" runat="server" />
<asp:ObjectDataSource ID="dsLDMSchema" runat="server" />
<asp:ObjectDataSource ID="dsAllRules" runat="server" />
<asp:ObjectDataSource ID="dsFunctions" runat="server" />
<asp:ObjectDataSource ID="dsFunctionParams" runat="server">
  <SelectParameters><asp:Parameter Name="ruleId" /></SelectParameters>
</asp:ObjectDataSource>
<dxhf:ASPxHiddenField ID="hidErrors" runat="server" />
<dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
<dxrp:ASPxRoundPanel ID="ASPxRoundPanel1" runat="server" />
<dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" OnCallback="cbpMain_CallBack">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent6" runat="server">
      <dxsp:ASPxSplitter ID="activityEventsSplitter" runat="server">
        <Panes>
          <dxsp:SplitterPane Name="Pane1">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="SplitterContentControl2" runat="server">
                <dxrp:ASPxRoundPanel ID="ActivityEventsGroupBox" runat="server" />
                <dxcp:ASPxCallbackPanel ID="cbpActivityEvents" runat="server" OnCallback="cbpActivityEvents_Callback" />
                <div id="divEvents" runat="server">
                </div>
                <dxwtl:ASPxTreeList ID="tlActivityEvents" runat="server" KeyFieldName="UniqueId" ParentFieldName="ParentId">
                  <Columns>
                    <dxwtl:TreeListDataColumn FieldName="FieldName" Caption="Activity event" />
                  </Columns>
                </dxwtl:ASPxTreeList>
                <dxrp:ASPxRoundPanel ID="TaskListGroupBox" runat="server" />
                <dxcp:ASPxCallbackPanel ID="cbpTasks" runat="server" OnCallback="cbpTasks_Callback">
                  <PanelCollection>
                    <dxp:PanelContent ID="PanelContentTasks" runat="server">
                      <dxe:ASPxListBox ID="lbTasks" runat="server" ValueField="Id" TextField="Name" />
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
                <dxe:ASPxButton ID="btnTaskDown" runat="server" />
                <dxe:ASPxButton ID="btnTaskUp" runat="server" />
              </dxsp:SplitterContentControl>
            </ContentCollection>
          </dxsp:SplitterPane>
          <dxsp:SplitterPane Name="Pane2">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="SplitterContentControl1" runat="server">
                <dxcp:ASPxCallbackPanel ID="cbpRHS" runat="server" OnCallback="cbpRHS_CallBack">
                  <PanelCollection>
                    <dxp:PanelContent ID="PanelContent5" runat="server">
                      <dxm:ASPxMenu ID="mnuToolbar" runat="server" />
                      <dxe:ASPxLabel ID="lblMessage" runat="server" />
                      <dxrp:ASPxRoundPanel ID="TaskGroupBox" runat="server" />
                      <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
                      <dxe:ASPxTextBox ID="txtTaskName" runat="server" />
                      <dxe:ASPxLabel ID="ASPxLabel3" runat="server" />
                      <dxe:ASPxComboBox ID="cboType" runat="server" />
                      <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
                      <dxe:ASPxComboBox ID="cboConnection" runat="server" />
                      <dxe:ASPxLabel ID="ASPxLabel6" runat="server" />
                      <dxe:ASPxCheckBox ID="chkAsynchronous" runat="server" />
                      <dxrp:ASPxRoundPanel ID="ParamsGroupBox" runat="server" />
                      <dxcp:ASPxCallbackPanel ID="cbpParameterGrid" runat="server" OnCallback="cbpParameterGrid_Callback" />
                      <dxwgv:ASPxGridView ID="grdParameters" runat="server" OnPageIndexChanged="grdParameters_PageIndexChanged">
                        <Templates>
                          <TitlePanel>
                            <dxe:ASPxButton ID="btnAddRow" runat="server" />
                            <dxe:ASPxButton ID="btnDownRow" runat="server" />
                            <dxe:ASPxButton ID="btnUpRow" runat="server" />
                            <dxe:ASPxButton ID="btnRemRow" runat="server" />
                            <dxe:ASPxButton ID="btnEditRow" runat="server" />
                          </TitlePanel>
                        </Templates>
                      </dxwgv:ASPxGridView>
                      <dxe:ASPxMemo ID="txtSQL" runat="server" />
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
<dxpc:ASPxPopupControl ID="errpopup" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl7" runat="server">
      <dxe:ASPxLabel ID="errmessage" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popupNewTask" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
      <dxe:ASPxLabel ID="lblTaskName" runat="server" />
      <dxe:ASPxTextBox ID="txtNewName" runat="server" />
      <dxcb:ASPxCallback ID="cbkNewTask" runat="server" OnCallback="cbkNewTask_Callback" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popupTaskParameter" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbpParameter" runat="server" OnCallback="cbpParameter_Callback">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent1" runat="server">
            <dxe:ASPxLabel ID="lblParamId" runat="server" />
            <dxe:ASPxTextBox ID="txtTaskParamId" runat="server" />
            <dxe:ASPxLabel ID="ASPxLabel4" runat="server" />
            <dxe:ASPxTextBox ID="txtTaskParamName" runat="server" />
            <dxe:ASPxLabel ID="lblTaskParamType" runat="server" />
            <dxe:ASPxComboBox ID="cboTaskParamType" runat="server" />
            <dxe:ASPxLabel ID="lblTaskParamDataType" runat="server" />
            <dxe:ASPxComboBox ID="cboTaskParamDataType" runat="server" />
            <dxe:ASPxLabel ID="ASPxLabel5" runat="server" />
            <dxe:ASPxButtonEdit ID="btnEditValue" runat="server" />
            <dxe:ASPxLabel ID="lblEditMessage" runat="server" />
            <dxcb:ASPxCallback ID="cbkTaskParam" runat="server" OnCallback="cbkTaskParam_Callback" />
            <dxm:ASPxPopupMenu ID="popEntryMenu" runat="server" />
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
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
                    <dxwtl:ASPxTreeList ID="treLDM" runat="server" />
                  </dxp:PanelContent>
                </PanelCollection>
              </dxcp:ASPxCallbackPanel>
              <dxe:ASPxListBox ID="lstDestination" runat="server" OnCallback="lstDestination_Callback" />
            </ContentTemplate>
          </dxnb:NavBarGroup>
          <dxnb:NavBarGroup Name="Group2" Text="Group2">
            <ContentTemplate>
              <dxcp:ASPxCallbackPanel ID="cbpSource" runat="server" OnCallback="cbpSource_CallBack">
                <PanelCollection>
                  <dxp:PanelContent runat="server">
                    <dxwtl:ASPxTreeList ID="treSource" runat="server" />
                  </dxp:PanelContent>
                </PanelCollection>
              </dxcp:ASPxCallbackPanel>
              <dxe:ASPxListBox ID="lstSource" runat="server" OnCallback="lstSource_Callback" />
            </ContentTemplate>
          </dxnb:NavBarGroup>
          <dxnb:NavBarGroup Name="Group3" Text="Group3" />
          <dxnb:NavBarGroup Name="Group4" Text="Group4" />
        </Groups>
      </dxnb:ASPxNavBar>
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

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
<asp:ObjectDataSource ID="dsSourceSchemas" runat="server" TypeName="TALLENEX.GalveVo.UI.MetadataHelper" SelectMethod="GetSourceEntityTreeview" />
<asp:ObjectDataSource ID="dsLDMSchema" runat="server" TypeName="TALLENEX.GalveVo.UI.MetadataHelper" SelectMethod="GetLdmEntityTreeview" />
<asp:ObjectDataSource ID="dsAllRules" runat="server" />
<asp:ObjectDataSource ID="dsFunctions" runat="server" />
<asp:ObjectDataSource ID="dsFunctionParams" runat="server">
  <SelectParameters><asp:Parameter Name="ruleId" /></SelectParameters>
</asp:ObjectDataSource>
<dxhf:ASPxHiddenField ID="hidErrors" runat="server" />
<dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
<dxrp:ASPxRoundPanel ID="ASPxRoundPanel1" runat="server" />
<dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" ClientInstanceName="cbpMain" OnCallback="cbpMain_CallBack">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent6" runat="server">
      <dxsp:ASPxSplitter ID="activityEventsSplitter" runat="server">
        <Panes>
          <dxsp:SplitterPane Name="Pane1">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="SplitterContentControl2" runat="server">
                <dxrp:ASPxRoundPanel ID="ActivityEventsGroupBox" runat="server" />
                <dxcp:ASPxCallbackPanel ID="cbpActivityEvents" runat="server" OnCallback="cbpActivityEvents_Callback">
                  <PanelCollection>
                    <dxp:PanelContent runat="server">
                      <div id="divEvents" runat="server">
                      </div>
                      <dxwtl:ASPxTreeList ID="tlActivityEvents" runat="server" KeyFieldName="UniqueId" ParentFieldName="ParentId">
                        <Columns>
                          <dxwtl:TreeListDataColumn FieldName="FieldName" Caption="Activity event" />
                        </Columns>
                        <SettingsBehavior AllowFocusedNode="True" />
                        <ClientSideEvents FocusedNodeChanged="function(s,e){cbpTasks.PerformCallback('activitychanged~'+s.GetFocusedNodeKey());}" />
                      </dxwtl:ASPxTreeList>
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
                <dxrp:ASPxRoundPanel ID="TaskListGroupBox" runat="server" />
                <dxcp:ASPxCallbackPanel ID="cbpTasks" runat="server" ClientInstanceName="cbpTasks" OnCallback="cbpTasks_Callback">
                  <ClientSideEvents EndCallback="function(s,e){if(lbTasks.GetValue()!=null)cbpRHS.PerformCallback('loadtask~'+lbTasks.GetValue());}" />
                  <PanelCollection>
                    <dxp:PanelContent ID="PanelContentTasks" runat="server">
                      <dxe:ASPxListBox ID="lbTasks" runat="server" ClientInstanceName="lbTasks" ValueField="Id" TextField="Name">
                        <ClientSideEvents SelectedIndexChanged="function(s,e){cbpRHS.PerformCallback('loadtask~'+s.GetValue());}" />
                      </dxe:ASPxListBox>
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
                <dxe:ASPxButton ID="btnTaskDown" runat="server" Text="Down" AutoPostBack="False">
                  <ClientSideEvents Click="function(s,e){if(lbTasks.GetValue()!=null)cbpTasks.PerformCallback('down~'+lbTasks.GetValue());}" />
                </dxe:ASPxButton>
                <dxe:ASPxButton ID="btnTaskUp" runat="server" Text="Up" AutoPostBack="False">
                  <ClientSideEvents Click="function(s,e){if(lbTasks.GetValue()!=null)cbpTasks.PerformCallback('up~'+lbTasks.GetValue());}" />
                </dxe:ASPxButton>
              </dxsp:SplitterContentControl>
            </ContentCollection>
          </dxsp:SplitterPane>
          <dxsp:SplitterPane Name="Pane2">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="SplitterContentControl1" runat="server">
                <dxcp:ASPxCallbackPanel ID="cbpRHS" runat="server" ClientInstanceName="cbpRHS" OnCallback="cbpRHS_CallBack">
                  <PanelCollection>
                    <dxp:PanelContent ID="PanelContent5" runat="server">
                      <dxm:ASPxMenu ID="mnuToolbar" runat="server">
                        <Items>
                          <dxm:MenuItem Name="new" Text="New" />
                          <dxm:MenuItem Name="save" Text="Save" />
                          <dxm:MenuItem Name="clear" Text="Clear" />
                          <dxm:MenuItem Name="remove" Text="Remove" />
                        </Items>
                        <ClientSideEvents ItemClick="function(s,e){var n=e.item.name;if(n=='new')popupNewTask.Show();else if(n=='remove')cbpMain.PerformCallback('remove~1');else cbpRHS.PerformCallback(n+'~'+lbTasks.GetValue());}" />
                      </dxm:ASPxMenu>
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
                      <dxcp:ASPxCallbackPanel ID="cbpParameterGrid" runat="server" ClientInstanceName="cbpParameterGrid" OnCallback="cbpParameterGrid_Callback">
                        <PanelCollection>
                          <dxp:PanelContent runat="server">
                            <dxwgv:ASPxGridView ID="grdParameters" runat="server" KeyFieldName="Id" OnPageIndexChanged="grdParameters_PageIndexChanged">
                              <Settings ShowTitlePanel="True" />
                              <SettingsBehavior AllowSelectByRowClick="True" AllowSelectSingleRowOnly="True" />
                              <Templates>
                                <TitlePanel>
                                  <dxe:ASPxButton ID="btnAddRow" runat="server" Text="New" AutoPostBack="False">
                                    <ClientSideEvents Click="function(s,e){cbpParameter.PerformCallback('newtaskparam~1');popupTaskParameter.Show();}" />
                                  </dxe:ASPxButton>
                                  <dxe:ASPxButton ID="btnDownRow" runat="server" Text="Down" AutoPostBack="False">
                                    <ClientSideEvents Click="function(s,e){cbpParameterGrid.PerformCallback('down~1');}" />
                                  </dxe:ASPxButton>
                                  <dxe:ASPxButton ID="btnUpRow" runat="server" Text="Up" AutoPostBack="False">
                                    <ClientSideEvents Click="function(s,e){cbpParameterGrid.PerformCallback('up~1');}" />
                                  </dxe:ASPxButton>
                                  <dxe:ASPxButton ID="btnRemRow" runat="server" Text="Remove" AutoPostBack="False">
                                    <ClientSideEvents Click="function(s,e){cbpParameterGrid.PerformCallback('remove~1');}" />
                                  </dxe:ASPxButton>
                                  <dxe:ASPxButton ID="btnEditRow" runat="server" Text="Edit" AutoPostBack="False">
                                    <ClientSideEvents Click="function(s,e){cbpParameter.PerformCallback('loadtaskparam~1');popupTaskParameter.Show();}" />
                                  </dxe:ASPxButton>
                                </TitlePanel>
                              </Templates>
                            </dxwgv:ASPxGridView>
                          </dxp:PanelContent>
                        </PanelCollection>
                      </dxcp:ASPxCallbackPanel>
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
<dxpc:ASPxPopupControl ID="popupNewTask" runat="server" ClientInstanceName="popupNewTask" HeaderText="New Task">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
      <dxe:ASPxLabel ID="lblTaskName" runat="server" Text="Name" />
      <dxe:ASPxTextBox ID="txtNewName" runat="server" />
      <dxe:ASPxButton ID="btnNewTaskOk" runat="server" Text="OK" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){cbkNewTask.PerformCallback('new~1');}" />
      </dxe:ASPxButton>
      <dxcb:ASPxCallback ID="cbkNewTask" runat="server" ClientInstanceName="cbkNewTask" OnCallback="cbkNewTask_Callback">
        <ClientSideEvents CallbackComplete="function(s,e){popupNewTask.Hide();cbpTasks.PerformCallback('newtaskid~'+e.result);}" />
      </dxcb:ASPxCallback>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popupTaskParameter" runat="server" ClientInstanceName="popupTaskParameter" HeaderText="Task Parameter">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbpParameter" runat="server" ClientInstanceName="cbpParameter" OnCallback="cbpParameter_Callback">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent1" runat="server">
            <dxe:ASPxLabel ID="lblParamId" runat="server" />
            <dxe:ASPxTextBox ID="txtTaskParamId" runat="server" />
            <dxe:ASPxLabel ID="ASPxLabel4" runat="server" />
            <dxe:ASPxTextBox ID="txtTaskParamName" runat="server" />
            <dxe:ASPxLabel ID="lblTaskParamType" runat="server" />
            <dxe:ASPxComboBox ID="cboTaskParamType" runat="server">
              <Items>
                <dxe:ListEditItem Text="Literal" Value="1" />
                <dxe:ListEditItem Text="Variable" Value="2" />
              </Items>
            </dxe:ASPxComboBox>
            <dxe:ASPxLabel ID="lblTaskParamDataType" runat="server" />
            <dxe:ASPxComboBox ID="cboTaskParamDataType" runat="server">
              <Items>
                <dxe:ListEditItem Text="Date" Value="1" />
                <dxe:ListEditItem Text="Text" Value="2" />
                <dxe:ListEditItem Text="Number" Value="3" />
                <dxe:ListEditItem Text="Decimal" Value="4" />
                <dxe:ListEditItem Text="Boolean" Value="5" />
              </Items>
            </dxe:ASPxComboBox>
            <dxe:ASPxLabel ID="ASPxLabel5" runat="server" />
            <dxe:ASPxButtonEdit ID="btnEditValue" runat="server">
              <Buttons><dxe:EditButton /></Buttons>
              <ClientSideEvents ButtonClick="function(s,e){var r=document.getElementById(s.name).querySelector('input[type=button]').getBoundingClientRect();popEntryMenu.ShowAtPos(r.left+window.pageXOffset,r.bottom+window.pageYOffset);}" />
            </dxe:ASPxButtonEdit>
            <dxe:ASPxLabel ID="lblEditMessage" runat="server" />
            <dxe:ASPxButton ID="btnTaskParamOk" runat="server" Text="OK" AutoPostBack="False">
              <ClientSideEvents Click="function(s,e){cbkTaskParam.PerformCallback('save~1');}" />
            </dxe:ASPxButton>
            <dxcb:ASPxCallback ID="cbkTaskParam" runat="server" ClientInstanceName="cbkTaskParam" OnCallback="cbkTaskParam_Callback">
              <ClientSideEvents CallbackComplete="function(s,e){if(e.result!='Err'){popupTaskParameter.Hide();cbpParameterGrid.PerformCallback('refresh~1');}}" />
            </dxcb:ASPxCallback>
            <dxm:ASPxPopupMenu ID="popEntryMenu" runat="server" ClientInstanceName="popEntryMenu">
              <Items>
                <dxm:MenuItem Name="ldm" Text="LDM attribute" />
                <dxm:MenuItem Name="source" Text="Source attribute" />
                <dxm:MenuItem Name="fixedvalue" Text="Fixed value" />
                <dxm:MenuItem Name="function" Text="Function" />
              </Items>
              <ClientSideEvents ItemClick="function(s,e){popRuleEntryOptions.Show();cbpEntryOptions.PerformCallback(e.item.name);}" />
            </dxm:ASPxPopupMenu>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popRuleEntryOptions" runat="server" ClientInstanceName="popRuleEntryOptions">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl4" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbpEntryOptions" runat="server" ClientInstanceName="cbpEntryOptions" OnCallback="cbpEntryOptions_CallBack">
        <ClientSideEvents EndCallback="function(s,e){if(document.getElementById(cbpLDM.id))cbpLDM.PerformCallback('load~1');else if(document.getElementById(cbpSource.id))cbpSource.PerformCallback('load~1');}" />
        <PanelCollection>
          <dxp:PanelContent runat="server">
            <dxnb:ASPxNavBar ID="navbarColValueSelectOptions" runat="server">
              <Groups>
                <dxnb:NavBarGroup Name="Group1" Text="Group1">
                  <ContentTemplate>
                    <dxcp:ASPxCallbackPanel ID="cbpLDM" runat="server" ClientInstanceName="cbpLDM" OnCallback="cbpLDM_CallBack">
                      <PanelCollection>
                        <dxp:PanelContent runat="server">
                          <dxwtl:ASPxTreeList ID="treLDM" runat="server" KeyFieldName="Field" ParentFieldName="ParentID">
                            <Columns>
                              <dxwtl:TreeListDataColumn FieldName="FieldLabel" Caption="LDM" />
                            </Columns>
                          </dxwtl:ASPxTreeList>
                        </dxp:PanelContent>
                      </PanelCollection>
                    </dxcp:ASPxCallbackPanel>
                    <dxe:ASPxListBox ID="lstDestination" runat="server" OnCallback="lstDestination_Callback" />
                  </ContentTemplate>
                </dxnb:NavBarGroup>
                <dxnb:NavBarGroup Name="Group2" Text="Group2">
                  <ContentTemplate>
                    <dxcp:ASPxCallbackPanel ID="cbpSource" runat="server" ClientInstanceName="cbpSource" OnCallback="cbpSource_CallBack">
                      <PanelCollection>
                        <dxp:PanelContent runat="server">
                          <dxwtl:ASPxTreeList ID="treSource" runat="server" KeyFieldName="Field" ParentFieldName="ParentID">
                            <Columns>
                              <dxwtl:TreeListDataColumn FieldName="FieldLabel" Caption="Source" />
                            </Columns>
                          </dxwtl:ASPxTreeList>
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
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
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

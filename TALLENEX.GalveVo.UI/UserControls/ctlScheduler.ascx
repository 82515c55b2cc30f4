<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlScheduler" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView.Export" TagPrefix="dxwgv2" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxSplitter" TagPrefix="dxsp" %>
<asp:ObjectDataSource ID="dsTimeZones" runat="server" TypeName="TALLENEX.GalveVo.UI.SourceData" SelectMethod="getSystemTimeZoneList" />
<asp:ObjectDataSource ID="dsPlans" runat="server" TypeName="TALLENEX.GalveVo.Schedule.Helpers.SchedulePlanAdmin" SelectMethod="GetSchedulePlansByPlanType">
  <SelectParameters><asp:Parameter Name="schedulePlanType" DefaultValue="import" /></SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="dsPlanTasks" runat="server" TypeName="TALLENEX.GalveVo.Schedule.Helpers.SchedulePlanTaskAdmin" SelectMethod="GetSchedulePlanTasksByPlanId">
  <SelectParameters><asp:Parameter Name="SchedulePlanId" Type="Int64" DefaultValue="0" /><asp:Parameter Name="inactive" Type="Boolean" DefaultValue="false" /></SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="dsFIDs" runat="server" TypeName="TALLENEX.GalveVo.Service.Import.ImportHelpers.ImportDataFileImportDefinitionAdmin" SelectMethod="GetFileImportDefinitions" />
<asp:ObjectDataSource ID="dsFDDs" runat="server" />
<dxhf:ASPxHiddenField ID="hidControls" runat="server" />
<dxrp:ASPxRoundPanel ID="rpnlHeader" runat="server" HeaderText="Import Schedule">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent3" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" ClientInstanceName="cbpMain" OnCallback="cbpMain_CallBack">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent6" runat="server">
            <dxsp:ASPxSplitter ID="SchedulerSplitter" runat="server">
              <Panes>
                <dxsp:SplitterPane Name="Pane1">
                  <ContentCollection>
                    <dxsp:SplitterContentControl ID="LHSPane" runat="server">
                      <dxwgv:ASPxGridView ID="grdPlanList" runat="server" ClientInstanceName="grdPlanList" DataSourceID="dsPlans" KeyFieldName="SchedulePlanId" AutoGenerateColumns="False" OnProcessColumnAutoFilter="grdPlanList_ProcessColumnAutoFilter" OnCustomCallback="grdPlanList_CustomCallback">
                        <Columns>
                          <dxwgv:GridViewCommandColumn ShowSelectCheckbox="True" />
                          <dxwgv:GridViewDataTextColumn FieldName="SchedulePlanId" Caption="Id" />
                          <dxwgv:GridViewDataTextColumn FieldName="SchedulePlanDesc" Caption="Schedule Plan" />
                        </Columns>
                        <SettingsBehavior AllowSelectSingleRowOnly="True" />
                        <ClientSideEvents SelectionChanged="function(s,e){cbpPlanDetails.PerformCallback('selectedplan~1');}" />
                      </dxwgv:ASPxGridView>
                    </dxsp:SplitterContentControl>
                  </ContentCollection>
                </dxsp:SplitterPane>
                <dxsp:SplitterPane Name="Pane2">
                  <ContentCollection>
                    <dxsp:SplitterContentControl ID="SplitterContentControl1" runat="server">
                      <dxcp:ASPxCallbackPanel ID="cbpPlanDetails" runat="server" ClientInstanceName="cbpPlanDetails" OnCallback="cbpPlanDetails_CallBack">
                        <PanelCollection>
                          <dxp:PanelContent runat="server">
                      <div id="headerBox" runat="server">
                      </div>
                      <dxe:ASPxLabel ID="lblPlanId" runat="server" />
                      <dxe:ASPxLabel ID="lblPlanName" runat="server" />
                      <dxwgv:ASPxGridView ID="grdTasks" runat="server" ClientInstanceName="grdTasks" DataSourceID="dsPlanTasks" KeyFieldName="PlanTaskId" AutoGenerateColumns="False" EnableCallBacks="False" OnCustomCallback="grdTasks_Callback" OnStartRowEditing="grdTasks_StartRowEditing" OnInitNewRow="grdTasks_InitNewRow" OnHtmlEditFormCreated="grdTasks_HtmlEditFormCreated" OnRowInserting="grdTasks_RowInserting" OnRowUpdating="grdTasks_RowUpdating" OnRowDeleting="grdTasks_OnRowDeleting" OnRowValidating="grdTasks_RowValidating">
                        <Columns>
                          <dxwgv:GridViewCommandColumn NewButton-Visible="True" EditButton-Visible="True" DeleteButton-Visible="True" />
                          <dxwgv:GridViewDataTextColumn FieldName="Sequence" />
                          <dxwgv:GridViewDataTextColumn FieldName="ImportOrDistribution" Caption="File Import Definition" />
                          <dxwgv:GridViewDataTextColumn FieldName="StartTime" Caption="Start Time" />
                          <dxwgv:GridViewDataTextColumn FieldName="LoadTime" Caption="Load Time" />
                          <dxwgv:GridViewDataTextColumn Name="Days of Week" Caption="Days of Week" />
                          <dxwgv:GridViewDataCheckColumn FieldName="Enabled" Caption="Active" />
                        </Columns>
                        <Settings ShowTitlePanel="True" />
                        <Templates>
                          <TitlePanel>
                            <dxe:ASPxCheckBox ID="chkInactive" runat="server" Text="Show inactive" />
                          </TitlePanel>
                          <EditForm>
                            <dxcp:ASPxCallbackPanel ID="cbpToggleTaskSchedule" runat="server" ClientInstanceName="cbpToggleTaskSchedule" OnCallback="cbpToggleTaskSchedule_CallBack">
                              <PanelCollection>
                                <dxp:PanelContent runat="server">
                                  <dxrp:ASPxRoundPanel ID="AcqScheduleGroupBox" runat="server">
                                    <PanelCollection>
                                      <dxp:PanelContent runat="server">
                                        <dxrp:ASPxRoundPanel ID="GetFileGroupBox" runat="server">
                                          <PanelCollection>
                                            <dxp:PanelContent runat="server">
                                              <dxe:ASPxTextBox ID="txtInterval" runat="server" Caption="Interval (minutes)">
                                                <ClientSideEvents ValueChanged="function(s,e){cbpRefreshEndTime.PerformCallback('refresh~1');}" />
                                              </dxe:ASPxTextBox>
                                              <dxe:ASPxTextBox ID="txtRetry" runat="server" Caption="Retries">
                                                <ClientSideEvents ValueChanged="function(s,e){cbpRefreshEndTime.PerformCallback('refresh~1');}" />
                                              </dxe:ASPxTextBox>
                                              <dxe:ASPxTimeEdit ID="timeEditStart" runat="server" Caption="Start">
                                                <ClientSideEvents ValueChanged="function(s,e){cbpRefreshEndTime.PerformCallback('refresh~1');}" />
                                              </dxe:ASPxTimeEdit>
                                              <dxcp:ASPxCallbackPanel ID="cbpRefreshEndTime" runat="server" ClientInstanceName="cbpRefreshEndTime" OnCallback="cbpRefreshEndTime_CallBack">
                                                <PanelCollection>
                                                  <dxp:PanelContent runat="server">
                                                    <dxe:ASPxLabel ID="timeEditEnd" runat="server" />
                                                  </dxp:PanelContent>
                                                </PanelCollection>
                                              </dxcp:ASPxCallbackPanel>
                                              <dxe:ASPxComboBox ID="cboTimeZones" runat="server" Caption="Time Zone" DataSourceID="dsTimeZones" TextField="DisplayName" ValueField="StandardName" />
                                            </dxp:PanelContent>
                                          </PanelCollection>
                                        </dxrp:ASPxRoundPanel>
                                        <dxe:ASPxDropDownEdit ID="ddeDaysofWeek" runat="server">
                                          <DropDownWindowTemplate>
                                            <dxe:ASPxListBox ID="lstDaysofWeek" runat="server" SelectionMode="CheckColumn">
                                              <Items>
                                                <dxe:ListEditItem Text="Monday" Value="1" />
                                                <dxe:ListEditItem Text="Tuesday" Value="2" />
                                                <dxe:ListEditItem Text="Wednesday" Value="3" />
                                                <dxe:ListEditItem Text="Thursday" Value="4" />
                                                <dxe:ListEditItem Text="Friday" Value="5" />
                                                <dxe:ListEditItem Text="Saturday" Value="6" />
                                                <dxe:ListEditItem Text="Sunday" Value="7" />
                                              </Items>
                                            </dxe:ASPxListBox>
                                          </DropDownWindowTemplate>
                                        </dxe:ASPxDropDownEdit>
                                        <dxrp:ASPxRoundPanel ID="ImportFileGroupBox" runat="server">
                                          <PanelCollection>
                                            <dxp:PanelContent runat="server">
                                              <dxe:ASPxTimeEdit ID="timeEditLoad" runat="server" Caption="Load before" />
                                            </dxp:PanelContent>
                                          </PanelCollection>
                                        </dxrp:ASPxRoundPanel>
                                        <dxe:ASPxCheckBox ID="chkDaylightSave" runat="server" Text="Adjust for daylight saving" />
                                      </dxp:PanelContent>
                                    </PanelCollection>
                                  </dxrp:ASPxRoundPanel>
                                </dxp:PanelContent>
                              </PanelCollection>
                            </dxcp:ASPxCallbackPanel>
                            <dxe:ASPxCheckBox ID="chkActive" runat="server" Text="Active" />
                            <asp:HiddenField ID="hidDeleted" runat="server" />
                            <dxe:ASPxTextBox ID="txtTaskId" runat="server" Caption="Task" ReadOnly="True" />
                            <dxe:ASPxTextBox ID="txtSequence" runat="server" Caption="Sequence" />
                            <dxe:ASPxComboBox ID="cboImportFID" runat="server" Caption="File Import Definition" DataSourceID="dsFIDs" TextField="FileImportDefinition" ValueField="FileImportDefinitionId" ValueType="System.Int32">
                              <ClientSideEvents SelectedIndexChanged="function(s,e){cbpToggleTaskSchedule.PerformCallback('selFid~'+s.GetValue());}" />
                            </dxe:ASPxComboBox>
                            <dxwgv:ASPxGridViewTemplateReplacement runat="server" ReplacementType="EditFormUpdateButton" />
                            <dxwgv:ASPxGridViewTemplateReplacement runat="server" ReplacementType="EditFormCancelButton" />
                          </EditForm>
                        </Templates>
                      </dxwgv:ASPxGridView>
                          </dxp:PanelContent>
                        </PanelCollection>
                      </dxcp:ASPxCallbackPanel>
                      <dxwgv2:ASPxGridViewExporter ID="gridExporter" runat="server" GridViewID="grdTasks" />
                    </dxsp:SplitterContentControl>
                  </ContentCollection>
                </dxsp:SplitterPane>
              </Panes>
            </dxsp:ASPxSplitter>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </dxp:PanelContent>
  </PanelCollection>
</dxrp:ASPxRoundPanel>
<dxpc:ASPxPopupControl ID="popupNewSchedulePlan" runat="server" ClientInstanceName="popupNewSchedulePlan" HeaderText="New Schedule Plan">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbkNewSchedulePlan" runat="server" ClientInstanceName="cbkNewSchedulePlan" OnCallback="cbkNewSchedulePlan_Callback">
        <ClientSideEvents EndCallback="function(s,e){var p=window['cbkNewSchedulePlan'];if(p.cpNewPlanId>0){popupNewSchedulePlan.Hide();grdPlanList.PerformCallback('newplanid~'+p.cpNewPlanId);cbpPlanDetails.PerformCallback('newplanid~'+p.cpNewPlanId);}}" />
        <PanelCollection>
          <dxp:PanelContent runat="server">
      <dxe:ASPxLabel ID="lblName" runat="server" Text="Name" />
      <dxe:ASPxTextBox ID="txtNewPlanName" runat="server" OnValidation="OnNewValidation">
        <ValidationSettings><RequiredField IsRequired="True" /></ValidationSettings>
      </dxe:ASPxTextBox>
      <dxe:ASPxButton ID="btnNewPlanOk" runat="server" Text="OK" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){cbkNewSchedulePlan.PerformCallback('new~1');}" />
      </dxe:ASPxButton>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popEditSchedulePlan" runat="server" ClientInstanceName="popEditSchedulePlan" HeaderText="Rename Schedule Plan">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl6" runat="server">
      <dxe:ASPxLabel ID="lblPopId" runat="server" ClientInstanceName="lblPopId" />
      <dxe:ASPxTextBox ID="txtPopText" runat="server" ClientInstanceName="txtPopText" />
      <dxm:ASPxPopupMenu ID="popMenu" runat="server">
        <Items>
          <dxm:MenuItem Name="save" Text="Save" />
        </Items>
        <ClientSideEvents ItemClick="function(s,e){popEditSchedulePlan.Hide();cbpMain.PerformCallback('saveEditPlan~'+txtPopText.GetText()+'|saveEditPlanId~'+lblPopId.GetText());}" />
      </dxm:ASPxPopupMenu>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxm:ASPxMenu ID="mnuToolbar" runat="server" OnItemClick="mnuToolbar_ItemClick">
  <Items>
    <dxm:MenuItem Name="New" Text="New Plan" />
    <dxm:MenuItem Name="Filter" Text="Filter" />
  </Items>
  <ClientSideEvents ItemClick="function(s,e){if(e.item.name=='New'){popupNewSchedulePlan.Show();e.processOnServer=false;}else if(e.item.name=='Filter'){grdPlanList.PerformCallback('showFilterRow~1');e.processOnServer=false;}}" />
</dxm:ASPxMenu>

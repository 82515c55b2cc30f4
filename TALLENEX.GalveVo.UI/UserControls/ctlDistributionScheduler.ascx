<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlDistributionScheduler" %>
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
  <SelectParameters><asp:Parameter Name="schedulePlanType" DefaultValue="distribution" /></SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="dsPlanTasks" runat="server" TypeName="TALLENEX.GalveVo.Schedule.Helpers.SchedulePlanTaskAdmin" SelectMethod="GetSchedulePlanTasksByPlanId">
  <SelectParameters><asp:Parameter Name="SchedulePlanId" Type="Int64" DefaultValue="0" /><asp:Parameter Name="inactive" Type="Boolean" DefaultValue="false" /></SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="dsFIDs" runat="server" TypeName="TALLENEX.GalveVo.Distribution.Helpers.DistributionFileDefinitionHelper" SelectMethod="GetDistributionFileDefinitions" />
<asp:ObjectDataSource ID="dsFDDs" runat="server" />
<dxhf:ASPxHiddenField ID="hidControls" runat="server" />
<dxrp:ASPxRoundPanel ID="rpnlHeader" runat="server">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent3" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" ClientInstanceName="cbpMain" OnCallback="cbpMain_CallBack">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent6" runat="server">
            <dxsp:ASPxSplitter ID="distributionScheduleSplitter" runat="server">
              <Panes>
                <dxsp:SplitterPane Name="Pane1">
                  <ContentCollection>
                    <dxsp:SplitterContentControl ID="LHSPane" runat="server">
                      <dxwgv:ASPxGridView ID="grdPlanList" runat="server" ClientInstanceName="grdPlanList" DataSourceID="dsPlans" KeyFieldName="SchedulePlanId" OnProcessColumnAutoFilter="grdPlanList_ProcessColumnAutoFilter" OnCustomCallback="grdPlanList_CustomCallback">
                        <Columns>
                          <dxwgv:GridViewDataTextColumn FieldName="SchedulePlanId" Caption="Id" />
                          <dxwgv:GridViewDataTextColumn FieldName="SchedulePlanDesc" Caption="Schedule plan" />
                        </Columns>
                        <SettingsBehavior AllowSelectSingleRowOnly="true" AllowSelectByRowClick="true" />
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
                      <dxwgv:ASPxGridView ID="grdTasks" runat="server" DataSourceID="dsPlanTasks" KeyFieldName="PlanTaskId" EnableCallBacks="False" OnInitNewRow="grdTasks_InitNewRow" OnCustomCallback="grdTasks_Callback" OnStartRowEditing="grdTasks_StartRowEditing" OnHtmlEditFormCreated="grdTasks_HtmlEditFormCreated" OnRowInserting="grdTasks_RowInserting" OnRowUpdating="grdTasks_RowUpdating" OnRowDeleting="grdTasks_OnRowDeleting" OnRowValidating="grdTasks_RowValidating">
                        <Columns>
                          <dxwgv:GridViewCommandColumn NewButton-Visible="True" EditButton-Visible="True" DeleteButton-Visible="True" />
                          <dxwgv:GridViewDataTextColumn FieldName="Sequence" Caption="Sequence" />
                          <dxwgv:GridViewDataTextColumn FieldName="FileDistributionName" Caption="Distribution" />
                          <dxwgv:GridViewDataTextColumn FieldName="StartTime" Caption="Start" />
                          <dxwgv:GridViewDataTextColumn FieldName="Timezone" Caption="Time zone" />
                          <dxwgv:GridViewDataCheckColumn FieldName="Enabled" Caption="Active" />
                        </Columns>
                        <Settings ShowTitlePanel="True" />
                        <Templates>
                          <TitlePanel>
                            <dxe:ASPxCheckBox ID="chkInactive" runat="server" />
                          </TitlePanel>
                          <EditForm>
                            <dxp:ASPxPanel ID="pnlTaskSchedule" runat="server">
                              <PanelCollection>
                                <dxp:PanelContent runat="server">
                                  <dxcp:ASPxCallbackPanel ID="cbpToggleTaskSchedule" runat="server" ClientInstanceName="cbpToggleTaskSchedule" OnCallback="cbpToggleTaskSchedule_CallBack">
                                    <PanelCollection>
                                      <dxp:PanelContent runat="server">
                                        <dxe:ASPxTimeEdit ID="timeEditStartDist" runat="server">
                                          <ClientSideEvents ValueChanged="function(s,e){cbpGMTStart.PerformCallback('gmt~1');}" />
                                        </dxe:ASPxTimeEdit>
                                        <dxe:ASPxTimeEdit ID="timeEditStartComp" runat="server" />
                                        <dxe:ASPxComboBox ID="cboTimeZones" runat="server" DataSourceID="dsTimeZones" TextField="DisplayName" ValueField="StandardName">
                                          <ClientSideEvents SelectedIndexChanged="function(s,e){cbpGMTStart.PerformCallback('gmt~1');}" />
                                        </dxe:ASPxComboBox>
                                        <dxcp:ASPxCallbackPanel ID="cbpGMTStart" runat="server" ClientInstanceName="cbpGMTStart" OnCallback="cbpGMTStart_CallBack">
                                          <PanelCollection>
                                            <dxp:PanelContent runat="server">
                                              <dxe:ASPxTimeEdit ID="timeEditGMT" runat="server" />
                                            </dxp:PanelContent>
                                          </PanelCollection>
                                        </dxcp:ASPxCallbackPanel>
                                        <dxe:ASPxDropDownEdit ID="ddeDaysofWeek" runat="server" ClientInstanceName="ddeDaysofWeek">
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
                                              <ClientSideEvents SelectedIndexChanged="function(s,e){ddeDaysofWeek.SetText(s.GetSelectedItems().map(function(i){return i.text;}).join(';'));}" />
                                            </dxe:ASPxListBox>
                                          </DropDownWindowTemplate>
                                        </dxe:ASPxDropDownEdit>
                                        <dxe:ASPxTextBox ID="txtTaskScheduleId" runat="server" />
                                      </dxp:PanelContent>
                                    </PanelCollection>
                                  </dxcp:ASPxCallbackPanel>
                                </dxp:PanelContent>
                              </PanelCollection>
                            </dxp:ASPxPanel>
                            <dxe:ASPxCheckBox ID="chkImmediate" runat="server" Text="Immediate">
                              <ClientSideEvents CheckedChanged="function(s,e){cbpToggleTaskSchedule.PerformCallback('toggle~1');}" />
                            </dxe:ASPxCheckBox>
                            <dxe:ASPxCheckBox ID="chkActive" runat="server" />
                            <dxe:ASPxTextBox ID="txtInterval" runat="server" />
                            <dxe:ASPxTextBox ID="txtRetry" runat="server" />
                            <asp:HiddenField ID="hidDeleted" runat="server" />
                            <dxe:ASPxTextBox ID="txtTaskId" runat="server" />
                            <dxe:ASPxTextBox ID="txtSequence" runat="server" />
                            <dxe:ASPxComboBox ID="cboDistFID" runat="server" DataSourceID="dsFIDs" ValueField="FileDistributionId" TextField="FileDistributionName" />
                            <dxwgv:ASPxGridViewTemplateReplacement runat="server" ReplacementType="EditFormUpdateButton" />
                            <dxwgv:ASPxGridViewTemplateReplacement runat="server" ReplacementType="EditFormCancelButton" />
                          </EditForm>
                        </Templates>
                      </dxwgv:ASPxGridView>
                          </dxp:PanelContent>
                        </PanelCollection>
                      </dxcp:ASPxCallbackPanel>
                      <dxwgv2:ASPxGridViewExporter ID="gridExporter" runat="server" />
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
    <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbkNewSchedulePlan" runat="server" ClientInstanceName="cbkNewSchedulePlan" OnCallback="cbkNewSchedulePlan_Callback">
        <ClientSideEvents EndCallback="function(s,e){var p=window['cbkNewSchedulePlan'];if(p.cpNewPlanId>0){popupNewSchedulePlan.Hide();grdPlanList.PerformCallback('newplanid~'+p.cpNewPlanId);cbpPlanDetails.PerformCallback('newplanid~'+p.cpNewPlanId);}}" />
        <PanelCollection>
          <dxp:PanelContent runat="server">
      <dxe:ASPxLabel ID="ASPxLabel6" runat="server" Text="Name" />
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
<dxpc:ASPxPopupControl ID="popEditSchedulePlan" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl6" runat="server">
      <dxe:ASPxLabel ID="lblPopId" runat="server" />
      <dxe:ASPxTextBox ID="txtPopText" runat="server" />
      <dxm:ASPxPopupMenu ID="popMenu" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxm:ASPxMenu ID="mnuToolbar" runat="server" OnItemClick="mnuToolbar_ItemClick">
  <Items>
    <dxm:MenuItem Name="New" Text="New Plan" />
  </Items>
  <ClientSideEvents ItemClick="function(s,e){popupNewSchedulePlan.Show();e.processOnServer=false;}" />
</dxm:ASPxMenu>

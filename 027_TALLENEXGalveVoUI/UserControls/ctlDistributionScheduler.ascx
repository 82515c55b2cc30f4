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
      <dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" OnCallback="cbpMain_CallBack">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent6" runat="server">
            <dxsp:ASPxSplitter ID="distributionScheduleSplitter" runat="server">
              <Panes>
                <dxsp:SplitterPane Name="Pane1">
                  <ContentCollection>
                    <dxsp:SplitterContentControl ID="LHSPane" runat="server">
                      <dxwgv:ASPxGridView ID="grdPlanList" runat="server" DataSourceID="dsPlans" KeyFieldName="SchedulePlanId" OnProcessColumnAutoFilter="grdPlanList_ProcessColumnAutoFilter" OnCustomCallback="grdPlanList_CustomCallback">
                        <Columns>
                          <dxwgv:GridViewDataTextColumn FieldName="SchedulePlanId" Caption="Id" />
                          <dxwgv:GridViewDataTextColumn FieldName="SchedulePlanDesc" Caption="Schedule plan" />
                        </Columns>
                        <SettingsBehavior AllowSelectSingleRowOnly="true" AllowSelectByRowClick="true" />
                      </dxwgv:ASPxGridView>
                    </dxsp:SplitterContentControl>
                  </ContentCollection>
                </dxsp:SplitterPane>
                <dxsp:SplitterPane Name="Pane2">
                  <ContentCollection>
                    <dxsp:SplitterContentControl ID="SplitterContentControl1" runat="server">
                      <dxcp:ASPxCallbackPanel ID="cbpPlanDetails" runat="server" OnCallback="cbpPlanDetails_CallBack" />
                      <div id="headerBox" runat="server">
                      </div>
                      <dxe:ASPxLabel ID="lblPlanId" runat="server" />
                      <dxe:ASPxLabel ID="lblPlanName" runat="server" />
                      <dxwgv:ASPxGridView ID="grdTasks" runat="server" DataSourceID="dsPlanTasks" KeyFieldName="PlanTaskId" OnInitNewRow="grdTasks_InitNewRow" OnCustomCallback="grdTasks_Callback" OnStartRowEditing="grdTasks_StartRowEditing" OnHtmlEditFormCreated="grdTasks_HtmlEditFormCreated" OnRowInserting="grdTasks_RowInserting" OnRowUpdating="grdTasks_RowUpdating" OnRowDeleting="grdTasks_OnRowDeleting" OnRowValidating="grdTasks_RowValidating">
                        <Columns>
                          <dxwgv:GridViewDataTextColumn FieldName="Sequence" Caption="Sequence" />
                          <dxwgv:GridViewDataTextColumn FieldName="FileDistributionName" Caption="Distribution" />
                          <dxwgv:GridViewDataTextColumn FieldName="StartTime" Caption="Start" />
                          <dxwgv:GridViewDataTextColumn FieldName="Timezone" Caption="Time zone" />
                          <dxwgv:GridViewDataCheckColumn FieldName="Enabled" Caption="Active" />
                        </Columns>
                        <Templates>
                          <TitlePanel>
                            <dxe:ASPxCheckBox ID="chkInactive" runat="server" />
                          </TitlePanel>
                          <EditForm>
                            <dxp:ASPxPanel ID="pnlTaskSchedule" runat="server">
                              <PanelCollection>
                                <dxp:PanelContent runat="server">
                                  <dxcp:ASPxCallbackPanel ID="cbpToggleTaskSchedule" runat="server" OnCallback="cbpToggleTaskSchedule_CallBack">
                                    <PanelCollection>
                                      <dxp:PanelContent runat="server">
                                        <dxe:ASPxTimeEdit ID="timeEditStartDist" runat="server" />
                                        <dxe:ASPxTimeEdit ID="timeEditStartComp" runat="server" />
                                        <dxe:ASPxComboBox ID="cboTimeZones" runat="server" />
                                        <dxcp:ASPxCallbackPanel ID="cbpGMTStart" runat="server" OnCallback="cbpGMTStart_CallBack">
                                          <PanelCollection>
                                            <dxp:PanelContent runat="server">
                                              <dxe:ASPxTimeEdit ID="timeEditGMT" runat="server" />
                                            </dxp:PanelContent>
                                          </PanelCollection>
                                        </dxcp:ASPxCallbackPanel>
                                        <dxe:ASPxDropDownEdit ID="ddeDaysofWeek" runat="server">
                                          <DropDownWindowTemplate>
                                            <dxe:ASPxListBox ID="lstDaysofWeek" runat="server" />
                                          </DropDownWindowTemplate>
                                        </dxe:ASPxDropDownEdit>
                                        <dxe:ASPxTextBox ID="txtTaskScheduleId" runat="server" />
                                      </dxp:PanelContent>
                                    </PanelCollection>
                                  </dxcp:ASPxCallbackPanel>
                                </dxp:PanelContent>
                              </PanelCollection>
                            </dxp:ASPxPanel>
                            <dxe:ASPxCheckBox ID="chkImmediate" runat="server" />
                            <dxe:ASPxCheckBox ID="chkActive" runat="server" />
                            <dxe:ASPxTextBox ID="txtInterval" runat="server" />
                            <dxe:ASPxTextBox ID="txtRetry" runat="server" />
                            <asp:HiddenField ID="hidDeleted" runat="server" />
                            <dxe:ASPxTextBox ID="txtTaskId" runat="server" />
                            <dxe:ASPxTextBox ID="txtSequence" runat="server" />
                            <dxe:ASPxComboBox ID="cboDistFID" runat="server" DataSourceID="dsFIDs" ValueField="FileDistributionId" TextField="FileDistributionName" />
                          </EditForm>
                        </Templates>
                      </dxwgv:ASPxGridView>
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
<dxpc:ASPxPopupControl ID="popupNewSchedulePlan" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbkNewSchedulePlan" runat="server" OnCallback="cbkNewSchedulePlan_Callback" />
      <dxe:ASPxLabel ID="ASPxLabel6" runat="server" />
      <dxe:ASPxTextBox ID="txtNewPlanName" runat="server" OnValidation="OnNewValidation" />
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
<dxm:ASPxMenu ID="mnuToolbar" runat="server" OnItemClick="mnuToolbar_ItemClick" />

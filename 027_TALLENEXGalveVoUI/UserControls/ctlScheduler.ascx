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
<asp:ObjectDataSource ID="dsTimeZones" runat="server" />
<asp:ObjectDataSource ID="dsPlans" runat="server" />
<asp:ObjectDataSource ID="dsPlanTasks" runat="server">
  <SelectParameters><asp:Parameter Name="SchedulePlanId" /><asp:Parameter Name="inactive" /></SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="dsFIDs" runat="server" />
<asp:ObjectDataSource ID="dsFDDs" runat="server" />
<dxhf:ASPxHiddenField ID="hidControls" runat="server" />
<dxrp:ASPxRoundPanel ID="rpnlHeader" runat="server">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent3" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" OnCallback="cbpMain_CallBack">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent6" runat="server">
            <dxsp:ASPxSplitter ID="SchedulerSplitter" runat="server">
              <Panes>
                <dxsp:SplitterPane Name="Pane1">
                  <ContentCollection>
                    <dxsp:SplitterContentControl ID="LHSPane" runat="server">
                      <dxwgv:ASPxGridView ID="grdPlanList" runat="server" OnProcessColumnAutoFilter="grdPlanList_ProcessColumnAutoFilter" OnCustomCallback="grdPlanList_CustomCallback" />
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
                      <dxwgv:ASPxGridView ID="grdTasks" runat="server" OnCustomCallback="grdTasks_Callback" OnStartRowEditing="grdTasks_StartRowEditing" OnInitNewRow="grdTasks_InitNewRow" OnHtmlEditFormCreated="grdTasks_HtmlEditFormCreated" OnRowInserting="grdTasks_RowInserting" OnRowUpdating="grdTasks_RowUpdating" OnRowDeleting="grdTasks_OnRowDeleting" OnRowValidating="grdTasks_RowValidating">
                        <Templates>
                          <TitlePanel>
                            <dxe:ASPxCheckBox ID="chkInactive" runat="server" />
                          </TitlePanel>
                          <EditForm>
                            <dxcp:ASPxCallbackPanel ID="cbpToggleTaskSchedule" runat="server" OnCallback="cbpToggleTaskSchedule_CallBack">
                              <PanelCollection>
                                <dxp:PanelContent runat="server">
                                  <dxrp:ASPxRoundPanel ID="AcqScheduleGroupBox" runat="server">
                                    <PanelCollection>
                                      <dxp:PanelContent runat="server">
                                        <dxrp:ASPxRoundPanel ID="GetFileGroupBox" runat="server">
                                          <PanelCollection>
                                            <dxp:PanelContent runat="server">
                                              <dxe:ASPxTextBox ID="txtInterval" runat="server" />
                                              <dxe:ASPxTextBox ID="txtRetry" runat="server" />
                                              <dxe:ASPxTimeEdit ID="timeEditStart" runat="server" />
                                              <dxcp:ASPxCallbackPanel ID="cbpRefreshEndTime" runat="server" OnCallback="cbpRefreshEndTime_CallBack">
                                                <PanelCollection>
                                                  <dxp:PanelContent runat="server">
                                                    <dxe:ASPxLabel ID="timeEditEnd" runat="server" />
                                                  </dxp:PanelContent>
                                                </PanelCollection>
                                              </dxcp:ASPxCallbackPanel>
                                              <dxe:ASPxComboBox ID="cboTimeZones" runat="server" />
                                            </dxp:PanelContent>
                                          </PanelCollection>
                                        </dxrp:ASPxRoundPanel>
                                        <dxe:ASPxDropDownEdit ID="ddeDaysofWeek" runat="server">
                                          <DropDownWindowTemplate>
                                            <dxe:ASPxListBox ID="lstDaysofWeek" runat="server" />
                                          </DropDownWindowTemplate>
                                        </dxe:ASPxDropDownEdit>
                                        <dxrp:ASPxRoundPanel ID="ImportFileGroupBox" runat="server">
                                          <PanelCollection>
                                            <dxp:PanelContent runat="server">
                                              <dxe:ASPxTimeEdit ID="timeEditLoad" runat="server" />
                                            </dxp:PanelContent>
                                          </PanelCollection>
                                        </dxrp:ASPxRoundPanel>
                                        <dxe:ASPxCheckBox ID="chkDaylightSave" runat="server" />
                                      </dxp:PanelContent>
                                    </PanelCollection>
                                  </dxrp:ASPxRoundPanel>
                                </dxp:PanelContent>
                              </PanelCollection>
                            </dxcp:ASPxCallbackPanel>
                            <dxe:ASPxCheckBox ID="chkActive" runat="server" />
                            <asp:HiddenField ID="hidDeleted" runat="server" />
                            <dxe:ASPxTextBox ID="txtTaskId" runat="server" />
                            <dxe:ASPxTextBox ID="txtSequence" runat="server" />
                            <dxe:ASPxComboBox ID="cboImportFID" runat="server" />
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
    <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbkNewSchedulePlan" runat="server" OnCallback="cbkNewSchedulePlan_Callback" />
      <dxe:ASPxLabel ID="lblName" runat="server" />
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

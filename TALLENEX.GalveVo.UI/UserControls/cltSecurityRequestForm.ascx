<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.cltSecurityRequestForm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxLoadingPanel" TagPrefix="dxlp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxSplitter" TagPrefix="dxsp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxUploadControl" TagPrefix="dxuc" %>
<dxrp:ASPxRoundPanel ID="rplMain" runat="server" />
<dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
<dxhf:ASPxHiddenField ID="hidControls" runat="server" />
<dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" ClientInstanceName="cbpMain" OnCallback="cbpMain_CallBack">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent6" runat="server">
      <dxsp:ASPxSplitter ID="securityinputformSplitter" runat="server">
        <Panes>
          <dxsp:SplitterPane Name="Pane1">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="SplitterContentControl3" runat="server">
                <dxcp:ASPxCallbackPanel ID="lhsCBP" runat="server">
                  <PanelCollection>
                    <dxp:PanelContent runat="server">
                      <dxcp:ASPxCallbackPanel ID="cbpReloadFormTemplates" runat="server" ClientInstanceName="cbpReloadFormTemplates" OnCallback="cbpReloadFormTemplates_Callback">
                        <PanelCollection>
                          <dxp:PanelContent runat="server">
                            <dxwgv:ASPxGridView ID="grdFormTemplates" runat="server" OnCustomCallback="grdFormTemplates_CustomCallback" OnProcessColumnAutoFilter="grdFormTemplates_ProcessColumnAutoFilter" OnPageIndexChanged="grdFormTemplates_PageIndexChanged"><SettingsBehavior AllowSelectByRowClick="True" AllowSelectSingleRowOnly="True" />
                              <ClientSideEvents SelectionChanged="function(s,e){cbpMain.PerformCallback('select~'+s.GetSelectedKeysOnPage()[0]+'|load~1');}" /></dxwgv:ASPxGridView>
                          </dxp:PanelContent>
                        </PanelCollection>
                      </dxcp:ASPxCallbackPanel>
                      <dxe:ASPxComboBox ID="cbxSchema" runat="server" Caption="Vendor">
                        <Items>
                          <dxe:ListEditItem Text="Bloomberg" Value="Bloomberg" />
                          <dxe:ListEditItem Text="Reuters" Value="Reuters" />
                        </Items>
                        <ClientSideEvents SelectedIndexChanged="function(s,e){cbpReloadFormTemplates.PerformCallback('clear~1');}" />
                      </dxe:ASPxComboBox>
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
                <dxe:ASPxLabel ID="ASPxLabel7" runat="server" />
              </dxsp:SplitterContentControl>
            </ContentCollection>
          </dxsp:SplitterPane>
          <dxsp:SplitterPane Name="Pane2">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="SplitterContentControl2" runat="server">
                <dxcp:ASPxCallbackPanel ID="cbpContent" runat="server" ClientInstanceName="cbpContent" OnCallback="cbpContent_Callback"><PanelCollection><dxp:PanelContent runat="server">
                <dxp:ASPxPanel ID="pnlContentRHS" runat="server">
                  <PanelCollection>
                    <dxp:PanelContent ID="PanelContent9" runat="server">
                      <dxe:ASPxLabel ID="ASPxLabel8" runat="server" />
                      <dxe:ASPxLabel ID="lblID" runat="server" />
                      <dxe:ASPxLabel ID="lblSchema" runat="server" />
                      <dxe:ASPxTextBox ID="txtSchema" runat="server" />
                      <dxe:ASPxLabel ID="lblName" runat="server" />
                      <dxe:ASPxTextBox ID="txtName" runat="server" />
                      <dxm:ASPxMenu ID="mnuToolbarActions" runat="server">
                        <Items>
                          <dxm:MenuItem Name="Item1" Text="New" />
                          <dxm:MenuItem Name="Item2" Text="Save" />
                          <dxm:MenuItem Name="Item3" Text="Clear" />
                          <dxm:MenuItem Name="Item4" Text="Request" />
                          <dxm:MenuItem Name="Item5" Text="Import" />
                        </Items>
                        <ClientSideEvents ItemClick="function(s,e){var n=e.item.name;if(n=='Item1')cbpContent.PerformCallback('newtemplate~1');else if(n=='Item2')cbkSave.PerformCallback('save~1');else if(n=='Item3')cbpContent.PerformCallback('clear~1');else cbkRequest.PerformCallback((n=='Item4'?'requestdata':'importdata')+'~1');}" />
                      </dxm:ASPxMenu>
                      <dxe:ASPxHyperLink ID="hypViewMode" runat="server"><ClientSideEvents Click="function(s,e){cbpContent.PerformCallback('view~'+document.getElementById(s.id).textContent);}" /></dxe:ASPxHyperLink>
                      <dxe:ASPxLabel ID="lblMessage" runat="server" />
                      <asp:MultiView ID="mView" runat="server">
                        <asp:View ID="RequestView" runat="server">
                          <dxcp:ASPxCallbackPanel ID="cbpRequestData" runat="server" OnCallback="cbpRequestData_Callback"><PanelCollection><dxp:PanelContent runat="server">
                          <dxe:ASPxLabel ID="lblRequestLabeltext1" runat="server" />
                          <dxe:ASPxLabel ID="lblRequestLabeltext2" runat="server" />
                          <dxe:ASPxCheckBox ID="chkImmediate" runat="server" />
                          <dxe:ASPxLabel ID="lblRequestLabeltext3" runat="server" />
                          <dxe:ASPxDateEdit ID="dtRunDate" runat="server" />
                          <dxe:ASPxLabel ID="lblRunTime" runat="server" />
                          <dxe:ASPxTimeEdit ID="timeRun" runat="server" />
                          <dxrp:ASPxRoundPanel ID="requestedItemsRP" runat="server" />
                          <dxcp:ASPxCallbackPanel ID="cbpRequested" runat="server" ClientInstanceName="cbpRequested" OnCallback="cbpRequested_CallBack">
                            <PanelCollection>
                              <dxp:PanelContent ID="PanelContent7" runat="server">
                                <dxwgv:ASPxGridView ID="grdRequestedItems" runat="server" KeyFieldName="ac id" OnInitNewRow="grdRequestedItems_InitNewRow" OnRowValidating="grdRequestedItems_RowValidating" OnProcessColumnAutoFilter="grdRequestedItems_ProcessColumnAutoFilter" OnCustomCallback="grdRequestedItems_CustomCallback" OnCancelRowEditing="grdRequestedItems_CancelRowEditing" OnCellEditorInitialize="grdRequestedItems_CellEditorInitialize" OnAutoFilterCellEditorInitialize="grdRequestedItems_AutoFilterCellEditorInitialize" OnHtmlRowCreated="grdRequestedItems_HtmlRowCreated" OnRowInserting="grdRequestedItems_RowInserting" OnRowUpdating="grdRequestedItems_RowUpdating" OnRowDeleting="grdRequestedItems_RowDeleting">
                                  <Columns>
                                    <dxwgv:GridViewCommandColumn NewButton-Visible="True" EditButton-Visible="True" DeleteButton-Visible="True" />
                                    <dxwgv:GridViewDataTextColumn FieldName="security_id" />
                                    <dxwgv:GridViewDataTextColumn FieldName="security" />
                                    <dxwgv:GridViewDataTextColumn FieldName="market_sector" />
                                    <dxwgv:GridViewDataTextColumn FieldName="market_sector" Name="exchange" />
                                    <dxwgv:GridViewDataTextColumn FieldName="description" />
                                    <dxwgv:GridViewDataTextColumn FieldName="user_def_id" />
                                  </Columns>
                                  <Templates>
                                    <TitlePanel>
                                      <dxe:ASPxButton ID="btnHidefilter" runat="server" />
                                    </TitlePanel>
                                  </Templates>
                                </dxwgv:ASPxGridView>
                              </dxp:PanelContent>
                            </PanelCollection>
                          </dxcp:ASPxCallbackPanel>
                        </dxp:PanelContent></PanelCollection></dxcp:ASPxCallbackPanel>
                        </asp:View>
                        <asp:View ID="designView" runat="server">
                          <dxcp:ASPxCallbackPanel ID="cbpFormDesign" runat="server"><PanelCollection><dxp:PanelContent runat="server">
                          <dxcp:ASPxCallbackPanel ID="cbpBloomberg" runat="server"><PanelCollection><dxp:PanelContent runat="server">
                          <dxe:ASPxLabel ID="lblProgram" runat="server" />
                          <dxcp:ASPxCallbackPanel ID="cbpProgram" runat="server" ClientInstanceName="cbpProgram" OnCallback="cbProgram_CallBack">
                            <PanelCollection>
                              <dxp:PanelContent ID="PanelContent2" runat="server">
                                <dxe:ASPxComboBox ID="cboProgram" runat="server" />
                                <dxe:ASPxButton ID="btnNewProgram" runat="server" Text="New" AutoPostBack="False">
                                  <ClientSideEvents Click="function(s,e){popNewProgram.Show();}" />
                                </dxe:ASPxButton>
                                <dxe:ASPxLabel ID="lblReplyFile" runat="server" />
                                <dxcp:ASPxCallbackPanel ID="cbpReplyFile" runat="server" ClientInstanceName="cbpReplyFile" OnCallback="cbReplyFile_CallBack">
                                  <PanelCollection>
                                    <dxp:PanelContent ID="PanelContent1" runat="server">
                                      <dxe:ASPxComboBox ID="cboReplyFile" runat="server" />
                                      <dxe:ASPxButton ID="btnNewReplyFile" runat="server" Text="New" AutoPostBack="False">
                                        <ClientSideEvents Click="function(s,e){popNewReplyFile.Show();}" />
                                      </dxe:ASPxButton>
                                      <dxe:ASPxLabel ID="lblConnection" runat="server" />
                                      <dxcp:ASPxCallbackPanel ID="cbpConnection" runat="server" ClientInstanceName="cbpConnection" OnCallback="cbConnection_CallBack">
                                        <PanelCollection>
                                          <dxp:PanelContent ID="PanelContent5" runat="server">
                                            <dxe:ASPxComboBox ID="cboConnection" runat="server" ClientInstanceName="cboConnection" />
                                            <dxe:ASPxButton ID="btnConnections" runat="server" Text="Connections" AutoPostBack="False">
                                              <ClientSideEvents Click="function(s,e){var p=popMaintainConnections;p.cpUse=function(id){cbpConnection.PerformCallback('refresh~'+id);};p.SetContentUrl('popMaintainConnections.aspx?selConnText='+encodeURIComponent(cboConnection.GetText())+'&parentPopup=popMaintainConnections&returnJSMethod=parent.popMaintainConnections.cpUse');p.SetSize(900,500);p.Show();}" />
                                            </dxe:ASPxButton>
                                            <dxrp:ASPxRoundPanel ID="rplSec" runat="server" />
                                            <dxcp:ASPxCallbackPanel ID="cbpRefreshValues" runat="server" ClientInstanceName="cbpRefreshValues" OnCallback="cbpRefreshValues_CallBack">
                                              <PanelCollection>
                                                <dxp:PanelContent ID="PanelContent14" runat="server">
                                                  <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
                                                  <dxe:ASPxComboBox ID="cboSecIdLUV" runat="server"><ClientSideEvents SelectedIndexChanged="function(s,e){cbpSecurity.PerformCallback('refresh~1');}" /></dxe:ASPxComboBox>
                                                  <dxe:ASPxButton ID="btnSecIdLUVLookups" runat="server" Text="Lookups" AutoPostBack="False">
                                                    <ClientSideEvents Click="function(s,e){var p=popSelectLookup;p.cpPick=function(id){cbpRefreshValues.PerformCallback('refreshSecIdFields~1|Id~'+id);};p.cpLists=function(){cbpRefreshValues.PerformCallback('refreshLists~1');};p.Show();cbpPopSelectLookup.PerformCallback('load~1');}" />
                                                  </dxe:ASPxButton>
                                                  <dxe:ASPxCheckBox ID="chkSecId" runat="server" />
                                                  <dxcp:ASPxCallbackPanel ID="cbpSecurity" runat="server" ClientInstanceName="cbpSecurity" OnCallback="cbSecurity_CallBack">
                                                    <PanelCollection>
                                                      <dxp:PanelContent ID="PanelContent3" runat="server">
                                                        <dxe:ASPxDropDownEdit ID="ddeSecurity" runat="server" ClientInstanceName="ddeSecurity">
                                                          <ClientSideEvents CloseUp="function(s,e){cbpRefreshValues.PerformCallback('refreshGridSecLists~1');}" />
                                                          <DropDownWindowTemplate>
                                                            <dxe:ASPxListBox ID="lstSecurity" runat="server" SelectionMode="CheckColumn"><ClientSideEvents SelectedIndexChanged="function(s,e){ddeSecurity.SetText(s.GetSelectedItems().map(function(i){return i.text;}).join(';'));}" /></dxe:ASPxListBox>
                                                          </DropDownWindowTemplate>
                                                        </dxe:ASPxDropDownEdit>
                                                        <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
                                                        <dxe:ASPxComboBox ID="cboYellowLUV" runat="server"><ClientSideEvents SelectedIndexChanged="function(s,e){cbpYellow.PerformCallback('refresh~1');}" /></dxe:ASPxComboBox>
                                                        <dxe:ASPxButton ID="btnYellowLUVLookups" runat="server" Text="Lookups" AutoPostBack="False">
                                                          <ClientSideEvents Click="function(s,e){var p=popSelectLookup;p.cpPick=function(id){cbpRefreshValues.PerformCallback('refreshYellowKeyFields~1|Id~'+id);};p.cpLists=function(){cbpRefreshValues.PerformCallback('refreshLists~1');};p.Show();cbpPopSelectLookup.PerformCallback('load~1');}" />
                                                        </dxe:ASPxButton>
                                                        <dxe:ASPxCheckBox ID="chkYellowKey" runat="server" />
                                                        <dxcp:ASPxCallbackPanel ID="cbpYellow" runat="server" ClientInstanceName="cbpYellow" OnCallback="cbYellow_CallBack">
                                                          <PanelCollection>
                                                            <dxp:PanelContent ID="PanelContent4" runat="server">
                                                              <dxe:ASPxDropDownEdit ID="ddeYellow" runat="server" ClientInstanceName="ddeYellow">
                                                                <ClientSideEvents CloseUp="function(s,e){cbpRefreshValues.PerformCallback('refreshGridYKeyLists~1');}" />
                                                                <DropDownWindowTemplate>
                                                                  <dxe:ASPxListBox ID="lstYellow" runat="server" SelectionMode="CheckColumn"><ClientSideEvents SelectedIndexChanged="function(s,e){ddeYellow.SetText(s.GetSelectedItems().map(function(i){return i.text;}).join(';'));}" /></dxe:ASPxListBox>
                                                                </DropDownWindowTemplate>
                                                              </dxe:ASPxDropDownEdit>
                                                              <dxrp:ASPxRoundPanel ID="rplAttributes" runat="server" />
                                                              <dxcp:ASPxCallbackPanel ID="cbpAttributes" runat="server" OnCallback="cbpAttributes_Callback">
                                                                <PanelCollection>
                                                                  <dxp:PanelContent ID="PanelContent8" runat="server">
                                                                    <dxe:ASPxLabel ID="ASPxLabel10" runat="server" />
                                                                    <dxe:ASPxLabel ID="ASPxLabel11" runat="server" />
                                                                    <dxe:ASPxLabel ID="lblField1" runat="server" />
                                                                    <dxe:ASPxTextBox ID="txtBloombergSecId" runat="server" />
                                                                    <dxe:ASPxLabel ID="lblField2" runat="server" />
                                                                    <dxe:ASPxTextBox ID="txtBloombergSecurity" runat="server" />
                                                                    <dxe:ASPxLabel ID="lblField3" runat="server" />
                                                                    <dxe:ASPxTextBox ID="txtBloombergYellowKey" runat="server" />
                                                                    <dxrp:ASPxRoundPanel ID="ASPxRoundPanel1" runat="server" />
                                                                    <dxe:ASPxMemo ID="txtHeaderOptions" runat="server" />
                                                                    <dxrp:ASPxRoundPanel ID="ASPxRoundPanel2" runat="server" />
                                                                    <dxe:ASPxMemo ID="txtFields" runat="server" />
                                                                    </dxp:PanelContent></PanelCollection></dxcp:ASPxCallbackPanel></dxp:PanelContent></PanelCollection></dxcp:ASPxCallbackPanel></dxp:PanelContent></PanelCollection></dxcp:ASPxCallbackPanel></dxp:PanelContent></PanelCollection></dxcp:ASPxCallbackPanel></dxp:PanelContent></PanelCollection></dxcp:ASPxCallbackPanel></dxp:PanelContent></PanelCollection></dxcp:ASPxCallbackPanel></dxp:PanelContent></PanelCollection></dxcp:ASPxCallbackPanel></dxp:PanelContent></PanelCollection></dxcp:ASPxCallbackPanel>
                                                                    <dxcp:ASPxCallbackPanel ID="cbpReuters" runat="server"><PanelCollection><dxp:PanelContent runat="server">
                                                                    <dxe:ASPxLabel ID="ASPxLabel15" runat="server" />
                                                                    <dxcp:ASPxCallbackPanel ID="cbpInputItemsList" runat="server" ClientInstanceName="cbpInputItemsList" OnCallback="cbInputItemsList_CallBack">
                                                                      <PanelCollection>
                                                                        <dxp:PanelContent ID="PanelContent10" runat="server">
                                                                          <dxe:ASPxComboBox ID="cboInputItemsList" runat="server" />
                                                                          <dxe:ASPxButton ID="btnNewInputItem" runat="server" Text="New" AutoPostBack="False">
                                                                            <ClientSideEvents Click="function(s,e){popAddInputItem.Show();}" />
                                                                          </dxe:ASPxButton>
                                                                          <dxe:ASPxLabel ID="ASPxLabel16" runat="server" />
                                                                          <dxe:ASPxComboBox ID="cboInputListAction" runat="server"><Items><dxe:ListEditItem Text="Append" Value="Append" /><dxe:ListEditItem Text="Replace" Value="Replace" /></Items></dxe:ASPxComboBox>
                                                                          <dxe:ASPxLabel ID="ASPxLabel17" runat="server" />
                                                                          <dxcp:ASPxCallbackPanel ID="cbpReutersConnection" runat="server" ClientInstanceName="cbpReutersConnection" OnCallback="cbReutersConnection_CallBack">
                                                                            <PanelCollection>
                                                                              <dxp:PanelContent ID="PanelContent12" runat="server">
                                                                                <dxe:ASPxComboBox ID="cboReutersConnection" runat="server" ClientInstanceName="cboReutersConnection" />
                                                                                <dxe:ASPxButton ID="btnReutersConnections" runat="server" Text="Connections" AutoPostBack="False">
                                                                                  <ClientSideEvents Click="function(s,e){var p=popMaintainConnections;p.cpUse=function(id){cbpReutersConnection.PerformCallback('refresh~'+id);};p.SetContentUrl('popMaintainConnections.aspx?selConnText='+encodeURIComponent(cboReutersConnection.GetText())+'&parentPopup=popMaintainConnections&returnJSMethod=parent.popMaintainConnections.cpUse');p.SetSize(900,500);p.Show();}" />
                                                                                </dxe:ASPxButton>
                                                                                <dxe:ASPxLabel ID="ASPxLabel19" runat="server" />
                                                                                <dxcp:ASPxCallbackPanel ID="cbpReportTemplate" runat="server" ClientInstanceName="cbpReportTemplate" OnCallback="cbReportTemplate_CallBack">
                                                                                  <PanelCollection>
                                                                                    <dxp:PanelContent ID="PanelContent11" runat="server">
                                                                                      <dxe:ASPxComboBox ID="cboReportTemplates" runat="server" />
                                                                                      <dxe:ASPxButton ID="btnNewReportTemplate" runat="server" Text="New" AutoPostBack="False">
                                                                                        <ClientSideEvents Click="function(s,e){popAddReportTemplate.Show();}" />
                                                                                      </dxe:ASPxButton>
                                                                                      <dxe:ASPxLabel ID="ASPxLabel13" runat="server" />
                                                                                      <dxcp:ASPxCallbackPanel ID="cbpScheduleList" runat="server" ClientInstanceName="cbpScheduleList" OnCallback="cbSchedule_CallBack">
                                                                                        <PanelCollection>
                                                                                          <dxp:PanelContent ID="PanelContent19" runat="server">
                                                                                            <dxe:ASPxComboBox ID="cboScheduleList" runat="server" />
                                                                                            <dxe:ASPxButton ID="btnNewSchedule" runat="server" Text="New" AutoPostBack="False">
                                                                                              <ClientSideEvents Click="function(s,e){popAddSchedule.Show();}" />
                                                                                            </dxe:ASPxButton>
                                                                                            <dxcp:ASPxCallbackPanel ID="cbpRefreshIdTypeValues" runat="server" ClientInstanceName="cbpRefreshIdTypeValues" OnCallback="cbpRefreshIdTypeValues_CallBack">
                                                                                              <PanelCollection>
                                                                                                <dxp:PanelContent ID="PanelContent17" runat="server">
                                                                                                  <dxe:ASPxLabel ID="ASPxLabel25" runat="server" />
                                                                                                  <dxe:ASPxComboBox ID="cboIdType" runat="server" TextField="Name" ValueField="ID" ValueType="System.Int64"><ClientSideEvents SelectedIndexChanged="function(s,e){cbpIdTypes.PerformCallback('refresh~1');}" /></dxe:ASPxComboBox>
                                                                                                  <dxe:ASPxButton ID="btnIdTypeLookups" runat="server" Text="Lookups" AutoPostBack="False">
                                                                                                    <ClientSideEvents Click="function(s,e){var p=popSelectLookup;p.cpPick=function(id){cbpRefreshIdTypeValues.PerformCallback('refreshIdTypeFields~1|Id~'+id);};p.cpLists=null;p.Show();cbpPopSelectLookup.PerformCallback('load~1');}" />
                                                                                                  </dxe:ASPxButton>
                                                                                                  <dxe:ASPxCheckBox ID="chkIdType" runat="server" />
                                                                                                  <dxcp:ASPxCallbackPanel ID="cbpIdTypes" runat="server" ClientInstanceName="cbpIdTypes" OnCallback="cbIdTypes_CallBack">
                                                                                                    <PanelCollection>
                                                                                                      <dxp:PanelContent ID="PanelContent13" runat="server">
                                                                                                        <dxe:ASPxDropDownEdit ID="ddeIdTypes" runat="server" ClientInstanceName="ddeIdTypes">
                                                                                                          <ClientSideEvents CloseUp="function(s,e){cbpRefreshIdTypeValues.PerformCallback('refreshGridSecLists~1');}" />
                                                                                                          <DropDownWindowTemplate>
                                                                                                            <dxe:ASPxListBox ID="lstIdTypes" runat="server" SelectionMode="CheckColumn"><ClientSideEvents SelectedIndexChanged="function(s,e){ddeIdTypes.SetText(s.GetSelectedItems().map(function(i){return i.text;}).join(';'));}" /></dxe:ASPxListBox>
                                                                                                          </DropDownWindowTemplate>
                                                                                                        </dxe:ASPxDropDownEdit>
                                                                                                        <dxrp:ASPxRoundPanel ID="ASPxRoundPanel5" runat="server" />
                                                                                                        <dxcp:ASPxCallbackPanel ID="ASPxCallbackPanel6" runat="server">
                                                                                                          <PanelCollection>
                                                                                                            <dxp:PanelContent ID="PanelContent15" runat="server">
                                                                                                              <dxe:ASPxLabel ID="ASPxLabel20" runat="server" />
                                                                                                              <dxe:ASPxLabel ID="ASPxLabel21" runat="server" />
                                                                                                              <dxe:ASPxLabel ID="ASPxLabel18" runat="server" />
                                                                                                              <dxe:ASPxLabel ID="ASPxLabel22" runat="server" />
                                                                                                              <dxe:ASPxTextBox ID="txtReutersIdType" runat="server" />
                                                                                                              <dxe:ASPxCheckBox ID="chkReutersShowId" runat="server" />
                                                                                                              <dxe:ASPxLabel ID="ASPxLabel23" runat="server" />
                                                                                                              <dxe:ASPxTextBox ID="txtReutersIdentifier" runat="server" />
                                                                                                              <dxe:ASPxCheckBox ID="chkReutersShowSecurity" runat="server" />
                                                                                                              <dxe:ASPxLabel ID="ASPxLabel24" runat="server" />
                                                                                                              <dxe:ASPxTextBox ID="txtReutersExchange" runat="server" OnValidation="txtReutersExchange_Validation" />
                                                                                                              <dxe:ASPxCheckBox ID="chkReutersShowExchange" runat="server" />
                                                                                                              <dxe:ASPxLabel ID="ASPxLabel26" runat="server" />
                                                                                                              <dxe:ASPxTextBox ID="txtReutersDescription" runat="server" OnValidation="txtReutersDescription_Validation" />
                                                                                                              <dxe:ASPxCheckBox ID="chkReutersShowDescription" runat="server" />
                                                                                                              <dxe:ASPxLabel ID="ASPxLabel27" runat="server" />
                                                                                                              <dxe:ASPxTextBox ID="txtReutersUDI" runat="server" OnValidation="txtReutersUDI_Validation" />
                                                                                                              <dxe:ASPxCheckBox ID="chkReutersUDI" runat="server" />
                                                                                                              <dxlp:ASPxLoadingPanel ID="lpfakePanel" runat="server" />
                                                                                                              <dxm:ASPxPopupMenu ID="popMenu" runat="server" />
                                                                                                              <asp:ObjectDataSource ID="LupValObjDs" runat="server">
                                                                                                                <InsertParameters><asp:Parameter Name="attributeLookupId" /><asp:Parameter Name="code" /><asp:Parameter Name="text" /></InsertParameters>
                                                                                                                <DeleteParameters><asp:Parameter Name="id" /></DeleteParameters>
                                                                                                                <SelectParameters><asp:Parameter Name="attributeLookupId" /></SelectParameters>
                                                                                                                <UpdateParameters><asp:Parameter Name="id" /><asp:Parameter Name="code" /><asp:Parameter Name="text" /></UpdateParameters>
                                                                                                              </asp:ObjectDataSource>
                                                                                                            </dxp:PanelContent>
                                                                                                          </PanelCollection>
                                                                                                        </dxcp:ASPxCallbackPanel>
                                                                                                      </dxp:PanelContent>
                                                                                                    </PanelCollection>
                                                                                                  </dxcp:ASPxCallbackPanel>
                                                                                                </dxp:PanelContent>
                                                                                              </PanelCollection>
                                                                                            </dxcp:ASPxCallbackPanel>
                                                                                          </dxp:PanelContent>
                                                                                        </PanelCollection>
                                                                                      </dxcp:ASPxCallbackPanel>
                                                                                    </dxp:PanelContent>
                                                                                  </PanelCollection>
                                                                                </dxcp:ASPxCallbackPanel>
                                                                              </dxp:PanelContent>
                                                                            </PanelCollection>
                                                                          </dxcp:ASPxCallbackPanel>
                                                                        </dxp:PanelContent>
                                                                      </PanelCollection>
                                                                    </dxcp:ASPxCallbackPanel>
                                                                  </dxp:PanelContent>
                                                                </PanelCollection>
                                                              </dxcp:ASPxCallbackPanel>
                                                            </dxp:PanelContent>
                                                          </PanelCollection>
                                                        </dxcp:ASPxCallbackPanel>
                        </asp:View>
                      </asp:MultiView>
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxp:ASPxPanel>
                </dxp:PanelContent></PanelCollection></dxcp:ASPxCallbackPanel>
              </dxsp:SplitterContentControl>
            </ContentCollection>
          </dxsp:SplitterPane>
        </Panes>
      </dxsp:ASPxSplitter>
    </dxp:PanelContent>
  </PanelCollection>
</dxcp:ASPxCallbackPanel>
<asp:ObjectDataSource ID="LupObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.GuiAttributeLookup" SelectMethod="SelectFromdreq" InsertMethod="Insert" UpdateMethod="Update" DeleteMethod="Delete" OnInserting="LupObjDs_Inserting">
  <UpdateParameters><asp:Parameter Name="id" /><asp:Parameter Name="name" /></UpdateParameters>
  <InsertParameters><asp:Parameter Name="schemaId" Type="Int64" /><asp:Parameter Name="name" /></InsertParameters>
</asp:ObjectDataSource>
<dxpc:ASPxPopupControl ID="popSelectLookup" runat="server" ClientInstanceName="popSelectLookup">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
      <div id="divwrapper" runat="server">
      </div>
      <dxcp:ASPxCallbackPanel ID="cbpPopSelectLookup" runat="server" ClientInstanceName="cbpPopSelectLookup" OnCallback="cbpPopSelectLookup_Callback">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent16" runat="server">
            <dxwgv:ASPxGridView ID="Gv" runat="server" DataSourceID="LupObjDs" KeyFieldName="ID" OnPageIndexChanged="GV_PageIndexChanged" OnStartRowEditing="Gv_StartRowEditing" OnInitNewRow="Gv_InitNewRow" OnRowInserting="Gv_RowInserting" OnRowUpdating="Gv_RowUpdating" OnRowInserted="Gv_RowInserted" OnRowDeleted="Gv_RowDeleted" OnRowUpdated="Gv_RowUpdated">
              <Columns>
                <dxwgv:GridViewCommandColumn NewButton-Visible="True" EditButton-Visible="True" DeleteButton-Visible="True" />
                <dxwgv:GridViewDataTextColumn FieldName="Name" />
              </Columns>
              <SettingsBehavior AllowSelectByRowClick="True" AllowSelectSingleRowOnly="True" />
              <ClientSideEvents SelectionChanged="function(s,e){popSelectLookup.Hide();popSelectLookup.cpPick(s.GetSelectedKeysOnPage()[0]);}" EndCallback="function(s,e){if(popSelectLookup.cpLists)popSelectLookup.cpLists();}" />
            </dxwgv:ASPxGridView>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popNewProgram" runat="server" ClientInstanceName="popNewProgram">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
      <dxe:ASPxTextBox ID="txtPopProgName" runat="server" ClientInstanceName="txtPopProgName" />
      <dxe:ASPxButton ID="btnNewProgramOK" runat="server" Text="OK" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){popNewProgram.Hide();cbpProgram.PerformCallback('addprogram~'+txtPopProgName.GetText());}" />
      </dxe:ASPxButton>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popNewReplyFile" runat="server" ClientInstanceName="popNewReplyFile">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl2" runat="server">
      <dxe:ASPxTextBox ID="txtPopReplyFile" runat="server" ClientInstanceName="txtPopReplyFile" />
      <dxe:ASPxButton ID="btnNewReplyFileOK" runat="server" Text="OK" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){popNewReplyFile.Hide();cbpReplyFile.PerformCallback('addreplyfile~'+txtPopReplyFile.GetText());}" />
      </dxe:ASPxButton>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popMaintainConnections" runat="server" ClientInstanceName="popMaintainConnections" />
<dxpc:ASPxPopupControl ID="popAddInputItem" runat="server" ClientInstanceName="popAddInputItem">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl6" runat="server">
      <dxe:ASPxTextBox ID="txtPopInputDesc" runat="server" ClientInstanceName="txtPopInputDesc" />
      <dxe:ASPxButton ID="btnAddInputItemOK" runat="server" Text="OK" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){popAddInputItem.Hide();cbpInputItemsList.PerformCallback('addinputitem~'+txtPopInputDesc.GetText());}" />
      </dxe:ASPxButton>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popAddReportTemplate" runat="server" ClientInstanceName="popAddReportTemplate">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl8" runat="server">
      <dxe:ASPxTextBox ID="txtPopRepTempDesc" runat="server" ClientInstanceName="txtPopRepTempDesc" />
      <dxe:ASPxButton ID="btnAddReportTemplateOK" runat="server" Text="OK" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){popAddReportTemplate.Hide();cbpReportTemplate.PerformCallback('addreport~'+txtPopRepTempDesc.GetText());}" />
      </dxe:ASPxButton>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popAddSchedule" runat="server" ClientInstanceName="popAddSchedule">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl9" runat="server">
      <dxe:ASPxTextBox ID="txtPopScheduleDesc" runat="server" ClientInstanceName="txtPopScheduleDesc" />
      <dxe:ASPxButton ID="btnAddScheduleOK" runat="server" Text="OK" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){popAddSchedule.Hide();cbpScheduleList.PerformCallback('addSchedule~'+txtPopScheduleDesc.GetText());}" />
      </dxe:ASPxButton>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popupSaveAs" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl4" runat="server">
      <dxe:ASPxLabel ID="ASPxLabel3" runat="server" />
      <dxe:ASPxTextBox ID="txtSaveAsName" runat="server" />
      <dxe:ASPxLabel ID="lblSaveAsRuleMessage" runat="server" />
      <dxcb:ASPxCallback ID="cbkSaveAs" runat="server" OnCallback="cbkSaveAs_Callback" />
      <dxcb:ASPxCallback ID="cbkSave" runat="server" ClientInstanceName="cbkSave" OnCallback="cbkSave_Callback"><ClientSideEvents CallbackComplete="function(s,e){if(+e.result>0)cbpMain.PerformCallback('select~'+e.result+'|load~1');}" /></dxcb:ASPxCallback>
      <dxcb:ASPxCallback ID="cbkRequest" runat="server" ClientInstanceName="cbkRequest" OnCallback="cbkRequest_Callback"><ClientSideEvents CallbackComplete="function(s,e){if(e.result=='2'||e.result=='3')cbpRequested.PerformCallback('refresh~1');}" /></dxcb:ASPxCallback>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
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
    <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
      <dxe:ASPxLabel ID="errmessage" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popSaveMessage" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl10" runat="server">
      <dxe:ASPxLabel ID="poplblSaveMessage" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxcp:ASPxCallbackPanel ID="cbpLHS" runat="server" OnCallback="cbpLHS_Callback" />
<dxcp:ASPxCallbackPanel ID="CbPnl" runat="server" OnCallback="CbPnl_Callback" />
<dxwgv:ASPxGridView ID="ValGv" runat="server" OnCustomErrorText="CustomErrorText" OnRowValidating="ValGv_RowValidating" OnRowInserting="ValGv_RowInserting" OnRowDeleting="ValGv_RowDeleting" OnBeforePerformDataSelect="ValGv_BeforePerformDataSelect" OnRowUpdating="ValGv_RowUpdating" OnCustomCallback="ValGv_CustomCallback" />
<dxuc:ASPxUploadControl ID="Upload" runat="server" OnFileUploadComplete="Upload_FileUploadComplete" />

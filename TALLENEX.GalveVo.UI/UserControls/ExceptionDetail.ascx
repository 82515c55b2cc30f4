<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ExceptionDetail" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxLoadingPanel" TagPrefix="dxlp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Src="~/UserControls/StateToolbar.ascx" TagPrefix="uc" TagName="StateToolbar" %>
<dxlp:ASPxLoadingPanel ID="SavingPanel" runat="server" ClientInstanceName="c_SavingPanel" />
<dxcb:ASPxCallback ID="cbHelper" runat="server" ClientInstanceName="cbHelper" OnCallback="cbHelper_Callback" />
<dxcb:ASPxCallback ID="cbHelper2" runat="server" />
<dxcp:ASPxCallbackPanel ID="cbpExceptionDetail" runat="server" ClientInstanceName="cbpExceptionDetail">
  <PanelCollection>
    <dxp:PanelContent ID="cbpExceptionDetailContent" runat="server">
      <dxrp:ASPxRoundPanel ID="compositionInfoGroupBox" runat="server">
        <PanelCollection>
          <dxp:PanelContent runat="server">
      <dxe:ASPxLabel ID="ASPxLabel13" runat="server" />
      <dxe:ASPxTextBox ID="txtCompSetName" runat="server" Caption="Composition name" />
      <dxe:ASPxLabel ID="ASPxLabel12" runat="server" />
      <dxe:ASPxTextBox ID="txtCompId" runat="server" Caption="Composition id" />
      <dxe:ASPxLabel ID="ASPxLabel11" runat="server" />
      <dxe:ASPxTextBox ID="txtCompColName" runat="server" Caption="Column name" />
      <dxe:ASPxLabel ID="ASPxLabel10" runat="server" />
      <dxe:ASPxTextBox ID="txtColumnID" runat="server" Caption="Column id" />
      <dxe:ASPxLabel ID="ASPxLabel9" runat="server" />
      <dxe:ASPxTextBox ID="txtCompViewId" runat="server" Caption="Composition view id" />
          </dxp:PanelContent>
        </PanelCollection>
      </dxrp:ASPxRoundPanel>
      <dxrp:ASPxRoundPanel ID="mappingInfoGroupBox" runat="server">
        <PanelCollection>
          <dxp:PanelContent runat="server">
      <dxe:ASPxLabel ID="lblLDMName" runat="server" />
      <dxe:ASPxTextBox ID="txtMappLdmName" runat="server" Caption="LDM entity" />
      <dxe:ASPxLabel ID="lblLdmAttr" runat="server" />
      <dxe:ASPxTextBox ID="txtMappLdmAttr" runat="server" Caption="LDM attribute" />
      <dxe:ASPxLabel ID="lblLdmAttrGrp" runat="server" />
      <dxe:ASPxTextBox ID="txtLdmAttrGrp" runat="server" Caption="LDM attribute group" />
          </dxp:PanelContent>
        </PanelCollection>
      </dxrp:ASPxRoundPanel>
      <dxrp:ASPxRoundPanel ID="ruleInfoGroupBox" runat="server" />
      <dxe:ASPxLabel ID="ASPxLabel8" runat="server" />
      <dxe:ASPxTextBox ID="txtRuleName" runat="server" Caption="Rule name" />
      <dxe:ASPxLabel ID="ASPxLabel7" runat="server" />
      <dxe:ASPxTextBox ID="txtRuleId" runat="server" Caption="Rule id" />
      <dxrp:ASPxRoundPanel ID="dataCompInfoGroupBox" runat="server">
        <PanelCollection>
          <dxp:PanelContent runat="server">
      <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
      <dxe:ASPxTextBox ID="txtExcRecordName" runat="server" Caption="Record" />
      <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
      <dxe:ASPxTextBox ID="txtRecordEntity" runat="server" Caption="Entity" />
      <dxe:ASPxLabel ID="ASPxLabel3" runat="server" />
      <dxe:ASPxTextBox ID="txtRecordId" runat="server" Caption="Record id" />
      <dxe:ASPxLabel ID="ASPxLabel4" runat="server" />
      <dxe:ASPxTextBox ID="txtOutputValue" runat="server" Caption="Output value" />
      <dxe:ASPxLabel ID="ASPxLabel5" runat="server" />
      <dxe:ASPxTextBox ID="txtOverwriteValue" runat="server" Caption="Overwrite value" ClientInstanceName="txtOverwriteValue" OnValidation="OverwriteValidation" />
      <dxe:ASPxLabel ID="ASPxLabel6" runat="server" />
      <dxe:ASPxTextBox ID="txtOverwriteUser" runat="server" Caption="Overwritten by" />
          </dxp:PanelContent>
        </PanelCollection>
      </dxrp:ASPxRoundPanel>
      <dxrp:ASPxRoundPanel ID="dataMapInfoGroupBox" runat="server">
        <PanelCollection>
          <dxp:PanelContent runat="server">
      <dxe:ASPxLabel ID="lblMappDataSource" runat="server" />
      <dxe:ASPxTextBox ID="txtMappDataSource" runat="server" Caption="Data source" />
      <dxe:ASPxLabel ID="lblMappSrcEntity" runat="server" />
      <dxe:ASPxTextBox ID="txtMappSrcEntity" runat="server" Caption="Source entity" />
      <dxe:ASPxLabel ID="lblMappSrcAttr" runat="server" />
      <dxe:ASPxTextBox ID="txtMappSrcAttr" runat="server" Caption="Source attribute" />
      <dxe:ASPxLabel ID="lblMappSrcPK" runat="server" />
      <dxe:ASPxTextBox ID="txtMappSrcPK" runat="server" Caption="Source primary key" />
      <dxe:ASPxLabel ID="lblMappAciRecID" runat="server" />
      <dxe:ASPxTextBox ID="txtMappAciRecID" runat="server" Caption="Record id" />
      <dxe:ASPxLabel ID="lblMappOutVal" runat="server" />
      <dxe:ASPxTextBox ID="txtMappOutVal" runat="server" Caption="Output value" />
          </dxp:PanelContent>
        </PanelCollection>
      </dxrp:ASPxRoundPanel>
      <dxrp:ASPxRoundPanel ID="causeInfoGroupBox" runat="server" />
      <dxe:ASPxMemo ID="txtExcMsg" runat="server" Caption="Exception message" />
      <dxrp:ASPxRoundPanel ID="exceptionInfoGroupBox" runat="server" />
      <dxe:ASPxTextBox ID="txtExceptionDate" runat="server" Caption="Date raised" />
      <dxe:ASPxTextBox ID="txtOriginalRaisedDate" runat="server" Caption="Original date raised" />
      <dxe:ASPxTextBox ID="txtExcDetail" runat="server" Caption="Description" />
      <dxe:ASPxTextBox ID="txtSeverity" runat="server" Caption="Severity" />
      <dxe:ASPxTextBox ID="txtExceptionID" runat="server" Caption="Exception id" />
      <dxrp:ASPxRoundPanel ID="auditInfoGroupBox" runat="server" />
      <dxe:ASPxTextBox ID="txtLastUpdate" runat="server" Caption="Last updated" />
      <dxe:ASPxTextBox ID="txtLastUpdateUser" runat="server" Caption="Last updated by" />
      <dxrp:ASPxRoundPanel ID="additionalInfoGroupBox" runat="server" />
      <dxe:ASPxTextBox ID="txtPrevPubValue" runat="server" Caption="Previous published value" />
      <div id="othDataBoxDynamicDiv" runat="server">
      </div>
      <dxrp:ASPxRoundPanel ID="stateInfoGroupBox" runat="server" />
      <div id="stateMachineContainer" runat="server">
      </div>
      <uc:StateToolbar ID="stateToolbar" runat="server" />
      <dxe:ASPxButton ID="btnNewOverride" runat="server" />
      <%-- Shows the rule of the exception's column in popRuleDetails (ruleDetailsCBP exceptionId~id). --%>
      <dxe:ASPxButton ID="btnViewRule" runat="server" Text="View rule" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){popRuleDetails.Show();ruleDetailsCBP.PerformCallback('exceptionId~'+document.querySelector('[id$=_txtExceptionID_I]').value);}" />
      </dxe:ASPxButton>
      <dxe:ASPxButton ID="btnCompOvdClose" runat="server" />
      <dxcp:ASPxCallbackPanel ID="cpbSaveComment" runat="server">
        <PanelCollection>
          <dxp:PanelContent ID="savePanelContent" runat="server">
            <%-- Save stores the comment (LoadExceptionDetail Save~text), which shows the comments and messagePopup's message. --%>
            <dxcp:ASPxCallbackPanel ID="LoadExceptionDetail" runat="server" ClientInstanceName="LoadExceptionDetail" OnCallback="LoadExceptionDetail_Callback">
              <PanelCollection>
                <dxp:PanelContent runat="server">
            <dxrp:ASPxRoundPanel ID="commentInfoGroupBox" runat="server" />
            <dxe:ASPxMemo ID="txtExcComment" runat="server" Caption="Comment" ClientInstanceName="txtExcComment" />
            <dxe:ASPxButton ID="btnSaveOvd" runat="server" Text="Save" AutoPostBack="False">
              <ClientSideEvents Click="function(s,e){LoadExceptionDetail.PerformCallback('Save~'+txtExcComment.GetText());}" />
            </dxe:ASPxButton>
            <dxpc:ASPxPopupControl ID="messagePopup" runat="server">
              <ContentCollection>
                <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
                  <dxe:ASPxLabel ID="messagePopupContentText" runat="server" />
                  <dxcb:ASPxCallback ID="CallbackPreviousValue" runat="server" />
                </dxpc:PopupControlContentControl>
              </ContentCollection>
            </dxpc:ASPxPopupControl>
                </dxp:PanelContent>
              </PanelCollection>
            </dxcp:ASPxCallbackPanel>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </dxp:PanelContent>
  </PanelCollection>
</dxcp:ASPxCallbackPanel>
<dxpc:ASPxPopupControl ID="popRuleDetails" runat="server" ClientInstanceName="popRuleDetails" HeaderText="Rule">
  <ContentCollection>
    <dxpc:PopupControlContentControl runat="server">
      <dxcp:ASPxCallbackPanel ID="ruleDetailsCBP" runat="server" ClientInstanceName="ruleDetailsCBP" OnCallback="ruleDetailsCBP_Callback">
        <PanelCollection>
          <dxp:PanelContent runat="server">
            <dxe:ASPxLabel ID="lblRuleType" runat="server" />
            <dxe:ASPxLabel ID="lblRuleDetails" runat="server" />
            <dxwgv:ASPxGridView ID="grdRuleDetails" runat="server" />
            <dxe:ASPxLabel ID="ruleErrorLabel" runat="server" />
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popOverride" runat="server" ClientInstanceName="c_popOverride" />
<dxpc:ASPxPopupControl ID="popupInsertValue" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
      <dxe:ASPxLabel ID="lblInsertValue" runat="server" />
      <dxe:ASPxTextBox ID="txtInsertValue" runat="server" Caption="Value" />
      <dxe:ASPxLabel ID="lblOverwriteComment" runat="server" />
      <dxe:ASPxMemo ID="txtOverwriteComment" runat="server" Caption="Comment" />
      <dxe:ASPxButton ID="btnInsertPopupOk" runat="server" />
      <dxe:ASPxButton ID="btnInsertPopupCancel" runat="server" />
      <dxcb:ASPxCallback ID="CallbackInsertValue" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="exceptionDetailAddComment" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl2" runat="server">
      <dxe:ASPxMemo ID="txtComment" runat="server" Caption="Comment" />
      <dxe:ASPxButton ID="btnCommentPopupOk" runat="server" />
      <dxe:ASPxButton ID="btnCommentPopupCancel" runat="server" />
      <dxcb:ASPxCallback ID="SaveCommentCbp" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="errpopup" runat="server" ClientInstanceName="errpopup">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
      <dxe:ASPxLabel ID="errmessage" runat="server" ClientInstanceName="errmessage" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxcp:ASPxCallbackPanel ID="compExcDetailsCBP" runat="server" OnCallback="compExcDetailsCBP_Callback" />
<dxcb:ASPxCallback ID="cbkUpdateException" runat="server" OnCallback="cbkUpdateException_Callback" />

<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popManualException" %>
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
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server" id="Head1"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
<script type="text/javascript">
  // The rule popups that the action menu opens (returnJSMethod=CloseDataSelection_OVD) hand back their choice: the data box
  // shows it and cbpOvdDataHelper_Callback keeps the rule it makes (SetData: attribute, fixedvalue; a function is a rule).
  function CloseDataSelection_OVD(kind, value, ruleId) {
    bteOvdInfoData.SetText(value);
    cbpOvdDataHelper.PerformCallback('SetData~' + (kind == 'function' ? 'rule' : kind) + '|subrulevalue~' + value + '|ruleId~' + (ruleId || 0) + '|ruleName~' + value);
  }
</script>
  <dxcb:ASPxCallback ID="cbHelper" runat="server" ClientInstanceName="cbHelper" OnCallback="cbHelper_Callback">
    <ClientSideEvents CallbackComplete="function(s, e) { alert(e.result); }" />
  </dxcb:ASPxCallback>
  <dxlp:ASPxLoadingPanel ID="fakeSavingPanel" runat="server" />
  <%-- Override raises the exception of the row and shows its override view (cbpOvwOvd_Callback), with errpopup's message. --%>
  <dxcp:ASPxCallbackPanel ID="cbpOvwOvd" runat="server" ClientInstanceName="cbpOvwOvd" OnCallback="cbpOvwOvd_Callback">
    <PanelCollection>
      <dxp:PanelContent ID="cbpParamsContent" runat="server">
        <dxhf:ASPxHiddenField ID="hParams" runat="server" />
        <asp:MultiView ID="mView" runat="server">
          <asp:View ID="ovwView" runat="server">
            <dxcp:ASPxCallbackPanel ID="cbpOvwView" runat="server" OnCallback="cbpOvwView_Callback">
              <PanelCollection>
                <dxp:PanelContent ID="PanelContent2" runat="server">
                  <dxrp:ASPxRoundPanel ID="excInfoGroupBox" runat="server" />
                  <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
                  <dxe:ASPxTextBox ID="txtDescription" runat="server" ClientInstanceName="txtDescription" />
                  <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
                  <%-- A chosen severity is kept only when it is actionable while an overwrite value is given (Severity_Callback). --%>
                  <dxe:ASPxComboBox ID="cboSeverity" runat="server" ClientInstanceName="cboSeverity" OnCallback="Severity_Callback" OnCustomJSProperties="Severity_CustomJSProperties">
                    <ClientSideEvents SelectedIndexChanged="function(s, e) { cboSeverity.PerformCallback('severity~' + s.GetValue()); }" />
                  </dxe:ASPxComboBox>
                  <dxe:ASPxLabel ID="lblOverwriteValue" runat="server" />
                  <dxe:ASPxTextBox ID="txtOverwriteValue" runat="server" />
                  <dxrp:ASPxRoundPanel ID="dataInfoGroupBox" runat="server">
                    <PanelCollection>
                      <dxp:PanelContent runat="server">
                  <dxe:ASPxLabel ID="ASPxLabel3" runat="server" />
                  <dxe:ASPxTextBox ID="txtExcRecordName" runat="server" />
                  <dxe:ASPxLabel ID="ASPxLabel4" runat="server" />
                  <dxe:ASPxTextBox ID="txtRecordEntity" runat="server" />
                  <dxe:ASPxLabel ID="ASPxLabel5" runat="server" />
                  <dxe:ASPxTextBox ID="txtRecordId" runat="server" />
                  <dxe:ASPxLabel ID="ASPxLabel6" runat="server" />
                  <dxe:ASPxTextBox ID="txtOutputValue" runat="server" />
                  <dxe:ASPxLabel ID="ASPxLabel7" runat="server" />
                  <dxe:ASPxTextBox ID="txtPrevPubValue" runat="server" />
                      </dxp:PanelContent>
                    </PanelCollection>
                  </dxrp:ASPxRoundPanel>
                  <div id="liManualException" runat="server">
                  </div>
                  <%-- Create raises the exception of the rows (cbHelper_Callback); Close hides the popup that shows this page (cpPopName). --%>
                  <dxe:ASPxButton ID="btnCreate" runat="server" Text="Create" AutoPostBack="false">
                    <ClientSideEvents Click="function(s, e) { cbHelper.PerformCallback('Create~1|descr~' + txtDescription.GetText() + '|sev~' + cboSeverity.GetValue() + '|ovw~' + (document.querySelector('[id$=txtOverwriteValue_I]') || { value: '' }).value); }" />
                  </dxe:ASPxButton>
                  <div id="liOverride" runat="server">
                  </div>
                  <dxe:ASPxButton ID="btnOverride" runat="server" Text="Override" AutoPostBack="false">
                    <ClientSideEvents Click="function(s, e) { cbpOvwOvd.PerformCallback('Override~1|descr~' + txtDescription.GetText() + '|sev~' + cboSeverity.GetValue()); }" />
                  </dxe:ASPxButton>
                  <div id="liClose" runat="server">
                  </div>
                  <dxe:ASPxButton ID="btnClose" runat="server" Text="Close" AutoPostBack="false">
                    <ClientSideEvents Click="function(s, e) { window.parent[s.cpPopName].Hide(); }" />
                  </dxe:ASPxButton>
                </dxp:PanelContent>
              </PanelCollection>
            </dxcp:ASPxCallbackPanel>
          </asp:View>
          <asp:View ID="ovdView" runat="server">
            <dxcp:ASPxCallbackPanel ID="cbpOvdView" runat="server">
              <PanelCollection>
                <dxp:PanelContent ID="cbpOvdViewContent" runat="server">
                  <dxe:ASPxButton ID="btnSaveOvd" runat="server" />
                  <dxe:ASPxButton ID="btnCompOvdClose" runat="server" />
                  <dxrp:ASPxRoundPanel ID="ovdInfoGroupBox" runat="server" />
                  <dxcp:ASPxCallbackPanel ID="cbpOvdDataHelper" runat="server" ClientInstanceName="cbpOvdDataHelper" OnCallback="cbpOvdDataHelper_Callback">
                    <PanelCollection>
                      <dxp:PanelContent ID="PanelContent1" runat="server">
                        <dxhf:ASPxHiddenField ID="hBteOvdData" runat="server" ClientInstanceName="hBteOvdData" />
                        <dxe:ASPxButtonEdit ID="bteOvdInfoData" runat="server" ClientInstanceName="bteOvdInfoData">
                          <Buttons><dxe:EditButton /></Buttons>
                          <ClientSideEvents ButtonClick="function(s,e){var r=document.getElementById(s.name).querySelector('input[type=button]').getBoundingClientRect();c_popActionMenu.ShowAtPos(r.left+window.pageXOffset,r.bottom+window.pageYOffset);}" />
                        </dxe:ASPxButtonEdit>
                        <dxe:ASPxTextBox ID="txtOvdInfoDescr" runat="server" />
                        <dxe:ASPxLabel ID="lblActiveDate" runat="server" />
                        <dxe:ASPxTextBox ID="txtActiveDate" runat="server" />
                        <dxe:ASPxLabel ID="lblExpireDate" runat="server" />
                        <dxe:ASPxDateEdit ID="dteExpireDate" runat="server" />
                        <dxe:ASPxCheckBox ID="chkOvdValability" runat="server" />
                        <dxrp:ASPxRoundPanel ID="ovdAuditInfoGroupBox" runat="server" />
                        <dxe:ASPxTextBox ID="txtCreatedBy" runat="server" />
                        <dxe:ASPxTextBox ID="txtCdt" runat="server" />
                        <dxe:ASPxTextBox ID="txtLastUpd" runat="server" />
                        <dxe:ASPxTextBox ID="txtLastUpdBy" runat="server" />
                        <dxe:ASPxTextBox ID="txtExpDate" runat="server" />
                        <dxe:ASPxTextBox ID="txtExpBy" runat="server" />
                        <dxe:ASPxTextBox ID="txtLastOvdDate" runat="server" />
                        <dxe:ASPxLabel ID="lblAttrOrigVal" runat="server" />
                        <dxe:ASPxTextBox ID="txtAttrOrigVal" runat="server" />
                        <dxe:ASPxLabel ID="lblOvdVal" runat="server" />
                        <dxe:ASPxTextBox ID="txtOvdVal" runat="server" />
                        <dxrp:ASPxRoundPanel ID="ovdCompInfoGroupBox" runat="server" />
                        <dxe:ASPxTextBox ID="txtCompName" runat="server" />
                        <dxe:ASPxTextBox ID="txtCompId" runat="server" />
                        <dxe:ASPxLabel ID="lblColName" runat="server" />
                        <dxe:ASPxTextBox ID="txtColName" runat="server" />
                        <dxe:ASPxLabel ID="lblColId" runat="server" />
                        <dxe:ASPxTextBox ID="txtColId" runat="server" />
                        <dxe:ASPxTextBox ID="txtExceptionId" runat="server" />
                        <dxrp:ASPxRoundPanel ID="ovdRuleInfoGroupBox" runat="server" />
                        <dxe:ASPxTextBox ID="txtRuleName" runat="server" />
                        <dxe:ASPxTextBox ID="txtRuleId" runat="server" />
                      </dxp:PanelContent>
                    </PanelCollection>
                  </dxcp:ASPxCallbackPanel>
                </dxp:PanelContent>
              </PanelCollection>
            </dxcp:ASPxCallbackPanel>
          </asp:View>
          <asp:View ID="ovdBrowseView" runat="server">
            <dxwgv:ASPxGridView ID="gvwOverrides" runat="server" />
          </asp:View>
        </asp:MultiView>
        <%-- What the action menu's item (ItemClick, set by the code-behind) opens in c_popRuleSelection for bteOvdInfoData (outside the views: the override view opens it). --%>
        <dxm:ASPxPopupMenu ID="popActionMenu" runat="server" ClientInstanceName="c_popActionMenu">
          <Items>
            <dxm:MenuItem Name="ldm" Text="LDM attribute" />
            <dxm:MenuItem Name="source" Text="Source attribute" />
            <dxm:MenuItem Name="fixedvalue" Text="Fixed value" />
            <dxm:MenuItem Name="function" Text="Function" />
            <dxm:MenuItem Name="rule" Text="Rule" />
          </Items>
        </dxm:ASPxPopupMenu>
        <dxpc:ASPxPopupControl ID="errpopup" runat="server" ClientInstanceName="errpopup">
          <ContentCollection>
            <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
              <dxe:ASPxLabel ID="errmessage" runat="server" ClientInstanceName="errmessage" />
            </dxpc:PopupControlContentControl>
          </ContentCollection>
        </dxpc:ASPxPopupControl>
      </dxp:PanelContent>
    </PanelCollection>
  </dxcp:ASPxCallbackPanel>
  <dxpc:ASPxPopupControl ID="popMessage" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
        <dxe:ASPxLabel ID="lblUserActionMessage" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popRuleSelection" runat="server" ClientInstanceName="c_popRuleSelection" />
</form>
</body>
</html>

<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.OverrideDetail" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Src="~/UserControls/StateToolbar.ascx" TagPrefix="uc" TagName="StateToolbar" %>
<script type="text/javascript">
  // The rule popups that the action menu opens (returnJSMethod=CloseDataSelection_OVD) hand back their choice: the data box
  // shows it and cbpOvdDataHelper_Callback keeps the rule it makes (SetData: attribute, fixedvalue; a function is a rule).
  function CloseDataSelection_OVD(kind, value, ruleId) {
    bteOvdInfoData.SetText(value);
    cbpOvdDataHelper.PerformCallback('SetData~' + (kind == 'function' ? 'rule' : kind) + '|subrulevalue~' + value + '|ruleId~' + (ruleId || 0) + '|ruleName~' + value);
  }
</script>
<dxcb:ASPxCallback ID="cbHelper" runat="server" ClientInstanceName="cbHelper" OnCallback="cbHelper_Callback" />
<dxcp:ASPxCallbackPanel ID="cbpOvdView" runat="server">
  <PanelCollection>
    <dxp:PanelContent ID="cbpOvdViewContent" runat="server">
      <div id="stateMachineContainer" runat="server">
      </div>
      <uc:StateToolbar ID="stateToolbar" runat="server" />
      <div id="saveOvdItem" runat="server">
      </div>
      <dxe:ASPxButton ID="btnSaveOvd" runat="server" />
      <div id="expireOvdItem" runat="server">
      </div>
      <dxe:ASPxButton ID="btnExpireOvd" runat="server" />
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
            <dxe:ASPxTextBox ID="txtExpireDate" runat="server" />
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
            <dxrp:ASPxRoundPanel ID="ovdCompInfoGroupBox" runat="server">
              <PanelCollection>
                <dxp:PanelContent runat="server">
            <dxe:ASPxTextBox ID="txtExceptionId" runat="server" />
            <dxe:ASPxTextBox ID="txtCompName" runat="server" />
            <dxe:ASPxTextBox ID="txtCompId" runat="server" />
            <dxe:ASPxLabel ID="lblColName" runat="server" />
            <dxe:ASPxTextBox ID="txtColName" runat="server" />
            <dxe:ASPxLabel ID="lblColId" runat="server" />
            <dxe:ASPxTextBox ID="txtColId" runat="server" />
                </dxp:PanelContent>
              </PanelCollection>
            </dxrp:ASPxRoundPanel>
            <dxrp:ASPxRoundPanel ID="matchingRuleGroupBox" runat="server">
              <PanelCollection>
                <dxp:PanelContent runat="server">
            <dxe:ASPxTextBox ID="txtMatchingRuleName" runat="server" />
            <dxe:ASPxTextBox ID="txtMatchingRuleId" runat="server" />
            <dxe:ASPxTextBox ID="txtMatchRuleAttr" runat="server" />
            <dxe:ASPxTextBox ID="txtMatchRuleId" runat="server" />
                </dxp:PanelContent>
              </PanelCollection>
            </dxrp:ASPxRoundPanel>
            <dxrp:ASPxRoundPanel ID="ovdRuleInfoGroupBox" runat="server">
              <PanelCollection>
                <dxp:PanelContent runat="server">
            <dxe:ASPxTextBox ID="txtRuleName" runat="server" />
            <dxe:ASPxTextBox ID="txtRuleId" runat="server" />
                </dxp:PanelContent>
              </PanelCollection>
            </dxrp:ASPxRoundPanel>
            <dxrp:ASPxRoundPanel ID="sourceRowGroupBox" runat="server">
              <PanelCollection>
                <dxp:PanelContent runat="server">
            <dxwgv:ASPxGridView ID="gvwInstrumentDetailRow" runat="server" ClientInstanceName="gvwInstrumentDetailRow" Settings-ShowTitlePanel="true" OnCustomCallback="MakeBreakGridCustomCallback">
              <Templates>
                <TitlePanel>
                  <%-- The buttons move the columns shown past the fixed ones (navigateColumn); Next by the columns still to come (cpAvailableScrollableColumns). --%>
                  <dxe:ASPxButton ID="btnMoveFirst" runat="server" Text="&lt;&lt;" AutoPostBack="False">
                    <ClientSideEvents Click="function(s,e){gvwInstrumentDetailRow.PerformCallback('navigateColumn~first');}" />
                  </dxe:ASPxButton>
                  <dxe:ASPxButton ID="btnMovePrevious" runat="server" Text="&lt;" AutoPostBack="False">
                    <ClientSideEvents Click="function(s,e){gvwInstrumentDetailRow.PerformCallback('navigateColumn~previous');}" />
                  </dxe:ASPxButton>
                  <dxe:ASPxButton ID="btnMoveNext" runat="server" Text="&gt;" AutoPostBack="False">
                    <ClientSideEvents Click="function(s,e){gvwInstrumentDetailRow.PerformCallback('navigateColumn~next|available~'+s.cpAvailableScrollableColumns);}" />
                  </dxe:ASPxButton>
                  <dxe:ASPxButton ID="btnMoveLast" runat="server" Text="&gt;&gt;" AutoPostBack="False">
                    <ClientSideEvents Click="function(s,e){gvwInstrumentDetailRow.PerformCallback('navigateColumn~last');}" />
                  </dxe:ASPxButton>
                </TitlePanel>
              </Templates>
            </dxwgv:ASPxGridView>
                </dxp:PanelContent>
              </PanelCollection>
            </dxrp:ASPxRoundPanel>
            <dxrp:ASPxRoundPanel ID="targetRowGroupBox" runat="server">
              <PanelCollection>
                <dxp:PanelContent runat="server">
            <dxwgv:ASPxGridView ID="gvwTargetInstrumentDetailRow" runat="server" ClientInstanceName="gvwTargetInstrumentDetailRow" Settings-ShowTitlePanel="true" OnCustomCallback="MakeBreakGridCustomCallback">
              <Templates>
                <TitlePanel>
                  <%-- The buttons move the columns shown past the fixed ones (navigateColumn); Next by the columns still to come (cpAvailableScrollableColumns). --%>
                  <dxe:ASPxButton ID="btnMoveFirst" runat="server" Text="&lt;&lt;" AutoPostBack="False">
                    <ClientSideEvents Click="function(s,e){gvwTargetInstrumentDetailRow.PerformCallback('navigateColumn~first');}" />
                  </dxe:ASPxButton>
                  <dxe:ASPxButton ID="btnMovePrevious" runat="server" Text="&lt;" AutoPostBack="False">
                    <ClientSideEvents Click="function(s,e){gvwTargetInstrumentDetailRow.PerformCallback('navigateColumn~previous');}" />
                  </dxe:ASPxButton>
                  <dxe:ASPxButton ID="btnMoveNext" runat="server" Text="&gt;" AutoPostBack="False">
                    <ClientSideEvents Click="function(s,e){gvwTargetInstrumentDetailRow.PerformCallback('navigateColumn~next|available~'+s.cpAvailableScrollableColumns);}" />
                  </dxe:ASPxButton>
                  <dxe:ASPxButton ID="btnMoveLast" runat="server" Text="&gt;&gt;" AutoPostBack="False">
                    <ClientSideEvents Click="function(s,e){gvwTargetInstrumentDetailRow.PerformCallback('navigateColumn~last');}" />
                  </dxe:ASPxButton>
                </TitlePanel>
              </Templates>
            </dxwgv:ASPxGridView>
                </dxp:PanelContent>
              </PanelCollection>
            </dxrp:ASPxRoundPanel>
            <%-- What the action menu's item (ItemClick, set by the code-behind) opens in c_popRuleSelection for bteOvdInfoData. --%>
            <dxm:ASPxPopupMenu ID="popActionMenu" runat="server" ClientInstanceName="c_popActionMenu">
              <Items>
                <dxm:MenuItem Name="ldm" Text="LDM attribute" />
                <dxm:MenuItem Name="source" Text="Source attribute" />
                <dxm:MenuItem Name="fixedvalue" Text="Fixed value" />
                <dxm:MenuItem Name="function" Text="Function" />
                <dxm:MenuItem Name="rule" Text="Rule" />
              </Items>
            </dxm:ASPxPopupMenu>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </dxp:PanelContent>
  </PanelCollection>
</dxcp:ASPxCallbackPanel>
<dxpc:ASPxPopupControl ID="errpopup" runat="server" ClientInstanceName="errpopup">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
      <dxe:ASPxLabel ID="errmessage" runat="server" ClientInstanceName="errmessage" />
      <dxe:ASPxButton ID="btOKError" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popRuleSelection" runat="server" ClientInstanceName="c_popRuleSelection" />

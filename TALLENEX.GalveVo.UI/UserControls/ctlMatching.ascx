<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlMatching" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Data.Linq" TagPrefix="dxdl" %>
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
<asp:ObjectDataSource ID="dsMatchStatuses" runat="server" TypeName="TALLENEX.GalveVo.UI.MatchingHelper" SelectMethod="getCompositionQualities" />
<asp:ObjectDataSource ID="dsRules" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetRulesByType">
  <SelectParameters>
    <asp:Parameter Name="process" DefaultValue="Matching" />
    <asp:Parameter Name="subprocess" DefaultValue="" ConvertEmptyStringToNull="false" />
    <asp:Parameter Name="ruletype" DefaultValue="MatchingRule" />
  </SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="dsColumns" runat="server" TypeName="TALLENEX.GalveVo.UI.MetadataHelper" SelectMethod="GetAttributesForEntity">
  <SelectParameters><asp:Parameter Name="selEntityId" /></SelectParameters>
</asp:ObjectDataSource>
<dxrp:ASPxRoundPanel ID="Rpnl" runat="server" />
<dxhf:ASPxHiddenField ID="hParams" runat="server" />
<dxdl:LinqServerModeDataSource ID="ds1" runat="server" />
<dxcb:ASPxCallback ID="cbkUseAttributes" runat="server" OnCallback="cbkUseAttributes_Callback" />
<dxcp:ASPxCallbackPanel ID="cbpHelper" runat="server" />
<dxsp:ASPxSplitter ID="ASPxSplitter1" runat="server">
  <Panes>
    <dxsp:SplitterPane Name="Pane1">
      <ContentCollection>
        <dxsp:SplitterContentControl ID="SplitterContentControl1" runat="server">
          <dxcp:ASPxCallbackPanel ID="lhsCBP" runat="server" OnCallback="lhsCBP_Callback" />
          <dxm:ASPxMenu ID="mnuToolbar" runat="server" />
          <dxwgv:ASPxGridView ID="grdRuleList" runat="server" ClientInstanceName="grdRuleList" DataSourceID="dsRules" KeyFieldName="RuleId">
            <Columns>
              <dxwgv:GridViewCommandColumn ShowSelectCheckbox="True" />
              <dxwgv:GridViewDataTextColumn FieldName="RuleId" Caption="Id" />
              <dxwgv:GridViewDataTextColumn FieldName="RuleName" Caption="Matching rule" />
            </Columns>
            <SettingsBehavior AllowSelectSingleRowOnly="True" />
            <ClientSideEvents SelectionChanged="function(s,e){contentCBP.PerformCallback('load~1');}" />
          </dxwgv:ASPxGridView>
        </dxsp:SplitterContentControl>
      </ContentCollection>
    </dxsp:SplitterPane>
    <dxsp:SplitterPane Name="Pane2">
      <ContentCollection>
        <dxsp:SplitterContentControl ID="SplitterContentControl2" runat="server">
          <dxcp:ASPxCallbackPanel ID="contentCBP" runat="server" ClientInstanceName="contentCBP" OnCallback="contentCBP_Callback">
            <PanelCollection>
              <dxp:PanelContent ID="PanelContentMain" runat="server">
          <dxe:ASPxLabel ID="lblSelId" runat="server" />
          <dxe:ASPxLabel ID="lblSelName" runat="server" />
          <dxe:ASPxLabel ID="lblSelEntity" runat="server" />
          <dxe:ASPxComboBox ID="ddeSwitchViews" runat="server">
            <ClientSideEvents SelectedIndexChanged="function(s,e){contentCBP.PerformCallback('view~'+s.GetText());}" />
          </dxe:ASPxComboBox>
          <dxe:ASPxButton ID="btnSave" runat="server" Text="Save" AutoPostBack="False">
            <ClientSideEvents Click="function(s,e){contentCBP.PerformCallback('save~1');}" />
          </dxe:ASPxButton>
          <asp:MultiView ID="mView" runat="server">
            <asp:View ID="designView" runat="server">
              <dxcp:ASPxCallbackPanel ID="designViewCBP" runat="server">
                <PanelCollection>
                  <dxp:PanelContent runat="server">
              <dxe:ASPxLabel ID="lblDesignFocusEntity" runat="server" />
              <dxe:ASPxLabel ID="lblMessage" runat="server" />
              <dxe:ASPxLabel ID="ASPxLabel3" runat="server" />
              <dxe:ASPxTextBox ID="txtRuleId" runat="server" />
              <dxe:ASPxLabel ID="ASPxLabel4" runat="server" />
              <dxe:ASPxTextBox ID="txtMatchingName" runat="server" />
              <dxe:ASPxLabel ID="ASPxLabel5" runat="server" />
              <%-- The focus entity: its scopes fill the scope list, and it is kept as the rule's focus entity for the review. --%>
              <dxe:ASPxComboBox ID="cboEntity" runat="server">
                <ClientSideEvents SelectedIndexChanged="function(s,e){cboScope.PerformCallback(s.GetValue());cbkAssignEntitySessionValue.PerformCallback('');}" />
              </dxe:ASPxComboBox>
              <dxcb:ASPxCallback ID="cbkAssignEntitySessionValue" runat="server" ClientInstanceName="cbkAssignEntitySessionValue" OnCallback="cbkAssignEntitySessionValue_Callback" />
              <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
              <%-- A scope chosen is checked against the entity's other rules (the answer is the rule that has it, or 0). --%>
              <dxe:ASPxComboBox ID="cboScope" runat="server" ClientInstanceName="cboScope" OnCallback="cboScope_Callback">
                <ClientSideEvents SelectedIndexChanged="function(s,e){cbkCheckEntityUsed.PerformCallback('scope~'+s.GetValue());}" />
              </dxe:ASPxComboBox>
              <dxe:ASPxLabel ID="ASPxLabel10" runat="server" />
              <dxe:ASPxTextBox ID="txtkeywords" runat="server" />
              <dxe:ASPxCheckBox ID="chkCompleteKeySetRequired" runat="server" />
              <dxe:ASPxLabel ID="ASPxLabel12" runat="server" />
              <dxe:ASPxMemo ID="txtMatchNotes" runat="server" />
              <dxcb:ASPxCallback ID="cbkCheckEntityUsed" runat="server" ClientInstanceName="cbkCheckEntityUsed" OnCallback="cbkCheckEntityUsed_Callback">
                <ClientSideEvents CallbackComplete="function(s,e){if(e.result!='0')alert('Matching rule '+e.result+' already matches this entity with this scope.');}" />
              </dxcb:ASPxCallback>
              <dxcp:ASPxCallbackPanel ID="cbpRefreshAttributeText" runat="server" OnCallback="cbpRefreshAttributeText_CallBack">
                <PanelCollection>
                  <dxp:PanelContent ID="PanelContent11" runat="server">
                    <dxwgv:ASPxGridView ID="grdMatchRules" runat="server" ClientInstanceName="grdMatchRules" KeyFieldName="AlternateId" OnCustomCallback="grdMatchRules_Callback" OnCellEditorInitialize="grdMatchRules_CellEditorInitialize" OnHtmlRowCreated="grdMatchRules_HtmlRowCreated" OnParseValue="grdMatchRules_ParseValue" OnRowUpdating="grdMatchRules_RowUpdating" OnRowInserting="grdMatchRules_RowInserting" OnRowDeleting="grdMatchRules_RowDeleting" OnInitNewRow="grdMatchRules_InitNewRow" OnRowValidating="grdMatchRules_RowValidating">
                      <Columns>
                        <dxwgv:GridViewCommandColumn NewButton-Visible="True" EditButton-Visible="True" DeleteButton-Visible="True" />
                        <dxwgv:GridViewDataTextColumn FieldName="Priority" ReadOnly="True" />
                        <dxwgv:GridViewDataTextColumn FieldName="AttributesAsText" Caption="Attributes">
                          <EditItemTemplate>
                            <dxe:ASPxButtonEdit ID="btnDisplayAttributes" runat="server" Text='<%# Container.Text %>' />
                          </EditItemTemplate>
                        </dxwgv:GridViewDataTextColumn>
                        <dxwgv:GridViewDataComboBoxColumn FieldName="Action" Caption="Quality">
                          <PropertiesComboBox DataSourceID="dsMatchStatuses" ValueField="Id" TextField="Name" />
                        </dxwgv:GridViewDataComboBoxColumn>
                        <dxwgv:GridViewDataComboBoxColumn FieldName="Scope" Name="Scope" />
                      </Columns>
                    </dxwgv:ASPxGridView>
                  </dxp:PanelContent>
                </PanelCollection>
              </dxcp:ASPxCallbackPanel>
                  </dxp:PanelContent>
                </PanelCollection>
              </dxcp:ASPxCallbackPanel>
            </asp:View>
            <asp:View ID="SummaryView" runat="server">
              <dxrp:ASPxRoundPanel ID="SummaryViewRP" runat="server">
                <PanelCollection>
                  <dxp:PanelContent runat="server">
              <%-- A bucket chosen (a click on its row) shows its rows in the detail below. --%>
              <dxwgv:ASPxGridView ID="summaryGrid" runat="server" OnCustomCallback="summaryGrid_CustomCallback" OnPageIndexChanged="summaryGrid_PageIndexChanged" OnBeforeGetCallbackResult="grid_OnBeforeGetCallbackResult">
                <SettingsBehavior AllowSelectByRowClick="True" AllowSelectSingleRowOnly="True" />
                <ClientSideEvents SelectionChanged="function(s,e){detailViewCBP.PerformCallback('displayDetail~1');}" />
              </dxwgv:ASPxGridView>
              <dxe:ASPxButton ID="ASPxButton3" runat="server" />
              <dxe:ASPxButton ID="btnClear" runat="server" />
              <dxe:ASPxButton ID="ASPxButton1" runat="server" />
                  </dxp:PanelContent>
                </PanelCollection>
              </dxrp:ASPxRoundPanel>
              <dxrp:ASPxRoundPanel ID="designViewRP" runat="server">
                <PanelCollection>
                  <dxp:PanelContent runat="server">
              <dxcp:ASPxCallbackPanel ID="detailViewCBP" runat="server" ClientInstanceName="detailViewCBP" OnCallback="detailViewCBP_Callback">
                <PanelCollection>
                  <dxp:PanelContent runat="server">
              <dxwgv:ASPxGridView ID="detailsGrid" runat="server" OnPageIndexChanged="detailsGrid_PageIndexChanged" OnBeforeGetCallbackResult="grid_OnBeforeGetCallbackResult" OnCustomCallback="grid_CustomCallback" />
                  </dxp:PanelContent>
                </PanelCollection>
              </dxcp:ASPxCallbackPanel>
                  </dxp:PanelContent>
                </PanelCollection>
              </dxrp:ASPxRoundPanel>
            </asp:View>
          </asp:MultiView>
              </dxp:PanelContent>
            </PanelCollection>
          </dxcp:ASPxCallbackPanel>
        </dxsp:SplitterContentControl>
      </ContentCollection>
    </dxsp:SplitterPane>
  </Panes>
</dxsp:ASPxSplitter>
<dxpc:ASPxPopupControl ID="popupNewRule" runat="server" ClientInstanceName="popupNewRule">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
      <dxe:ASPxLabel ID="lblName" runat="server" />
      <dxe:ASPxTextBox ID="txtRuleName" runat="server" />
      <dxe:ASPxButton ID="btnNewOk" runat="server" Text="OK" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){cbkNewRule.PerformCallback('new');}" />
      </dxe:ASPxButton>
      <dxe:ASPxButton ID="ASPxButton6" runat="server" />
      <dxcb:ASPxCallback ID="cbkNewRule" runat="server" ClientInstanceName="cbkNewRule" OnCallback="cbkNewRule_Callback">
        <ClientSideEvents CallbackComplete="function(s,e){Helper.PerformCallback('newruleid~'+e.result);}" />
      </dxcb:ASPxCallback>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popSelectAttributes" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbpAttributes" runat="server" OnCallback="cbpAttributes_Callback">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent1" runat="server">
            <dxlp:ASPxLoadingPanel ID="fakeLoadingPanel" runat="server" />
            <dxwgv:ASPxGridView ID="grdAttributesPicker" runat="server" DataSourceID="dsColumns" KeyFieldName="Id" OnHtmlRowCreated="grdAttributesPicker_HtmlRowCreated" OnLoad="grdAttributesPicker_Load" />
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="errpopup" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl7" runat="server">
      <dxe:ASPxLabel ID="errmessage" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxcp:ASPxCallbackPanel ID="Helper" runat="server" ClientInstanceName="Helper" OnCallback="Helper_CallBack">
  <ClientSideEvents EndCallback="function(s,e){grdRuleList.PerformCallback('');contentCBP.PerformCallback('view~Design');}" />
</dxcp:ASPxCallbackPanel>

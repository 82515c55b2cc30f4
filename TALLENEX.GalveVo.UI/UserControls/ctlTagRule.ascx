<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlTagRule" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<dxe:ASPxComboBox ID="cmbEntities" runat="server" Caption="Entity">
  <ClientSideEvents SelectedIndexChanged="function(s, e) { tagRuleTagPanel.PerformCallback(s.GetValue()); }" />
</dxe:ASPxComboBox>
<dxe:ASPxMemo ID="whereClause" runat="server" Caption="Where" />
<dxe:ASPxButton ID="btnVerify" runat="server" Text="Verify" AutoPostBack="false">
  <ClientSideEvents Click="function(s, e) { tagRulePreviewPanel.PerformCallback('Show'); }" />
</dxe:ASPxButton>
<dxcp:ASPxCallbackPanel ID="previewGridPanel" runat="server" ClientInstanceName="tagRulePreviewPanel" OnCallback="previewGridPanel_Callback">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent1" runat="server">
      <dxwgv:ASPxGridView ID="previewGrid" runat="server" />
      <dxe:ASPxLabel ID="lblValidation" runat="server" />
      <dxe:ASPxButton ID="btnTag" runat="server" Text="Save and tag now" AutoPostBack="false" />
      <dxe:ASPxButton ID="btnUpdate" runat="server" Text="Save" AutoPostBack="false" />
      <dxe:ASPxButton ID="btnCancel" runat="server" Text="Cancel" AutoPostBack="false" />
    </dxp:PanelContent>
  </PanelCollection>
</dxcp:ASPxCallbackPanel>
<dxe:ASPxCheckBox ID="activeCheckBox" runat="server" Text="Active" Checked="true" />
<dxcp:ASPxCallbackPanel ID="tagPanel" runat="server" ClientInstanceName="tagRuleTagPanel" OnCallback="tagPanel_Callback">
  <PanelCollection>
    <dxp:PanelContent runat="server">
      <dxe:ASPxComboBox ID="cmbTags" runat="server" Caption="Tag" TextField="Label" ValueField="Label" />
    </dxp:PanelContent>
  </PanelCollection>
</dxcp:ASPxCallbackPanel>

<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlTagData" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<dxe:ASPxTextBox ID="txtTagLabel" runat="server" />
<dxe:ASPxComboBox ID="cmbTagTypes" runat="server" TextField="TagTypeName" ValueField="TagTypeName">
  <ClientSideEvents SelectedIndexChanged="function(s, e) { tagtypeAndDataPanel.PerformCallback(s.GetValue()); }" />
</dxe:ASPxComboBox>
<dxcp:ASPxCallbackPanel ID="tagtypeAndDataPanel" runat="server" ClientInstanceName="tagtypeAndDataPanel" OnCallback="tagtypeAndDataPanel_Callback">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent2" runat="server">
      <dxp:ASPxPanel ID="tagValuePanel" runat="server">
        <PanelCollection>
          <dxp:PanelContent runat="server">
            <dxe:ASPxTextBox ID="tbTagData" runat="server" />
            <dxe:ASPxComboBox ID="cmbTagData" runat="server" ValueField="LookUpValue" />
          </dxp:PanelContent>
        </PanelCollection>
      </dxp:ASPxPanel>
      <dxwgv:ASPxGridViewTemplateReplacement ID="updateButton" runat="server" />
      <dxwgv:ASPxGridViewTemplateReplacement ID="cancelButton" runat="server" />
    </dxp:PanelContent>
  </PanelCollection>
</dxcp:ASPxCallbackPanel>

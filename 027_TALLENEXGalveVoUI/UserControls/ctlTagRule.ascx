<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlTagRule" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<dxe:ASPxComboBox ID="cmbEntities" runat="server" />
<dxe:ASPxMemo ID="whereClause" runat="server" />
<dxe:ASPxButton ID="btnVerify" runat="server" />
<dxcp:ASPxCallbackPanel ID="previewGridPanel" runat="server" OnCallback="previewGridPanel_Callback">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent1" runat="server">
      <dxwgv:ASPxGridView ID="previewGrid" runat="server" />
      <dxe:ASPxLabel ID="lblValidation" runat="server" />
      <dxe:ASPxButton ID="btnTag" runat="server" />
      <dxe:ASPxButton ID="btnUpdate" runat="server" />
      <dxe:ASPxButton ID="btnCancel" runat="server" />
    </dxp:PanelContent>
  </PanelCollection>
</dxcp:ASPxCallbackPanel>
<dxe:ASPxCheckBox ID="activeCheckBox" runat="server" />
<dxcp:ASPxCallbackPanel ID="tagPanel" runat="server" OnCallback="tagPanel_Callback">
  <PanelCollection>
    <dxp:PanelContent runat="server">
      <dxe:ASPxComboBox ID="cmbTags" runat="server" />
    </dxp:PanelContent>
  </PanelCollection>
</dxcp:ASPxCallbackPanel>

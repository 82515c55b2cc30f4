<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.StorageDetail" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Src="~/UserControls/ctlFolderSelection.ascx" TagPrefix="uc" TagName="ctlFolderSelection" %>
<dxhf:ASPxHiddenField ID="hidValues" runat="server" />
<asp:MultiView ID="storageTypeViews" runat="server">
  <asp:View ID="filesystemView" runat="server">
    <uc:ctlFolderSelection ID="folderBrowser" runat="server" OkCancelButtonVisible="False" />
  </asp:View>
  <asp:View ID="ftpView" runat="server">
    <dxe:ASPxTextBox ID="txtName" runat="server" />
    <dxe:ASPxTextBox ID="txtHost" runat="server" />
    <dxe:ASPxTextBox ID="txtUser" runat="server" />
    <dxe:ASPxTextBox ID="txtPassword" runat="server" />
    <dxe:ASPxTextBox ID="txtFolder" runat="server" />
    <dxe:ASPxTextBox ID="txtPort" runat="server" />
    <dxe:ASPxComboBox ID="cboEncryptionType" runat="server" />
    <dxe:ASPxTextBox ID="txtDecryptionKey" runat="server" />
    <dxe:ASPxComboBox ID="cboMode" runat="server" />
    <dxe:ASPxCheckBox ID="chbUuenCode" runat="server" />
    <dxe:ASPxCheckBox ID="chbZip" runat="server" />
    <dxe:ASPxCheckBox ID="chbUnZipFirst" runat="server" />
    <dxe:ASPxCheckBox ID="chbActivate" runat="server" />
  </asp:View>
  <asp:View ID="databaseView" runat="server">
    <dxcp:ASPxCallbackPanel ID="cbpDBview" runat="server" ClientInstanceName="cbpDBview" OnCallback="cbpDBview_Callback">
      <PanelCollection>
        <dxp:PanelContent ID="PanelContent4" runat="server">
          <dxe:ASPxComboBox ID="cbxDatabaseServerType" runat="server" />
          <dxe:ASPxTextBox ID="txtDatabaseServer" runat="server" />
          <dxe:ASPxTextBox ID="txtDatabaseName" runat="server" />
          <dxe:ASPxTextBox ID="txtTableName" runat="server" />
          <dxe:ASPxCheckBox ID="chkUseIntegrated" runat="server">
            <ClientSideEvents CheckedChanged="function(s,e){cbpDBview.PerformCallback('');}" />
          </dxe:ASPxCheckBox>
          <dxe:ASPxLabel ID="lblLogin" runat="server" />
          <dxe:ASPxTextBox ID="txtDatabaseUserName" runat="server" />
          <dxe:ASPxLabel ID="lblPwd" runat="server" />
          <dxe:ASPxTextBox ID="txtDatabasePassword" runat="server" OnValidation="OnLoginValidation" />
          <dxe:ASPxRadioButtonList ID="rdListReplaceAppend" runat="server" />
        </dxp:PanelContent>
      </PanelCollection>
    </dxcp:ASPxCallbackPanel>
  </asp:View>
</asp:MultiView>

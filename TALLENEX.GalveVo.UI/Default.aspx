<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI._Default" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxLoadingPanel" TagPrefix="dxlp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
  <dxhf:ASPxHiddenField ID="hidControl" runat="server" />
  <dxe:ASPxHyperLink ID="ASPxHyperLink1" runat="server" />
  <dxcb:ASPxCallback ID="cbkDefault" runat="server" />
  <dxpc:ASPxPopupControl ID="popLogin" runat="server" ShowOnPageLoad="True" HeaderText="GalveVo sign-in">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl2" runat="server">
        <asp:Panel ID="pnlLogin" runat="server">
          <dxe:ASPxLabel ID="lblUsername1" runat="server" Text="User name" />
          <dxe:ASPxTextBox ID="tbLogin" runat="server">
            <ValidationSettings ValidationGroup="Login"><RequiredField IsRequired="True" ErrorText="Enter your user name." /></ValidationSettings>
          </dxe:ASPxTextBox>
          <dxe:ASPxLabel ID="lblPass1" runat="server" Text="Password" />
          <dxe:ASPxTextBox ID="tbPassword" runat="server" Password="True">
            <ValidationSettings ValidationGroup="Login"><RequiredField IsRequired="True" ErrorText="Enter your password." /></ValidationSettings>
          </dxe:ASPxTextBox>
          <dxe:ASPxLabel ID="txtMessage" runat="server" />
          <dxe:ASPxButton ID="btnLogin" runat="server" Text="Sign in" ValidationGroup="Login" OnClick="BtnLogin_Click" />
        </asp:Panel>
        <%-- Shown instead of pnlLogin after a sign-in with an expired password (LoadChangePasswordData). --%>
        <asp:Panel ID="pnlChangePassword" runat="server" Visible="False">
          <dxlp:ASPxLoadingPanel ID="fakeLoadingPanel" runat="server" />
          <dxp:ASPxPanel ID="pnlChangePasswordHeader" runat="server">
            <PanelCollection>
              <dxp:PanelContent runat="server">
                <dxe:ASPxLabel ID="lblExpiredTitleTitle" runat="server" />
                <dxe:ASPxLabel ID="lblExpiredMessage" runat="server" />
              </dxp:PanelContent>
            </PanelCollection>
          </dxp:ASPxPanel>
          <dxe:ASPxTextBox ID="txtAciCurrentPassword" runat="server" Password="True" Caption="Current password">
            <ValidationSettings ValidationGroup="ChangePassword" />
          </dxe:ASPxTextBox>
          <dxe:ASPxTextBox ID="txtAciNewPassword" runat="server" Password="True" Caption="New password" OnValidation="PasswordValidation">
            <ValidationSettings ValidationGroup="ChangePassword" />
          </dxe:ASPxTextBox>
          <dxe:ASPxTextBox ID="txtAciConfirmNewPassword" runat="server" Password="True" Caption="Confirm new password" OnValidation="PasswordValidation">
            <ValidationSettings ValidationGroup="ChangePassword" />
          </dxe:ASPxTextBox>
          <dxe:ASPxLabel ID="lblChangePasswordStatus" runat="server" />
          <dxe:ASPxButton ID="btnApplyChangePwd" runat="server" Text="Change password" ValidationGroup="ChangePassword" OnClick="BtnApplyChangePwd_Click" />
          <dxe:ASPxButton ID="btnCloseChangePwd" runat="server" Text="Close" CausesValidation="False" />
        </asp:Panel>
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popChangePassword" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
</form>
</body>
</html>

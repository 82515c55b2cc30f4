<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.pagACInvest" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Src="~/UserControls/ctlSplash.ascx" TagPrefix="uc" TagName="ctlSplash" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server" id="Head1"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
  <dxhf:ASPxHiddenField ID="hidPage" runat="server" />
  <dxm:ASPxMenu ID="menu1" runat="server" />
  <dxm:ASPxMenu ID="logoutMenu" runat="server" />
  <dxcp:ASPxCallbackPanel ID="cbkMain" runat="server" OnCallback="cbkMain_Callback">
    <PanelCollection>
      <dxp:PanelContent runat="server">
        <asp:Panel ID="pnlTop" runat="server" />
        <asp:Panel ID="pnlLeft" runat="server" />
        <asp:Panel ID="pnlMain" runat="server" />
        <asp:Panel ID="pnlRight" runat="server" />
        <asp:Panel ID="pnlBottom" runat="server" />
      </dxp:PanelContent>
    </PanelCollection>
  </dxcp:ASPxCallbackPanel>
  <uc:ctlSplash ID="splashscreen" runat="server" />
  <dxcp:ASPxCallbackPanel ID="cbpChangePassword" runat="server" />
  <dxpc:ASPxPopupControl ID="popChangePassword" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
        <dxe:ASPxTextBox ID="txtAciCurrentPassword" runat="server" />
        <dxe:ASPxTextBox ID="txtAciNewPassword" runat="server" OnValidation="PasswordValidation" />
        <dxe:ASPxTextBox ID="txtAciConfirmNewPassword" runat="server" OnValidation="PasswordValidation" />
        <dxe:ASPxButton ID="btnApplyChangePwd" runat="server" />
        <dxe:ASPxButton ID="btnCloseChangePwd" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popAciMessage" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
        <dxe:ASPxLabel ID="lblAciUserActionMessage" runat="server" />
        <dxe:ASPxButton ID="btnAciMessageClose" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
</form>
</body>
</html>

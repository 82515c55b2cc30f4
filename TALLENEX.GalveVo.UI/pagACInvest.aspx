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
  <%-- A menu item is named after the tab it opens (BuildMenu): the page reads the chosen tab from hidPage["selTab"] on postback.
       A tab that has marked the menu dirty (cpIsDirty: ctlComposition's column rename) saves first through its cbkIsDirtySave. --%>
  <dxm:ASPxMenu ID="menu1" runat="server" ClientInstanceName="mainAppMenu">
    <ClientSideEvents ItemClick="function(s, e) { if (e.item.name) { hidPage.Set('selTab', e.item.name); e.processOnServer = !(s.cpIsDirty && window.cbkIsDirtySave); if (!e.processOnServer) cbkIsDirtySave.PerformCallback(e.item.name); } }" />
  </dxm:ASPxMenu>
  <%-- Change own password opens popChangePassword, whose Apply starts cbkMain's "changePassword"; sign out is cbkMain's "logout". --%>
  <dxm:ASPxMenu ID="logoutMenu" runat="server">
    <Items>
      <dxm:MenuItem Name="changePasswordItem" Text="Change password" />
      <dxm:MenuItem Name="logoutItem" Text="Sign out" />
    </Items>
    <ClientSideEvents ItemClick="function(s, e) { if (e.item.name == 'changePasswordItem') { document.getElementById('popChangePassword').style.display = 'block'; } else if (e.item.name == 'logoutItem') { cbkMain.PerformCallback('logout'); } }" />
  </dxm:ASPxMenu>
  <dxcp:ASPxCallbackPanel ID="cbkMain" runat="server" OnCallback="cbkMain_Callback">
    <PanelCollection>
      <dxp:PanelContent runat="server">
        <asp:Panel ID="pnlTop" runat="server" />
        <asp:Panel ID="pnlLeft" runat="server" />
        <asp:Panel ID="pnlMain" runat="server" />
        <asp:Panel ID="pnlRight" runat="server" />
        <asp:Panel ID="pnlBottom" runat="server" />
        <dxpc:ASPxPopupControl ID="popAciMessage" runat="server" ClientInstanceName="popAciMessage" HeaderText="Change password">
          <ContentCollection>
            <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
              <dxe:ASPxLabel ID="lblAciUserActionMessage" runat="server" />
              <dxe:ASPxButton ID="btnAciMessageClose" runat="server" Text="Close">
                <ClientSideEvents Click="function(s, e) { e.processOnServer = false; document.getElementById(popAciMessage.id).style.display = 'none'; }" />
              </dxe:ASPxButton>
            </dxpc:PopupControlContentControl>
          </ContentCollection>
        </dxpc:ASPxPopupControl>
      </dxp:PanelContent>
    </PanelCollection>
  </dxcp:ASPxCallbackPanel>
  <uc:ctlSplash ID="splashscreen" runat="server" />
  <dxcp:ASPxCallbackPanel ID="cbpChangePassword" runat="server" />
  <dxpc:ASPxPopupControl ID="popChangePassword" runat="server" HeaderText="Change password">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
        <dxe:ASPxTextBox ID="txtAciCurrentPassword" runat="server" Password="True" Caption="Current password" />
        <dxe:ASPxTextBox ID="txtAciNewPassword" runat="server" Password="True" Caption="New password" OnValidation="PasswordValidation" />
        <dxe:ASPxTextBox ID="txtAciConfirmNewPassword" runat="server" Password="True" Caption="Confirm new password" OnValidation="PasswordValidation" />
        <dxe:ASPxButton ID="btnApplyChangePwd" runat="server" Text="Change password">
          <ClientSideEvents Click="function(s, e) { e.processOnServer = false; document.getElementById('popChangePassword').style.display = 'none'; cbkMain.PerformCallback('changePassword'); }" />
        </dxe:ASPxButton>
        <dxe:ASPxButton ID="btnCloseChangePwd" runat="server" Text="Close">
          <ClientSideEvents Click="function(s, e) { e.processOnServer = false; document.getElementById('popChangePassword').style.display = 'none'; }" />
        </dxe:ASPxButton>
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
</form>
</body>
</html>

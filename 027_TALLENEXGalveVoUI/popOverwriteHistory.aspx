<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popOverwriteHistory" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxNavBar" TagPrefix="dxnb" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
  <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
  <dxe:ASPxLabel ID="lblSelectedField" runat="server" />
  <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
  <dxe:ASPxLabel ID="lblValue" runat="server" />
  <dxnb:ASPxNavBar ID="navDetails" runat="server">
    <Groups>
      <dxnb:NavBarGroup Name="Group1" Text="Group1">
        <ContentTemplate>
          <dxwgv:ASPxGridView ID="grdOverwriteHistory" runat="server" />
        </ContentTemplate>
      </dxnb:NavBarGroup>
      <dxnb:NavBarGroup Name="Group2" Text="Group2">
        <ContentTemplate>
          <dxwgv:ASPxGridView ID="grdOverrideHistory" runat="server" />
        </ContentTemplate>
      </dxnb:NavBarGroup>
      <dxnb:NavBarGroup Name="Group3" Text="Group3">
        <ContentTemplate>
          <dxwgv:ASPxGridView ID="grdRuleDetails" runat="server" />
          <dxe:ASPxLabel ID="lblRuleDetails" runat="server" />
          <dxe:ASPxLabel ID="lblRuleType" runat="server" />
        </ContentTemplate>
      </dxnb:NavBarGroup>
    </Groups>
  </dxnb:ASPxNavBar>
</form>
</body>
</html>

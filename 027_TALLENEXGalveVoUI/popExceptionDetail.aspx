<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popExceptionDetail" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxNavBar" TagPrefix="dxnb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
  <asp:ObjectDataSource ID="dsSourceSchemas" runat="server" />
  <asp:ObjectDataSource ID="dsLDMSchema" runat="server" />
  <dxhf:ASPxHiddenField ID="hidControls" runat="server" />
  <dxnb:ASPxNavBar ID="navbarColValueSelectOptions" runat="server">
    <Groups>
      <dxnb:NavBarGroup Name="Group1" Text="Group1">
        <ContentTemplate>
          <dxwtl:ASPxTreeList ID="treSource" runat="server" OnDataBound="tree_DataBound" />
          <dxe:ASPxListBox ID="lstSource" runat="server" OnCallback="lstSource_Callback" />
        </ContentTemplate>
      </dxnb:NavBarGroup>
      <dxnb:NavBarGroup Name="Group2" Text="Group2">
        <ContentTemplate>
          <dxcp:ASPxCallbackPanel ID="cbpLDM" runat="server">
            <PanelCollection>
              <dxp:PanelContent runat="server">
                <dxwtl:ASPxTreeList ID="treLDM" runat="server" OnDataBound="tree_DataBound" />
              </dxp:PanelContent>
            </PanelCollection>
          </dxcp:ASPxCallbackPanel>
          <dxe:ASPxListBox ID="lstDestination" runat="server" OnCallback="lstDestination_Callback" />
        </ContentTemplate>
      </dxnb:NavBarGroup>
    </Groups>
  </dxnb:ASPxNavBar>
  <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
  <dxe:ASPxComboBox ID="cboSeverity" runat="server" />
  <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
  <dxe:ASPxMemo ID="txtMessage" runat="server" />
  <dxe:ASPxLabel ID="ASPxLabel3" runat="server" />
  <dxcp:ASPxCallbackPanel ID="cbpAttRefresh" runat="server" OnCallback="cbpAttRefresh_CallBack">
    <PanelCollection>
      <dxp:PanelContent ID="PanelContent6" runat="server">
        <dxe:ASPxListBox ID="lstAttributes" runat="server" />
        <dxe:ASPxHyperLink ID="hypDeleteAtt" runat="server" />
        <dxe:ASPxButton ID="btn" runat="server" />
      </dxp:PanelContent>
    </PanelCollection>
  </dxcp:ASPxCallbackPanel>
  <dxpc:ASPxPopupControl ID="c_popSelectSchema" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
        <dxe:ASPxListBox ID="lstSelectSchema" runat="server" />
        <asp:ObjectDataSource ID="dsSchema" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
</form>
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popRuleAttributeSelection" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxNavBar" TagPrefix="dxnb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server" id="Head1"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
  <asp:ObjectDataSource ID="dsSourceSchemas" runat="server" />
  <asp:ObjectDataSource ID="dsLDMSchema" runat="server" />
  <asp:ObjectDataSource ID="dsSchema" runat="server" />
  <dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
  <dxhf:ASPxHiddenField ID="hidControls" runat="server" />
  <dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" OnCallback="cbpMain_CallBack">
    <PanelCollection>
      <dxp:PanelContent ID="PanelContent6" runat="server">
        <dxnb:ASPxNavBar ID="navbarColValueSelectOptions" runat="server">
          <Groups>
            <dxnb:NavBarGroup Name="Group1" Text="Group1">
              <ContentTemplate>
                <dxcp:ASPxCallbackPanel ID="cbpLDM" runat="server">
                  <PanelCollection>
                    <dxp:PanelContent runat="server">
                      <dxwtl:ASPxTreeList ID="treLDM" runat="server" OnDataBound="tree_DataBound" />
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
                <dxe:ASPxButtonEdit ID="bedDestination" runat="server" />
                <dxe:ASPxListBox ID="lstDestination" runat="server" OnCallback="lstDestination_Callback" />
              </ContentTemplate>
            </dxnb:NavBarGroup>
            <dxnb:NavBarGroup Name="Group2" Text="Group2">
              <ContentTemplate>
                <dxwtl:ASPxTreeList ID="treSource" runat="server" OnDataBound="tree_DataBound" />
                <dxe:ASPxButtonEdit ID="bedSource" runat="server" />
                <dxe:ASPxListBox ID="lstSource" runat="server" OnCallback="lstSource_Callback" />
              </ContentTemplate>
            </dxnb:NavBarGroup>
            <dxnb:NavBarGroup Name="Group3" Text="Group3" />
            <dxnb:NavBarGroup Name="Group4" Text="Group4" />
            <dxnb:NavBarGroup Name="Group5" Text="Group5">
              <ContentTemplate>
                <dxcp:ASPxCallbackPanel ID="cbpRecentList" runat="server" OnCallback="cbpRecentList_CallBack">
                  <PanelCollection>
                    <dxp:PanelContent runat="server">
                      <dxe:ASPxListBox ID="lstRecentFunctions" runat="server" />
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
              </ContentTemplate>
            </dxnb:NavBarGroup>
          </Groups>
        </dxnb:ASPxNavBar>
        <dxcb:ASPxCallback ID="cbkAddToRecentUsed" runat="server" OnCallback="c_cbkAddToRecentUsed_Callback" />
      </dxp:PanelContent>
    </PanelCollection>
  </dxcp:ASPxCallbackPanel>
  <dxpc:ASPxPopupControl ID="popSelectSchema" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
        <dxe:ASPxListBox ID="lstSelectSchema" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popSelectSchemaAndClose" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
        <dxe:ASPxListBox ID="lstSelectAndCloseSchema" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
</form>
</body>
</html>

<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlFolderSelection" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<dxhf:ASPxHiddenField ID="hidControls" runat="server" />
<dxcp:ASPxCallbackPanel ID="cbpFolder" runat="server" />
<dxe:ASPxTextBox ID="txtSelectedFolder" runat="server" />
<dxwtl:ASPxTreeList ID="treeList" runat="server" OnVirtualModeCreateChildren="treeList_VirtualModeCreateChildren" OnVirtualModeNodeCreating="treeList_VirtualModeNodeCreating" OnCustomJSProperties="treeList_CustomJSProperties">
  <Columns><dxwtl:TreeListDataColumn FieldName="name" Caption="Folder" /></Columns>
  <SettingsBehavior AllowFocusedNode="True" />
</dxwtl:ASPxTreeList>
<dxe:ASPxButton ID="btnUsePath" runat="server" />
<dxe:ASPxButton ID="btnClose" runat="server" />

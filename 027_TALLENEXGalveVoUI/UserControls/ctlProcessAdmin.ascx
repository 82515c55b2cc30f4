<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlProcessAdmin" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<asp:ObjectDataSource ID="ProcessObjDs" runat="server" />
<asp:ObjectDataSource ID="RoleObjDs" runat="server" />
<dxrp:ASPxRoundPanel ID="Rpnl" runat="server" />
<dxcp:ASPxCallbackPanel ID="CbPnl" runat="server" OnCallback="Callback" />
<dxwtl:ASPxTreeList ID="Tl" runat="server" OnHtmlDataCellPrepared="Tl_HtmlDataCellPrepared" OnCustomCallback="Tl_CustomCallback" />
<dxwgv:ASPxGridView ID="RoleGv" runat="server" OnStartRowEditing="RoleGv_StartRowEditing" OnRowUpdated="RoleGv_RowUpdated" OnRowInserted="RoleGv_RowInserted" OnRowDeleted="RoleGv_RowDeleted" OnCustomErrorText="RoleGv_CustomErrorText" />

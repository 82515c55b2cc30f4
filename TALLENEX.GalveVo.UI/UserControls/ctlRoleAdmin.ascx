<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlRoleAdmin" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<dxrp:ASPxRoundPanel ID="Rpnl" runat="server" />
<dxwtl:ASPxTreeList ID="Tl" runat="server" />
<asp:ObjectDataSource ID="ProcessObjDs" runat="server" />

<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlAbout" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
<dxe:ASPxMemo ID="txtBrowser" runat="server" />

<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlSplash" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<dxe:ASPxLabel ID="ASPxLabel10" runat="server" />
<dxe:ASPxLabel ID="lbl1" runat="server" />
<dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
<dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
<dxe:ASPxLabel ID="ASPxLabel3" runat="server" />
<dxe:ASPxLabel ID="ASPxLabel4" runat="server" />
<dxe:ASPxLabel ID="ASPxLabel5" runat="server" />
<dxe:ASPxLabel ID="ASPxLabel9" runat="server" />
<dxe:ASPxLabel ID="ASPxLabel6" runat="server" />
<dxe:ASPxLabel ID="ASPxLabel7" runat="server" />
<dxe:ASPxLabel ID="ASPxLabel8" runat="server" />

<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlGauge" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<dxcp:ASPxCallbackPanel ID="ASPxCallbackPanel1" runat="server" />
<asp:Label ID="lblGaugeTitle" runat="server" />
<dxp:ASPxPanel ID="pnlGauge" runat="server" />
<asp:Label ID="lblGaugeSubTitle" runat="server" />
<dxpc:ASPxPopupControl ID="popSearch" runat="server" />
<dxe:ASPxLabel ID="ASPxLabel1" runat="server" />

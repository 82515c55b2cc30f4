<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.StateToolbar" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="TALLENEX.GalveVo.Presentation.Helpers" Namespace="TALLENEX.GalveVo.Presentation.Helpers.Controls" TagPrefix="ph" %>
<div id="btnContainer" runat="server">
</div>
<ph:Toolbar ID="stateMachineToolbar" runat="server" />
<div id="noteContainer" runat="server">
</div>
<dxe:ASPxTextBox ID="txtNote" runat="server" Caption="Transition note" />
<div id="statusContainer" runat="server">
</div>
<dxe:ASPxLabel ID="lblCurrentStatus" runat="server" />

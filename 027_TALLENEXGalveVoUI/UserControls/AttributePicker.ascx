<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.AttributePicker" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridLookup" TagPrefix="dxgl" %>
<div id="lookupContainer" runat="server">
</div>
<dxgl:ASPxGridLookup ID="attributeLookup" runat="server" OnButtonClick="attributeLookup_ButtonClick" />

<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.AttributePicker" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridLookup" TagPrefix="dxgl" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<div id="lookupContainer" runat="server">
</div>
<dxgl:ASPxGridLookup ID="attributeLookup" runat="server" OnButtonClick="attributeLookup_ButtonClick">
  <Columns>
    <dxwgv:GridViewDataTextColumn FieldName="Id" Visible="False" />
    <dxwgv:GridViewDataTextColumn FieldName="Name" Caption="Name" />
    <dxwgv:GridViewDataTextColumn FieldName="Label" Caption="Attribute" />
  </Columns>
</dxgl:ASPxGridLookup>

<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popException" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
  <dxhf:ASPxHiddenField ID="hidControls" runat="server" />
  <dxrp:ASPxRoundPanel ID="pnlFieldSelection" runat="server">
    <PanelCollection>
      <dxp:PanelContent ID="PanelContent3" runat="server">
        <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
        <dxe:ASPxComboBox ID="cboSeverity" runat="server" />
        <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
        <dxe:ASPxMemo ID="txtText" runat="server" />
        <dxe:ASPxButton ID="cmdClose" runat="server" />
        <dxe:ASPxButton ID="cmdClear" runat="server" />
      </dxp:PanelContent>
    </PanelCollection>
  </dxrp:ASPxRoundPanel>
</form>
</body>
</html>

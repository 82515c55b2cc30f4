<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popColumnSelection" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
  <asp:ObjectDataSource ID="dsColumns" runat="server" OnInserting="dsColumns_Inserting" OnUpdating="dsColumns_Updating" />
  <dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
  <dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" OnCallback="cbpMain_CallBack">
    <PanelCollection>
      <dxp:PanelContent ID="PanelContent2" runat="server">
        <dxwgv:ASPxGridView ID="grdColumnOrder" runat="server" OnCustomCallback="grdColumnOrder_CustomCallback" OnRowValidating="grdColumnOrder_RowValidating" OnInitNewRow="grdColumnOrder_InitNewRow" OnHtmlDataCellPrepared="grdColumnOrder_HtmlDataCellPrepared" />
      </dxp:PanelContent>
    </PanelCollection>
  </dxcp:ASPxCallbackPanel>
</form>
</body>
</html>

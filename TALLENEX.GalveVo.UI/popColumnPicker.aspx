<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popColumnPicker" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxLoadingPanel" TagPrefix="dxlp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server" id="Head1"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
  <asp:ObjectDataSource ID="dsColumns" runat="server" TypeName="TALLENEX.GalveVo.UI.MetadataHelper" SelectMethod="GetAttributesForColumnPicker">
    <SelectParameters><asp:QueryStringParameter Name="selEntityId" QueryStringField="focusid" /></SelectParameters>
  </asp:ObjectDataSource>
  <dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
  <dxcb:ASPxCallback ID="cbkUseColumns" runat="server" ClientInstanceName="cbkUseColumns" OnCallback="cbkUseColumns_Callback">
    <ClientSideEvents CallbackComplete="function(s,e){if(e.result=='-1'){alert('A column is chosen twice.');return;}var p=window.parent;if(p&&p.cbpCompDetail)p.cbpCompDetail.PerformCallback('reloadFromMemory~1');}" />
  </dxcb:ASPxCallback>
  <input type="button" value="Use the ticked columns" onclick="cbkUseColumns.PerformCallback('use~1');" />
  <dxe:ASPxLabel ID="lblMessage" runat="server" />
  <dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" ClientInstanceName="cbpMain" OnCallback="cbpMain_CallBack">
    <PanelCollection>
      <dxp:PanelContent ID="PanelContent2" runat="server">
        <dxlp:ASPxLoadingPanel ID="fakeLoadingPanel" runat="server" />
        <input type="button" value="Select all" onclick="cbpMain.PerformCallback('selectall~1');" />
        <input type="button" value="Clear all" onclick="cbpMain.PerformCallback('clearall~1');" />
        <dxwgv:ASPxGridView ID="grdColumnPicker" runat="server" DataSourceID="dsColumns" KeyFieldName="ObjectId" OnPageIndexChanged="grdColumnPicker_PageIndexChanged">
          <Columns>
            <dxwgv:GridViewCommandColumn ShowSelectCheckbox="true" />
            <dxwgv:GridViewDataTextColumn FieldName="ObjectLabel" Caption="Attribute" />
            <dxwgv:GridViewDataTextColumn FieldName="ObjectFullLabel" Caption="Full name" />
          </Columns>
        </dxwgv:ASPxGridView>
      </dxp:PanelContent>
    </PanelCollection>
  </dxcp:ASPxCallbackPanel>
</form>
</body>
</html>

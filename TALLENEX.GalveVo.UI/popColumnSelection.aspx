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
  <asp:ObjectDataSource ID="dsColumns" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetCVColumns" InsertMethod="AddNewCVColumn" UpdateMethod="UpdateCVColumn" OnInserting="dsColumns_Inserting" OnUpdating="dsColumns_Updating">
    <SelectParameters><asp:QueryStringParameter Name="compID" QueryStringField="cvid" Type="Int32" /></SelectParameters>
    <InsertParameters><asp:Parameter Name="ruleLabel" Type="String" /><asp:Parameter Name="RuleOrder" Type="Int32" /></InsertParameters>
    <UpdateParameters><asp:Parameter Name="compRuleID" Type="Int32" /><asp:Parameter Name="RuleLabel" Type="String" /><asp:Parameter Name="RuleOrder" Type="Int32" /></UpdateParameters>
  </asp:ObjectDataSource>
  <dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
  <dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" ClientInstanceName="cbpMain" OnCallback="cbpMain_CallBack">
    <PanelCollection>
      <dxp:PanelContent ID="PanelContent2" runat="server">
        <input type="button" value="Up" onclick="grdColumnOrder.PerformCallback('up');" />
        <input type="button" value="Down" onclick="grdColumnOrder.PerformCallback('down');" />
        <input type="button" value="Make primary" onclick="grdColumnOrder.PerformCallback('makeprimary');" />
        <input type="button" value="Remove" onclick="cbpMain.PerformCallback('remove~1');" />
        <input type="button" value="Select all" onclick="cbpMain.PerformCallback('selectall~1');" />
        <input type="button" value="Clear all" onclick="cbpMain.PerformCallback('clearall~1');" />
        <dxwgv:ASPxGridView ID="grdColumnOrder" runat="server" ClientInstanceName="grdColumnOrder" DataSourceID="dsColumns" KeyFieldName="RuleOrder" OnCustomCallback="grdColumnOrder_CustomCallback" OnRowValidating="grdColumnOrder_RowValidating" OnInitNewRow="grdColumnOrder_InitNewRow" OnHtmlDataCellPrepared="grdColumnOrder_HtmlDataCellPrepared">
          <Columns>
            <dxwgv:GridViewCommandColumn ShowSelectCheckbox="true" />
            <dxwgv:GridViewDataTextColumn FieldName="RuleOrder" Caption="Order" />
            <dxwgv:GridViewDataTextColumn FieldName="RuleLabel" Caption="Column" />
            <dxwgv:GridViewDataCheckColumn FieldName="IsPartOfRecordName" Caption="Primary" />
          </Columns>
        </dxwgv:ASPxGridView>
      </dxp:PanelContent>
    </PanelCollection>
  </dxcp:ASPxCallbackPanel>
</form>
</body>
</html>

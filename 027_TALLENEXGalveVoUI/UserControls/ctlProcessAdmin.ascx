<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlProcessAdmin" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<asp:ObjectDataSource ID="ProcessObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.App_Classes.UiDataSetTableAdapters.ProcessTableAdapter" SelectMethod="GetData" />
<asp:ObjectDataSource ID="RoleObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.App_Classes.UiDataSetTableAdapters.RoleTableAdapter"
    SelectMethod="GetData" InsertMethod="Insert" UpdateMethod="Update" DeleteMethod="Delete" />
<dxrp:ASPxRoundPanel ID="Rpnl" runat="server" />
<dxcp:ASPxCallbackPanel ID="CbPnl" runat="server" ClientInstanceName="CbPnl" OnCallback="Callback" />
<dxwtl:ASPxTreeList ID="Tl" runat="server" DataSourceID="ProcessObjDs" KeyFieldName="processId" OnHtmlDataCellPrepared="Tl_HtmlDataCellPrepared" OnCustomCallback="Tl_CustomCallback">
  <Columns>
    <dxwtl:TreeListDataColumn FieldName="processdesc" Caption="Process" />
  </Columns>
</dxwtl:ASPxTreeList>
<dxwgv:ASPxGridView ID="RoleGv" runat="server" DataSourceID="RoleObjDs" KeyFieldName="roleid" OnStartRowEditing="RoleGv_StartRowEditing" OnRowUpdated="RoleGv_RowUpdated" OnRowInserted="RoleGv_RowInserted" OnRowDeleted="RoleGv_RowDeleted" OnCustomErrorText="RoleGv_CustomErrorText">
  <Columns>
    <dxwgv:GridViewCommandColumn EditButton-Visible="true" NewButton-Visible="true" DeleteButton-Visible="true" />
    <dxwgv:GridViewDataTextColumn FieldName="rolesdesc" Caption="Role" />
    <dxwgv:GridViewDataTextColumn FieldName="defaulttab" Caption="Default tab" />
    <dxwgv:GridViewDataTextColumn FieldName="roleorder" Caption="Order" />
  </Columns>
</dxwgv:ASPxGridView>

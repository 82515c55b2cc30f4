<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlProcessAdmin" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<asp:ObjectDataSource ID="ProcessObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.App_Classes.UiDataSetTableAdapters.ProcessTableAdapter" SelectMethod="GetData" />
<asp:ObjectDataSource ID="RoleObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.App_Classes.UiDataSetTableAdapters.RoleTableAdapter"
    SelectMethod="GetData" InsertMethod="Insert" UpdateMethod="Update" DeleteMethod="Delete">
  <InsertParameters><asp:Parameter Name="defaulttab" Type="Int32" /><asp:Parameter Name="roleorder" Type="Int32" /></InsertParameters>
  <UpdateParameters><asp:Parameter Name="defaulttab" Type="Int32" /><asp:Parameter Name="roleorder" Type="Int32" /></UpdateParameters>
</asp:ObjectDataSource>
<dxrp:ASPxRoundPanel ID="Rpnl" runat="server" />
<dxcp:ASPxCallbackPanel ID="CbPnl" runat="server" ClientInstanceName="CbPnl" OnCallback="Callback">
  <PanelCollection>
    <dxp:PanelContent runat="server">
      <dxwtl:ASPxTreeList ID="Tl" runat="server" ClientInstanceName="Tl" DataSourceID="ProcessObjDs" KeyFieldName="processId" OnHtmlDataCellPrepared="Tl_HtmlDataCellPrepared" OnCustomCallback="Tl_CustomCallback">
        <Columns>
          <dxwtl:TreeListDataColumn FieldName="processdesc" Caption="Process" />
        </Columns>
      </dxwtl:ASPxTreeList>
    </dxp:PanelContent>
  </PanelCollection>
</dxcp:ASPxCallbackPanel>
<dxwgv:ASPxGridView ID="RoleGv" runat="server" DataSourceID="RoleObjDs" KeyFieldName="roleid" OnStartRowEditing="RoleGv_StartRowEditing" OnRowUpdated="RoleGv_RowUpdated" OnRowInserted="RoleGv_RowInserted" OnRowDeleted="RoleGv_RowDeleted" OnCustomErrorText="RoleGv_CustomErrorText">
  <Columns>
    <dxwgv:GridViewCommandColumn EditButton-Visible="true" NewButton-Visible="true" DeleteButton-Visible="true" />
    <dxwgv:GridViewDataTextColumn FieldName="rolesdesc" Caption="Role" />
    <dxwgv:GridViewDataTextColumn FieldName="defaulttab" Caption="Default tab" />
    <dxwgv:GridViewDataTextColumn FieldName="roleorder" Caption="Order" />
  </Columns>
  <ClientSideEvents EndCallback="function(s,e){if(s.cpRefresh)Tl.PerformCallback('refresh');}" />
</dxwgv:ASPxGridView>

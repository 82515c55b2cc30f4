<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlLookupAdmin" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxUploadControl" TagPrefix="dxuc" %>
<asp:ObjectDataSource ID="SchObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.GuiSchema" SelectMethod="Select" />
<asp:ObjectDataSource ID="LupObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.GuiAttributeLookup" SelectMethod="Select" InsertMethod="Insert" UpdateMethod="Update" DeleteMethod="Delete" OnSelecting="LupObjDs_Selecting" OnInserting="LupObjDs_Inserting" OnDeleting="LupObjDs_Deleting">
  <SelectParameters><asp:Parameter Name="schemaId" Type="Int64" /></SelectParameters>
  <UpdateParameters><asp:Parameter Name="id" Type="Int64" /><asp:Parameter Name="name" /></UpdateParameters>
  <InsertParameters><asp:Parameter Name="name" /></InsertParameters>
  <DeleteParameters><asp:Parameter Name="id" Type="Int64" /></DeleteParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="LupValObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.GuiLookupValue" SelectMethod="Select" InsertMethod="Insert" UpdateMethod="Update" DeleteMethod="Delete">
  <InsertParameters><asp:Parameter Name="attributeLookupId" Type="Int64" /><asp:Parameter Name="code" /><asp:Parameter Name="text" /></InsertParameters>
  <DeleteParameters><asp:Parameter Name="id" Type="Int64" /></DeleteParameters>
  <SelectParameters><asp:Parameter Name="attributeLookupId" Type="Int64" /></SelectParameters>
  <UpdateParameters><asp:Parameter Name="id" Type="Int64" /><asp:Parameter Name="code" /><asp:Parameter Name="text" /></UpdateParameters>
</asp:ObjectDataSource>
<dxrp:ASPxRoundPanel ID="Rpnl" runat="server" HeaderText="Lookups">
  <PanelCollection>
    <dxp:PanelContent runat="server">
      <dxe:ASPxComboBox ID="SchCbo" runat="server" DataSourceID="SchObjDs" TextField="SchemaName" ValueField="SchemaID">
        <ClientSideEvents SelectedIndexChanged="function(s, e) { lkpCbPnl.PerformCallback('SchemaSelected~' + s.GetValue()); }" />
      </dxe:ASPxComboBox>
      <dxcp:ASPxCallbackPanel ID="CbPnl" runat="server" ClientInstanceName="lkpCbPnl" OnCallback="CbPnl_Callback">
        <PanelCollection>
          <dxp:PanelContent runat="server">
            <dxwgv:ASPxGridView ID="Gv" runat="server" DataSourceID="LupObjDs" KeyFieldName="ID" ClientInstanceName="lkpGv" OnStartRowEditing="Gv_StartRowEditing" OnInitNewRow="Gv_InitNewRow" OnRowUpdating="Gv_RowUpdating" OnRowInserting="Gv_RowInserting" OnCustomErrorText="CustomErrorText">
              <SettingsBehavior AllowFocusedRow="true" />
              <SettingsDetail ShowDetailRow="true" />
              <Columns>
                <dxwgv:GridViewCommandColumn NewButton-Visible="true" EditButton-Visible="true" DeleteButton-Visible="true" />
                <dxwgv:GridViewDataTextColumn FieldName="Name" />
                <dxwgv:GridViewDataTextColumn FieldName="AttributesCsv" Caption="Attributes" ReadOnly="true" />
              </Columns>
              <Templates>
                <DetailRow>
                  <dxwgv:ASPxGridView ID="ValGv" runat="server" ClientInstanceName="lkpValGv" DataSourceID="LupValObjDs" KeyFieldName="Id" OnRowValidating="ValGv_RowValidating" OnRowInserting="ValGv_RowInserting" OnRowDeleting="ValGv_RowDeleting" OnBeforePerformDataSelect="ValGv_BeforePerformDataSelect" OnCustomErrorText="CustomErrorText" OnRowUpdating="ValGv_RowUpdating" OnCustomCallback="ValGv_CustomCallback">
                    <Columns>
                      <dxwgv:GridViewCommandColumn NewButton-Visible="true" EditButton-Visible="true" DeleteButton-Visible="true" />
                      <dxwgv:GridViewDataTextColumn FieldName="Code" />
                      <dxwgv:GridViewDataTextColumn FieldName="Text" />
                    </Columns>
                  </dxwgv:ASPxGridView>
                  <dxuc:ASPxUploadControl ID="Upload" runat="server" ShowUploadButton="true" OnFileUploadComplete="Upload_FileUploadComplete">
                    <ClientSideEvents FileUploadComplete="function(s, e) { lkpValGv.PerformCallback('refresh~1'); }" />
                  </dxuc:ASPxUploadControl>
                </DetailRow>
              </Templates>
            </dxwgv:ASPxGridView>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </dxp:PanelContent>
  </PanelCollection>
</dxrp:ASPxRoundPanel>

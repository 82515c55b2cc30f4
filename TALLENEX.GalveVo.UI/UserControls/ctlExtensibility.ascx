<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlExtensibility" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxLoadingPanel" TagPrefix="dxlp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<asp:ObjectDataSource ID="dsSourceSchemasLDM" runat="server" TypeName="TALLENEX.GalveVo.UI.GuiSchema" SelectMethod="SelectLogicalAndSourceSchemas" />
<asp:ObjectDataSource ID="TreeObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.MetadataBinder" SelectMethod="SelectBranchWithoutSchemaAndAttributes" InsertMethod="InsertEntityOrAttributeGroupGroupIntoLdm" UpdateMethod="UpdateEntityOrAttributeGroup" DeleteMethod="DeleteEntityOrAttributeGroup" OnUpdating="TreeObjDs_Updating" OnDeleting="TreeObjDs_Deleting" OnInserting="TreeObjDs_Inserting">
  <SelectParameters><asp:Parameter Name="schema" /></SelectParameters>
  <InsertParameters><asp:Parameter Name="parentId" Type="Int64" /><asp:Parameter Name="text" /><asp:Parameter Name="schemaName" /></InsertParameters>
  <UpdateParameters><asp:Parameter Name="nodeType" /><asp:Parameter Name="id" Type="Int64" /><asp:Parameter Name="text" /></UpdateParameters>
  <DeleteParameters><asp:Parameter Name="nodeType" /><asp:Parameter Name="id" Type="Int64" /></DeleteParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="AtrObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.GuiAttribute" SelectMethod="Select" InsertMethod="Insert" UpdateMethod="Update" DeleteMethod="Delete" OnUpdated="AtrObjDs_Updated">
  <InsertParameters><asp:Parameter Name="attributeGroupId" Type="Int64" /><asp:Parameter Name="dataTypeId" Type="Int64" /><asp:Parameter Name="length" Type="Int64" /><asp:Parameter Name="scale" Type="Int64" /><asp:Parameter Name="precision" Type="Int64" /><asp:Parameter Name="attributeLookupId" Type="Int64" /><asp:Parameter Name="relatedEntityId" Type="Int64" /><asp:Parameter Name="enabled" Type="Boolean" /></InsertParameters>
  <UpdateParameters><asp:Parameter Name="ordinal" Type="Int32" DefaultValue="0" /><asp:Parameter Name="attributeGroupId" Type="Int64" /><asp:Parameter Name="dataTypeId" Type="Int64" /><asp:Parameter Name="length" Type="Int64" /><asp:Parameter Name="scale" Type="Int64" /><asp:Parameter Name="precision" Type="Int64" /><asp:Parameter Name="attributeLookupId" Type="Int64" /><asp:Parameter Name="relatedEntityId" Type="Int64" /><asp:Parameter Name="enabled" Type="Boolean" /></UpdateParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="GrpObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.GuiAttributeGroup" SelectMethod="Select" OnSelecting="GrpObjDs_Selecting">
  <SelectParameters><asp:Parameter Name="ddlObjectManager" Type="Object" /><asp:Parameter Name="entityId" Type="Int64" /></SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="TypObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.GuiDataType" SelectMethod="SelectForExtensibility" />
<asp:ObjectDataSource ID="LupObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.GuiAttributeLookup" SelectMethod="Select">
  <SelectParameters><asp:Parameter Name="schemaName" /></SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="EntObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.GuiEntity" SelectMethod="Select">
  <SelectParameters><asp:Parameter Name="schemaName" /></SelectParameters>
</asp:ObjectDataSource>
<dxrp:ASPxRoundPanel ID="Rpnl" runat="server" HeaderText="Data model">
  <PanelCollection>
    <dxp:PanelContent runat="server">
      <dxcp:ASPxCallbackPanel ID="TlCbPnl" runat="server" ClientInstanceName="extTlCbPnl" OnCallback="TlCbPnl_Callback">
        <PanelCollection>
          <dxp:PanelContent runat="server">
            <dxe:ASPxLabel ID="ASPxLabel24" runat="server" Text="Schema:" />
            <dxe:ASPxComboBox ID="cboSchema" runat="server" DataSourceID="dsSourceSchemasLDM" TextField="SchemaName" ValueField="SchemaName">
              <ClientSideEvents SelectedIndexChanged="function(s, e) { extTlCbPnl.PerformCallback('reload~1'); }" />
            </dxe:ASPxComboBox>
            <dxe:ASPxButton ID="NewEntBtn" runat="server" Text="New entity" AutoPostBack="false">
              <ClientSideEvents Click="function(s, e) { extTlCbPnl.PerformCallback('newEntity~1'); }" />
            </dxe:ASPxButton>
            <dxe:ASPxButton ID="NewGrpBtn" runat="server" Text="New field group" AutoPostBack="false">
              <ClientSideEvents Click="function(s, e) { extTlCbPnl.PerformCallback('newAttributeGroup~1'); }" />
            </dxe:ASPxButton>
            <dxcp:ASPxCallbackPanel ID="cbpLDM" runat="server" />
            <dxwtl:ASPxTreeList ID="Tl" runat="server" ClientInstanceName="extTl" DataSourceID="TreeObjDs" KeyFieldName="Id" ParentFieldName="ParentId" OnCustomErrorText="Tl_CustomErrorText" OnHtmlDataCellPrepared="Tl_HtmlDataCellPrepared" OnInitNewNode="Tl_InitNewNode" OnCellEditorInitialize="Tl_CellEditorInitialize" OnCustomJSProperties="Tl_CustomJSProperties">
              <SettingsBehavior AllowFocusedNode="true" />
              <ClientSideEvents FocusedNodeChanged="function(s, e) { extTlCbPnl.PerformCallback('loadattributes~1'); }" />
              <Columns>
                <dxwtl:TreeListDataColumn FieldName="Text" Caption="Entities and field groups" />
                <dxwtl:TreeListDataColumn FieldName="ContentType" Visible="false" />
              </Columns>
            </dxwtl:ASPxTreeList>
            <dxcp:ASPxCallbackPanel ID="GvCbPnl" runat="server" ClientInstanceName="extGvCbPnl" OnCallback="GvCbPnl_Callback">
              <PanelCollection>
                <dxp:PanelContent runat="server">
                  <dxwgv:ASPxGridView ID="Gv" runat="server" ClientInstanceName="extGv" DataSourceID="AtrObjDs" KeyFieldName="Id" OnCustomErrorText="Gv_CustomErrorText" OnInitNewRow="Gv_InitNewRow" OnCellEditorInitialize="Gv_CellEditorInitialize" OnCommandButtonInitialize="Gv_CommandButtonInitialize" OnHtmlDataCellPrepared="GV_HtmlDataCellPrepared" OnBeforePerformDataSelect="Gv_BeforePerformDataSelect">
                    <Columns>
                      <dxwgv:GridViewCommandColumn ShowSelectCheckbox="true" NewButton-Visible="true" EditButton-Visible="true" DeleteButton-Visible="true" />
                      <dxwgv:GridViewDataTextColumn FieldName="Label" />
                      <dxwgv:GridViewDataComboBoxColumn FieldName="AttributeGroupId" Caption="Field group">
                        <PropertiesComboBox DataSourceID="GrpObjDs" TextField="AttributeGroupLabel" ValueField="AttributeGroupID" />
                      </dxwgv:GridViewDataComboBoxColumn>
                      <dxwgv:GridViewDataComboBoxColumn FieldName="DataTypeId" Caption="Data type">
                        <PropertiesComboBox DataSourceID="TypObjDs" TextField="Name" ValueField="ID" />
                      </dxwgv:GridViewDataComboBoxColumn>
                      <dxwgv:GridViewDataTextColumn FieldName="Length" />
                      <dxwgv:GridViewDataTextColumn FieldName="Scale" />
                      <dxwgv:GridViewDataTextColumn FieldName="Precision" />
                      <dxwgv:GridViewDataComboBoxColumn FieldName="AttributeLookupId" Caption="Lookup">
                        <PropertiesComboBox DataSourceID="LupObjDs" TextField="Name" ValueField="ID" />
                      </dxwgv:GridViewDataComboBoxColumn>
                      <dxwgv:GridViewDataComboBoxColumn FieldName="RelatedEntityId" Caption="Related entity">
                        <PropertiesComboBox DataSourceID="EntObjDs" TextField="EntityLabel" ValueField="EntityID" />
                      </dxwgv:GridViewDataComboBoxColumn>
                      <dxwgv:GridViewDataCheckColumn FieldName="Enabled" />
                    </Columns>
                  </dxwgv:ASPxGridView>
                  <dxe:ASPxButton ID="btnClearRelId" runat="server" Text="Clear related entity" AutoPostBack="false">
                    <ClientSideEvents Click="function(s, e) { extGvCbPnl.PerformCallback('ClearRelatedId'); }" />
                  </dxe:ASPxButton>
                  <dxe:ASPxButton ID="ImportCsvBtn" runat="server" Text="Import CSV" AutoPostBack="false" ClientVisible="false" />
                  <dxe:ASPxButton ID="SaveBtn" runat="server" Text="Save" AutoPostBack="false">
                    <ClientSideEvents Click="function(s, e) { extCb.PerformCallback('Save'); }" />
                  </dxe:ASPxButton>
                  <dxe:ASPxButton ID="CancelBtn" runat="server" Text="Cancel" AutoPostBack="false">
                    <ClientSideEvents Click="function(s, e) { extCb.PerformCallback('Cancel'); }" />
                  </dxe:ASPxButton>
                </dxp:PanelContent>
              </PanelCollection>
            </dxcp:ASPxCallbackPanel>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </dxp:PanelContent>
  </PanelCollection>
</dxrp:ASPxRoundPanel>
<dxcb:ASPxCallback ID="Cb" runat="server" ClientInstanceName="extCb" OnCallback="Cb_Callback">
  <ClientSideEvents CallbackComplete="function(s, e) { if (e.result == '0') { extGvCbPnl.PerformCallback(''); } else { errpopup.Show(); } }" />
</dxcb:ASPxCallback>
<dxlp:ASPxLoadingPanel ID="loadingPanel" runat="server" />
<dxpc:ASPxPopupControl ID="errpopup" runat="server" ClientInstanceName="errpopup" HeaderText="Error">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl7" runat="server">
      <dxe:ASPxLabel ID="errmessage" runat="server" Text="The changes could not be saved." />
      <dxm:ASPxPopupMenu ID="popMenu" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>

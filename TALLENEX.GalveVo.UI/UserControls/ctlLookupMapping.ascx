<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlLookupMapping" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxUploadControl" TagPrefix="dxuc" %>
<asp:ObjectDataSource ID="SchObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.GuiSchema" SelectMethod="Select" />
<asp:ObjectDataSource ID="LupObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.GuiAttributeLookup" SelectMethod="Select" OnSelecting="LupObjDs_Selecting">
  <SelectParameters><asp:Parameter Name="schemaId" Type="Int64" DefaultValue="0" /></SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="LupValObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.GuiLookupMapping" SelectMethod="Select" UpdateMethod="Update" DeleteMethod="DeleteMapping">
  <SelectParameters><asp:Parameter Name="vendorAttributeLookupId" Type="Int64" /></SelectParameters>
  <UpdateParameters><asp:Parameter Name="vendorLookupValueId" Type="Int64" /><asp:Parameter Name="systemLookupValueId" Type="Int64" /></UpdateParameters>
  <DeleteParameters><asp:Parameter Name="vendorLookupValueId" Type="Int64" /></DeleteParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="SysLupObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.GuiAttributeLookup" SelectMethod="SelectFromLdm" />
<asp:ObjectDataSource ID="SysLupValObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.GuiLookupValue" SelectMethod="Select">
  <SelectParameters><asp:Parameter Name="attributeLookupId" Type="Int64" DefaultValue="0" /></SelectParameters>
</asp:ObjectDataSource>
<dxrp:ASPxRoundPanel ID="Rpnl" runat="server" HeaderText="Lookup mapping">
  <PanelCollection>
    <dxp:PanelContent runat="server">
      <dxhf:ASPxHiddenField ID="hLookups" runat="server" />
      <dxe:ASPxComboBox ID="SchCbo" runat="server" DataSourceID="SchObjDs" TextField="SchemaName" ValueField="SchemaID">
        <ClientSideEvents SelectedIndexChanged="function(s, e) { lkmCbPnl.PerformCallback('SchemaSelected~' + s.GetValue()); }" />
      </dxe:ASPxComboBox>
      <dxcp:ASPxCallbackPanel ID="CbPnl" runat="server" ClientInstanceName="lkmCbPnl" OnCallback="CbPnl_Callback">
        <PanelCollection>
          <dxp:PanelContent runat="server">
            <dxwgv:ASPxGridView ID="Gv" runat="server" DataSourceID="LupObjDs" KeyFieldName="ID" OnDetailRowExpandedChanged="Gv_DetailRowExpandedChanged" OnCustomErrorText="CustomErrorText">
              <SettingsDetail ShowDetailRow="true" AllowOnlyOneMasterRowExpanded="true" />
              <Columns>
                <dxwgv:GridViewDataTextColumn FieldName="Name" Caption="Lookup" />
                <dxwgv:GridViewDataTextColumn FieldName="AttributesCsv" Caption="Attributes" />
              </Columns>
              <Templates>
                <DetailRow>
                  <dxcp:ASPxCallbackPanel ID="ValCbPnl" runat="server" ClientInstanceName="lkmValCbPnl" OnCallback="ValCbPnl_Callback">
                    <PanelCollection>
                      <dxp:PanelContent runat="server">
                        <dxe:ASPxComboBox ID="SysLupCbo" runat="server" Caption="System lookup" TextField="Name" ValueField="ID">
                          <ClientSideEvents SelectedIndexChanged="function(s, e) { lkmValCbPnl.PerformCallback('SysLookupSelected~' + s.GetValue()); }" />
                        </dxe:ASPxComboBox>
                        <dxwgv:ASPxGridView ID="ValGv" runat="server" OnStartRowEditing="ValGv_StartRowEditing" OnCustomErrorText="CustomErrorText" OnRowUpdating="ValGv_OnRowUpdating" OnBeforePerformDataSelect="ValGv_BeforePerformDataSelect" OnRowValidating="ValGv_RowValidating" OnRowDeleting="ValGv_RowDeleting">
                          <Columns>
                            <dxwgv:GridViewCommandColumn EditButton-Visible="true" DeleteButton-Visible="true" />
                            <dxwgv:GridViewDataTextColumn FieldName="VendorLookupValueCaption" Caption="Vendor value" EditFormSettings-Visible="False" />
                            <dxwgv:GridViewDataTextColumn FieldName="VendorLookupValueId" Visible="false" ReadOnly="true" EditFormSettings-Visible="True" />
                            <dxwgv:GridViewDataComboBoxColumn FieldName="SystemLookupValueId" Caption="System value">
                              <PropertiesComboBox DataSourceID="SysLupValObjDs" TextField="Caption" ValueField="Id" />
                            </dxwgv:GridViewDataComboBoxColumn>
                          </Columns>
                        </dxwgv:ASPxGridView>
                      </dxp:PanelContent>
                    </PanelCollection>
                  </dxcp:ASPxCallbackPanel>
                </DetailRow>
              </Templates>
            </dxwgv:ASPxGridView>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
      <dxuc:ASPxUploadControl ID="Upload" runat="server" OnFileUploadComplete="Upload_FileUploadComplete" />
    </dxp:PanelContent>
  </PanelCollection>
</dxrp:ASPxRoundPanel>

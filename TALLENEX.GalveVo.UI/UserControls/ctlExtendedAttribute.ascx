<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlExtendedAttribute" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxClasses" TagPrefix="dxw" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTabControl" TagPrefix="dxtc" %>
<dxrp:ASPxRoundPanel ID="AttributeGridViewRoundPanel" runat="server">
  <PanelCollection>
    <dxp:PanelContent runat="server">
      <dxe:ASPxComboBox ID="SchemaCombo" runat="server" Caption="Schema">
        <ClientSideEvents SelectedIndexChanged="function(s, e) { extAttrEntityPanel.PerformCallback(s.GetValue()); }" />
      </dxe:ASPxComboBox>
      <dxcp:ASPxCallbackPanel ID="cbkEntityRefresh" runat="server" ClientInstanceName="extAttrEntityPanel" OnCallback="cbkEntityRefresh_CallBack">
        <PanelCollection>
          <dxp:PanelContent runat="server">
            <dxe:ASPxComboBox ID="EntityCombo" runat="server" Caption="Entity">
              <ClientSideEvents SelectedIndexChanged="function(s, e) { extAttrGroupPanel.PerformCallback(s.GetValue()); }" />
            </dxe:ASPxComboBox>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
      <dxcp:ASPxCallbackPanel ID="cbkAttrGroupRefresh" runat="server" ClientInstanceName="extAttrGroupPanel" OnCallback="cbkAttrGroupRefresh_CallBack">
        <PanelCollection>
          <dxp:PanelContent runat="server">
            <dxe:ASPxComboBox ID="AttrGroupCombo" runat="server" Caption="Field group">
              <ClientSideEvents SelectedIndexChanged="function(s, e) { extAttrGrid.PerformCallback(s.GetValue()); }" />
            </dxe:ASPxComboBox>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
      <dxwgv:ASPxGridView ID="AttributeGridView" runat="server" ClientInstanceName="extAttrGrid" KeyFieldName="AttributeID" OnCustomCallback="AttributeGridView_CustomCallback" OnCommandButtonInitialize="AttributeGridView_CommandButtonInitialize" OnInitNewRow="AttributeGridView_InitNewRow" OnCellEditorInitialize="AttributeGridView_CellEditorInitialize" OnHtmlRowCreated="AttributeGridView_HtmlRowCreated" OnHtmlEditFormCreated="AttributeGridView_HtmlEditFormCreated" OnRowInserted="AttributeGridView_RowInserted" OnRowUpdated="AttributeGridView_RowUpdated" OnHtmlDataCellPrepared="AttributeGridView_HtmlDataCellPrepared">
        <Columns>
          <dxwgv:GridViewCommandColumn NewButton-Visible="true" EditButton-Visible="true" />
          <dxwgv:GridViewDataTextColumn FieldName="AttributeName" Caption="Name" />
          <dxwgv:GridViewDataTextColumn FieldName="AttributeLabel" Caption="Label" />
          <dxwgv:GridViewDataComboBoxColumn Name="DataType" FieldName="DataType" Caption="Data type" />
        </Columns>
        <ClientSideEvents RowDblClick="function(s, e) { extAttrPreviewPopup.Show(); extAttrPreviewPanel.PerformCallback('PreviewIndex=' + e.visibleIndex); }" />
        <Templates>
          <EditForm>
            <dxrp:ASPxRoundPanel ID="rdpEditDetails" runat="server">
              <PanelCollection>
                <dxp:PanelContent runat="server">
                  <dxe:ASPxComboBox ID="cboDataTypes" runat="server" Caption="Data type" />
                  <dxe:ASPxTextBox ID="txtAttributeName" runat="server" Caption="Name" />
                  <dxe:ASPxTextBox ID="txtAttributeLabel" runat="server" Caption="Label" />
                  <dxwgv:ASPxGridViewTemplateReplacement ID="updateButton" runat="server" ReplacementType="EditFormUpdateButton" />
                  <dxwgv:ASPxGridViewTemplateReplacement ID="cancelButton" runat="server" ReplacementType="EditFormCancelButton" />
                </dxp:PanelContent>
              </PanelCollection>
            </dxrp:ASPxRoundPanel>
            <dxtc:ASPxPageControl ID="AttributePageControl" runat="server">
              <TabPages>
                <dxtc:TabPage Name="Tab1" Text="Tab1">
                  <ContentCollection>
                    <dxw:ContentControl runat="server">
                      <dxe:ASPxTextBox ID="NameTextBox" runat="server" />
                      <dxe:ASPxComboBox ID="TypeCombo" runat="server" />
                      <dxe:ASPxCheckBox ID="RequiredCheckBox" runat="server" />
                      <dxe:ASPxCheckBox ID="ExtensionCheckBox" runat="server" />
                    </dxw:ContentControl>
                  </ContentCollection>
                </dxtc:TabPage>
                <dxtc:TabPage Name="Tab2" Text="Tab2">
                  <ContentCollection>
                    <dxw:ContentControl runat="server">
                      <dxe:ASPxComboBox ID="ReferenceTypeCombo" runat="server" />
                      <dxe:ASPxComboBox ID="ReferenceAttributeCombo" runat="server" OnCallback="ReferenceAttributeCombo_Callback" />
                    </dxw:ContentControl>
                  </ContentCollection>
                </dxtc:TabPage>
                <dxtc:TabPage Name="Tab3" Text="Tab3">
                  <ContentCollection>
                    <dxw:ContentControl runat="server">
                      <dxe:ASPxMemo ID="NotesMemo" runat="server" />
                    </dxw:ContentControl>
                  </ContentCollection>
                </dxtc:TabPage>
              </TabPages>
            </dxtc:ASPxPageControl>
          </EditForm>
        </Templates>
      </dxwgv:ASPxGridView>
    </dxp:PanelContent>
  </PanelCollection>
</dxrp:ASPxRoundPanel>
<asp:SqlDataSource ID="AttributeDataSource" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
<asp:SqlDataSource ID="EntityDataSource" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
<asp:SqlDataSource ID="ReferenceAttributeDataSource" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
<asp:SqlDataSource ID="DataTypeDataSource" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
<asp:SqlDataSource ID="ReferenceTypeDataSource" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
<dxpc:ASPxPopupControl ID="AttributePreviewPopupControl" runat="server" ClientInstanceName="extAttrPreviewPopup">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
      <dxcp:ASPxCallbackPanel ID="AttributePreviewCallbackPanel" runat="server" ClientInstanceName="extAttrPreviewPanel" OnCallback="AttributePreviewCallbackPanel_Callback">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent1" runat="server">
            <dxe:ASPxLabel ID="IDLabel" runat="server" />
            <dxe:ASPxLabel ID="NameLabel" runat="server" />
            <dxe:ASPxLabel ID="TypeLabel" runat="server" />
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxe:ASPxComboBox ID="ReferenceEntityCombo" runat="server" OnSelectedIndexChanged="ReferenceEntityCombo_SelectedIndexChanged" />

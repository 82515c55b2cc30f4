<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlTagTypes" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Src="~/UserControls/ctlTagData.ascx" TagPrefix="uc" TagName="ctlTagData" %>
<dxrp:ASPxRoundPanel ID="Rpnl" runat="server">
  <PanelCollection>
    <dxp:PanelContent ID="PnlCn" runat="server">
      <dxrp:ASPxRoundPanel ID="TTRPnl" runat="server">
        <PanelCollection>
          <dxp:PanelContent ID="TTPnlCn" runat="server">
            <dxwgv:ASPxGridView ID="TTGv" runat="server" KeyFieldName="TagTypeId" OnRowUpdating="TTGv_RowUpdating" OnRowDeleting="TTGv_RowDeleting" OnRowInserting="TTGv_RowInserting" OnCommandButtonInitialize="TTGv_CommandButtonInitialize">
              <SettingsDetail ShowDetailRow="true" />
              <Columns>
                <dxwgv:GridViewCommandColumn NewButton-Visible="true" EditButton-Visible="true" DeleteButton-Visible="true" />
                <dxwgv:GridViewDataTextColumn FieldName="TagTypeName" Caption="Tag type" />
                <dxwgv:GridViewDataCheckColumn FieldName="Locked" />
              </Columns>
              <Templates>
                <DetailRow>
                  <dxwgv:ASPxGridView ID="ASPxGridView2" runat="server" KeyFieldName="LookUpId" OnCommandButtonInitialize="ASPxGridView2_CommandButtonInitialize" OnBeforePerformDataSelect="ASPxGridView2_BeforePerformDataSelect" OnRowDeleting="ASPxGridView2_RowDeleting" OnRowInserting="ASPxGridView2_RowInserting" OnRowUpdating="ASPxGridView2_RowUpdating">
                    <Columns>
                      <dxwgv:GridViewCommandColumn NewButton-Visible="true" EditButton-Visible="true" DeleteButton-Visible="true" />
                      <dxwgv:GridViewDataTextColumn FieldName="LookUpValue" Caption="Lookup value" />
                    </Columns>
                  </dxwgv:ASPxGridView>
                </DetailRow>
              </Templates>
            </dxwgv:ASPxGridView>
            <dxrp:ASPxRoundPanel ID="TRPnl" runat="server">
              <PanelCollection>
                <dxp:PanelContent ID="TPnlCn" runat="server">
                  <dxwgv:ASPxGridView ID="TGv" runat="server" OnRowDeleting="TGv_RowDeleting" OnRowInserting="TGv_RowInserting" OnRowUpdating="TGv_RowUpdating">
                    <Columns>
                      <dxwgv:GridViewDataTextColumn FieldName="TagId" />
                      <dxwgv:GridViewDataTextColumn FieldName="Label" />
                      <dxwgv:GridViewDataTextColumn FieldName="TagData" />
                      <dxwgv:GridViewDataComboBoxColumn FieldName="TagTypeId" Caption="Tag type" />
                      <dxwgv:GridViewCommandColumn NewButton-Visible="true" EditButton-Visible="true" DeleteButton-Visible="true" />
                    </Columns>
                    <Templates>
                      <EditForm>
                        <uc:ctlTagData ID="ctlTagDataControl" runat="server" />
                      </EditForm>
                    </Templates>
                  </dxwgv:ASPxGridView>
                </dxp:PanelContent>
              </PanelCollection>
            </dxrp:ASPxRoundPanel>
          </dxp:PanelContent>
        </PanelCollection>
      </dxrp:ASPxRoundPanel>
    </dxp:PanelContent>
  </PanelCollection>
</dxrp:ASPxRoundPanel>

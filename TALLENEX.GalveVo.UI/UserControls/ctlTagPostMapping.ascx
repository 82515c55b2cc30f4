<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlTagPostMapping" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Src="~/UserControls/ctlTagRule.ascx" TagPrefix="uc" TagName="ctlTagRule" %>
<dxrp:ASPxRoundPanel ID="Rpnl" runat="server">
  <PanelCollection>
    <dxp:PanelContent ID="PnlCn" runat="server">
      <dxwgv:ASPxGridView ID="ASPxGridView1" runat="server" ClientInstanceName="tagPostMappingGrid" KeyFieldName="RuleId" OnRowInserting="ASPxGridView1_RowInserting" OnRowUpdating="ASPxGridView1_RowUpdating" OnRowDeleting="ASPxGridView1_RowDeleting" OnCustomCallback="ASPxGridView1_CustomCallback">
        <Columns>
          <dxwgv:GridViewCommandColumn NewButton-Visible="true" EditButton-Visible="true" DeleteButton-Visible="true" />
          <dxwgv:GridViewDataTextColumn FieldName="RuleName" Caption="Tag" />
          <dxwgv:GridViewDataTextColumn FieldName="EntityName" Caption="Entity" />
          <dxwgv:GridViewDataCheckColumn FieldName="IsActive" Caption="Active" />
        </Columns>
        <Templates>
          <EditForm>
            <uc:ctlTagRule ID="ctlTagRuleControl" runat="server" GridClientName="tagPostMappingGrid" CurrentRuleTypeId="33" />
          </EditForm>
        </Templates>
      </dxwgv:ASPxGridView>
    </dxp:PanelContent>
  </PanelCollection>
</dxrp:ASPxRoundPanel>

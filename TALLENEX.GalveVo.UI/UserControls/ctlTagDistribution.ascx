<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlTagDistribution" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Src="~/UserControls/ctlTagRule.ascx" TagPrefix="uc" TagName="ctlTagRule" %>
<dxwgv:ASPxGridView ID="ASPxGridView1" runat="server" ClientInstanceName="tagDistributionGrid" KeyFieldName="RuleId" OnRowInserting="ASPxGridView1_RowInserting" OnRowUpdating="ASPxGridView1_RowUpdating" OnRowDeleting="ASPxGridView1_RowDeleting">
  <Columns>
    <dxwgv:GridViewCommandColumn NewButton-Visible="true" EditButton-Visible="true" DeleteButton-Visible="true" />
    <dxwgv:GridViewDataTextColumn FieldName="RuleName" Caption="Tag" />
    <dxwgv:GridViewDataTextColumn FieldName="EntityName" Caption="Entity" />
    <dxwgv:GridViewDataCheckColumn FieldName="IsActive" Caption="Active" />
  </Columns>
  <Templates>
    <EditForm>
      <uc:ctlTagRule ID="ctlTagRuleControl" runat="server" GridClientName="tagDistributionGrid" CurrentRuleTypeId="37" />
    </EditForm>
  </Templates>
</dxwgv:ASPxGridView>

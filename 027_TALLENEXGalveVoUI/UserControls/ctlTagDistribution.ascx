<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlTagDistribution" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Src="~/UserControls/ctlTagRule.ascx" TagPrefix="uc" TagName="ctlTagRule" %>
<dxwgv:ASPxGridView ID="ASPxGridView1" runat="server" OnRowInserting="ASPxGridView1_RowInserting" OnRowUpdating="ASPxGridView1_RowUpdating" OnRowDeleting="ASPxGridView1_RowDeleting">
  <Templates>
    <EditForm>
      <uc:ctlTagRule ID="ctlTagRuleControl" runat="server" />
    </EditForm>
  </Templates>
</dxwgv:ASPxGridView>

<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlTagPostMapping" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Src="~/UserControls/ctlTagRule.ascx" TagPrefix="uc" TagName="ctlTagRule" %>
<dxrp:ASPxRoundPanel ID="Rpnl" runat="server">
  <PanelCollection>
    <dxp:PanelContent ID="PnlCn" runat="server">
      <dxwgv:ASPxGridView ID="ASPxGridView1" runat="server" OnRowInserting="ASPxGridView1_RowInserting" OnRowUpdating="ASPxGridView1_RowUpdating" OnRowDeleting="ASPxGridView1_RowDeleting" OnCustomCallback="ASPxGridView1_CustomCallback">
        <Templates>
          <EditForm>
            <uc:ctlTagRule ID="ctlTagRuleControl" runat="server" />
          </EditForm>
        </Templates>
      </dxwgv:ASPxGridView>
    </dxp:PanelContent>
  </PanelCollection>
</dxrp:ASPxRoundPanel>

<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlRuleFinder" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<asp:ObjectDataSource ID="dsEntities" runat="server" />
<asp:ObjectDataSource ID="dsScope" runat="server" />
<asp:ObjectDataSource ID="dsRules" runat="server">
  <SelectParameters><asp:Parameter Name="Process" /><asp:Parameter Name="SubProcess" /></SelectParameters>
</asp:ObjectDataSource>
<dxcp:ASPxCallbackPanel ID="cbpFinder" runat="server" OnCallback="cbpFinder_Callback" />
<dxp:ASPxPanel ID="pnlFinder" runat="server">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent1" runat="server">
      <dxp:ASPxPanel ID="pnlSearchFields" runat="server">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent4" runat="server">
            <dxe:ASPxLabel ID="ASPxLabel11" runat="server" />
            <dxe:ASPxTextBox ID="txtName" runat="server" />
            <dxe:ASPxLabel ID="ASPxLabel21" runat="server" />
            <dxe:ASPxTextBox ID="txtRuleId" runat="server" />
            <dxe:ASPxButton ID="menuSearch" runat="server" />
            <dxp:ASPxPanel ID="pnlResults" runat="server">
              <PanelCollection>
                <dxp:PanelContent ID="PanelContent3" runat="server">
                  <dxwgv:ASPxGridView ID="grdRuleList" runat="server" OnCustomCallback="grdRuleList_CustomCallback" />
                </dxp:PanelContent>
              </PanelCollection>
            </dxp:ASPxPanel>
          </dxp:PanelContent>
        </PanelCollection>
      </dxp:ASPxPanel>
    </dxp:PanelContent>
  </PanelCollection>
</dxp:ASPxPanel>

<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlRuleFinder" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<asp:ObjectDataSource ID="dsEntities" runat="server" />
<asp:ObjectDataSource ID="dsScope" runat="server" />
<asp:ObjectDataSource ID="dsRules" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetRules">
  <SelectParameters>
    <asp:Parameter Name="Process" /><asp:Parameter Name="SubProcess" />
    <asp:ControlParameter Name="Name" ControlID="cbpFinder$pnlFinder$pnlSearchFields$txtName" PropertyName="Text" />
    <asp:ControlParameter Name="Id" ControlID="cbpFinder$pnlFinder$pnlSearchFields$txtRuleId" PropertyName="Text" />
    <asp:Parameter Name="Scope" /><asp:Parameter Name="Tags" />
  </SelectParameters>
</asp:ObjectDataSource>
<dxcp:ASPxCallbackPanel ID="cbpFinder" runat="server" ClientInstanceName="cbpRuleFinder" OnCallback="cbpFinder_Callback">
<PanelCollection>
<dxp:PanelContent runat="server">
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
            <dxe:ASPxButton ID="menuSearch" runat="server" Text="Search" AutoPostBack="false">
              <ClientSideEvents Click="function(s,e){cbpRuleFinder.PerformCallback('search~1');}" />
            </dxe:ASPxButton>
            <dxp:ASPxPanel ID="pnlResults" runat="server">
              <PanelCollection>
                <dxp:PanelContent ID="PanelContent3" runat="server">
                  <dxwgv:ASPxGridView ID="grdRuleList" runat="server" DataSourceID="dsRules" KeyFieldName="RuleId" OnCustomCallback="grdRuleList_CustomCallback">
                    <Columns>
                      <dxwgv:GridViewCommandColumn ShowSelectCheckbox="true" />
                      <dxwgv:GridViewDataTextColumn FieldName="RuleId" Caption="Id" />
                      <dxwgv:GridViewDataTextColumn FieldName="RuleLabel" Caption="Rule" />
                      <dxwgv:GridViewDataTextColumn FieldName="RuleDesc" Caption="Description" />
                    </Columns>
                  </dxwgv:ASPxGridView>
                </dxp:PanelContent>
              </PanelCollection>
            </dxp:ASPxPanel>
          </dxp:PanelContent>
        </PanelCollection>
      </dxp:ASPxPanel>
    </dxp:PanelContent>
  </PanelCollection>
</dxp:ASPxPanel>
</dxp:PanelContent>
</PanelCollection>
</dxcp:ASPxCallbackPanel>

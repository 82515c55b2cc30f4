<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlViewHistory" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView.Export" TagPrefix="dxwgv2" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxSplitter" TagPrefix="dxsp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<%-- The schemas and entities that keep history, the entity's attributes, and the history rows of the query the search builds (HistoryHelper). --%>
<asp:ObjectDataSource ID="dsSchemas" runat="server" TypeName="TALLENEX.GalveVo.UI.HistoryHelper" SelectMethod="GetSchemasForHistory" />
<asp:ObjectDataSource ID="EntObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.HistoryHelper" SelectMethod="GetEntitiesForSchema" OnSelecting="EntObjDs_Selecting">
  <SelectParameters><asp:Parameter Name="schemaId" Type="Int64" /></SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="HstObjDs" runat="server" TypeName="TALLENEX.GalveVo.UI.HistoryHelper" SelectMethod="ExecuteQuery">
  <SelectParameters><asp:Parameter Name="query" /></SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="dsEntityAttributes" runat="server" TypeName="TALLENEX.GalveVo.UI.HistoryHelper" SelectMethod="GetAttributesTreeView" OnSelecting="dsEntityAttributes_Selecting">
  <SelectParameters><asp:Parameter Name="entityId" Type="Int64" /></SelectParameters>
</asp:ObjectDataSource>
<dxpc:ASPxPopupControl ID="RulePopup" runat="server" ClientInstanceName="RulePopup">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
      <%-- popupCBP lists the mapping rules of the clicked value and shows the first in ruleDetailsCBP, which shows a rule by id. --%>
      <dxcp:ASPxCallbackPanel ID="popupCBP" runat="server" ClientInstanceName="popupCBP" OnCallback="popupCBP_Callback">
        <PanelCollection>
          <dxp:PanelContent runat="server">
      <%-- A click on a rule's row shows that rule (ruleDetailsCBP ruleId~id, from the rules popupCBP cached). --%>
      <dxwgv:ASPxGridView ID="gvPopUpRules" runat="server">
        <SettingsBehavior AllowSelectByRowClick="True" AllowSelectSingleRowOnly="True" />
        <ClientSideEvents SelectionChanged="function(s,e){ruleDetailsCBP.PerformCallback('ruleId~'+s.GetSelectedKeysOnPage()[0]);}" />
      </dxwgv:ASPxGridView>
      <dxcp:ASPxCallbackPanel ID="ruleDetailsCBP" runat="server" ClientInstanceName="ruleDetailsCBP" OnCallback="ruleDetailsCBP_Callback">
        <PanelCollection>
          <dxp:PanelContent runat="server">
      <dxwgv:ASPxGridView ID="grdRule" runat="server" />
      <dxwgv:ASPxGridView ID="grdRuleEmpty" runat="server" />
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
      <script type="text/javascript">
        // The rule's entries (RuleEntryTemplate) call ruleclick on a right click; the history shows the rule read-only,
        // so an entry's right click changes nothing (its full name is its tooltip).
        function ruleclick(proc, parentId, position, type, subRuleId, text, paramNo, elseDefault, entryPosition, evt) { }
      </script>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="RuleDetailsPopup" runat="server" />
<dxrp:ASPxRoundPanel ID="Rpnl" runat="server">
  <PanelCollection>
    <dxp:PanelContent ID="Pnl1" runat="server">
      <dxsp:ASPxSplitter ID="viewHistorySplitter" runat="server">
        <Panes>
          <dxsp:SplitterPane Name="Pane1">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="Pane1" runat="server">
                <dxcp:ASPxCallbackPanel ID="SrchCbPnl" runat="server" ClientInstanceName="SrchCbPnl" OnCallback="SrchCbPnl_CallBack">
                  <PanelCollection>
                    <dxp:PanelContent ID="Pnl2" runat="server">
                      <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
                      <dxe:ASPxComboBox ID="cboSchema" runat="server" DataSourceID="dsSchemas" ValueField="Id" TextField="Name">
                        <ClientSideEvents SelectedIndexChanged="function(s, e) { SrchCbPnl.PerformCallback('schema'); }" />
                      </dxe:ASPxComboBox>
                      <dxe:ASPxLabel ID="EntLbl" runat="server" />
                      <dxe:ASPxComboBox ID="EntCbo" runat="server" DataSourceID="EntObjDs" ValueField="Id" TextField="Label">
                        <ClientSideEvents SelectedIndexChanged="function(s, e) { SrchCbPnl.PerformCallback('entity'); }" />
                      </dxe:ASPxComboBox>
                      <dxe:ASPxLabel ID="FromLbl" runat="server" />
                      <dxe:ASPxDateEdit ID="FromDtEdit" runat="server" />
                      <dxe:ASPxLabel ID="ASPxLabel3" runat="server" />
                      <dxe:ASPxTimeEdit ID="FromDtTime" runat="server" />
                      <dxe:ASPxLabel ID="ToLbl" runat="server" />
                      <dxe:ASPxDateEdit ID="ToDtEdit" runat="server" />
                      <dxe:ASPxLabel ID="ASPxLabel4" runat="server" />
                      <dxe:ASPxTimeEdit ID="ToDtTime" runat="server" />
                      <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
                      <dxcp:ASPxCallbackPanel ID="cbpEntityAttributes" runat="server" />
                      <dxwtl:ASPxTreeList ID="tvEntityAttributes" runat="server" DataSourceID="dsEntityAttributes" KeyFieldName="Field" ParentFieldName="ParentID">
                        <Columns>
                          <dxwtl:TreeListDataColumn FieldName="FieldLabel" Caption="Attribute" />
                        </Columns>
                        <SettingsSelection Enabled="True" />
                      </dxwtl:ASPxTreeList>
                      <dxe:ASPxButton ID="ClearBtn" runat="server" Text="Clear">
                        <ClientSideEvents Click="function(s, e) { e.processOnServer = false; SrchCbPnl.PerformCallback('cmd~clear'); GvCbPnl.PerformCallback('cmd~clear'); }" />
                      </dxe:ASPxButton>
                      <dxe:ASPxButton ID="ApplyBtn" runat="server" Text="Apply">
                        <ClientSideEvents Click="function(s, e) { e.processOnServer = false; GvCbPnl.PerformCallback('cmd~select'); }" />
                      </dxe:ASPxButton>
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
              </dxsp:SplitterContentControl>
            </ContentCollection>
          </dxsp:SplitterPane>
          <dxsp:SplitterPane Name="Pane2">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="Pane2" runat="server">
                <dxcp:ASPxCallbackPanel ID="GvCbPnl" runat="server" ClientInstanceName="GvCbPnl" OnCallback="GvCbPnl_CallBack">
                  <PanelCollection>
                    <dxp:PanelContent ID="PanelContent1" runat="server">
                      <dxwgv2:ASPxGridViewExporter ID="GvExp" runat="server" GridViewID="Gv" FileName="History" />
                      <dxwgv:ASPxGridView ID="Gv" runat="server" ClientInstanceName="Gv" OnCustomCallback="Gv_CustomCallback" OnHtmlDataCellPrepared="gv_HtmlDataCellPrepared" />
                      <%-- The number of history rows a page of the grid shows (Gv_CustomCallback noRecords). --%>
                      <select onchange="Gv.PerformCallback('noRecords~'+this.value);">
                        <option value="10">10</option>
                        <option value="20">20</option>
                        <option value="50">50</option>
                        <option value="100">100</option>
                      </select>
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
              </dxsp:SplitterContentControl>
            </ContentCollection>
          </dxsp:SplitterPane>
        </Panes>
      </dxsp:ASPxSplitter>
    </dxp:PanelContent>
  </PanelCollection>
</dxrp:ASPxRoundPanel>
<%-- Export of the history rows found (postback: the file downloads). --%>
<dxm:ASPxMenu ID="mnuToolbar" runat="server" OnItemClick="mnuToolbar_ItemClick">
  <Items>
    <dxm:MenuItem Name="ExportToExcel" Text="Export to Excel" />
    <dxm:MenuItem Name="ExportToCSV" Text="Export to CSV" />
  </Items>
</dxm:ASPxMenu>

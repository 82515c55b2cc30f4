<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctl3DVisualization" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxClasses" TagPrefix="dxw" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView.Export" TagPrefix="dxwgv2" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxSplitter" TagPrefix="dxsp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTabControl" TagPrefix="dxtc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<script runat="server">
    // tree_ProcessDragNode is static; an OnProcessDragNode attribute binds its handler as this.<name>, which does not compile, so it is attached here.
    protected override void OnInit(EventArgs e)
    {
        srcTree.ProcessDragNode += tree_ProcessDragNode;
        ldmTree.ProcessDragNode += tree_ProcessDragNode;
        base.OnInit(e);
    }
</script>
<script type="text/javascript">
  // The name box of a tree's new or renamed entry (TreeListImageTextEditCellTemplate): Enter keeps the name where the
  // tree's NodeInserting reads it (hParams txtNewVis) and ends the edit; leaving the box keeps the name.
  function editor_Init(s, e, tree) {
    var i = document.getElementById(s.id + '_I');
    if (i) { i.focus(); i.select(); }
  }
  function editor_KeyPress(s, e, tree) {
    if (e.htmlEvent.keyCode != 13) return;
    e.htmlEvent.preventDefault();
    hParams.Set('txtNewVis', s.GetText());
    tree.UpdateEdit();
  }
  function editor_LostFocus(s, e, tree) {
    hParams.Set('txtNewVis', s.GetText());
  }
  // The add popup's choice: a visualisation of the chosen schema's entity, named in its box (lhsCBP add).
  function AddVisualization() {
    lhsCBP.PerformCallback('add~1|sch~' + cbxPopSchema.GetText() + '|ent~' + lbPopEntity.GetText() + '|name~' + txtPopVisualizationName.GetText());
    popAddSchemaEntity.Hide();
  }
</script>
<dxrp:ASPxRoundPanel ID="rpl3dVisualization" runat="server" />
<dxcb:ASPxCallback ID="cbHelper" runat="server" ClientInstanceName="cbHelper" OnCallback="cbHelper_Callback">
  <ClientSideEvents CallbackComplete="function(s,e){alert(e.result);}" />
</dxcb:ASPxCallback>
<dxhf:ASPxHiddenField ID="hParams" runat="server" ClientInstanceName="hParams" />
<dxcp:ASPxCallbackPanel ID="cbpVisualization" runat="server" OnCallback="cbpVisualization_Callback" />
<dxsp:ASPxSplitter ID="VizSplitter" runat="server">
  <Panes>
    <dxsp:SplitterPane Name="Pane1">
      <ContentCollection>
        <dxsp:SplitterContentControl ID="SplitterContentControl3" runat="server">
          <%-- The visualisations per schema type (the trees); its callbacks add, remove and refresh them. Rename makes the
               focused visualisation's row (level 2) its name box; Enter there ends the edit (the tree's NodeUpdating), and the
               renamed one (the tree's cpUpdateName) opens again, so that Save stores its new name. --%>
          <dxcp:ASPxCallbackPanel ID="lhsCBP" runat="server" ClientInstanceName="lhsCBP" OnCallback="lhsCBP_Callback">
            <PanelCollection>
              <dxp:PanelContent runat="server">
                <dxtc:ASPxPageControl ID="schemaTypeTabs" runat="server">
                  <TabPages>
                    <dxtc:TabPage Name="Tab1" Text="Tab1">
                      <ContentCollection>
                        <dxw:ContentControl ID="sourcesContent" runat="server">
                          <dxe:ASPxButton ID="btnAddSrcEntity" runat="server" Text="Add visualisation" AutoPostBack="False">
                            <ClientSideEvents Click="function(s,e){popAddSchemaEntity.Show();}" />
                          </dxe:ASPxButton>
                          <dxe:ASPxButton ID="btnRenameSrcEntity" runat="server" Text="Rename" AutoPostBack="False">
                            <ClientSideEvents Click="function(s,e){var k=srcTree.GetFocusedNodeKey();if(srcTree.cpData[k]==2)srcTree.StartEdit(k);}" />
                          </dxe:ASPxButton>
                          <dxwtl:ASPxTreeList ID="srcTree" runat="server" ClientInstanceName="srcTree" KeyFieldName="Id" ParentFieldName="ParentId" OnHtmlDataCellPrepared="tree_HtmlDataCellPrepared" OnHtmlRowPrepared="tree_HtmlRowPrepared" OnInitNewNode="tree_InitNewNode" OnNodeInserting="tree_NodeInserting" OnNodeInserted="tree_NodeInserted" OnNodeUpdating="tree_NodeUpdating" OnNodeUpdated="tree_NodeUpdated" OnNodeDeleting="tree_NodeDeleting" OnNodeDeleted="tree_NodeDeleted" OnNodeValidating="tree_NodeValidating" OnCustomNodeSort="tree_CustomNodeSort" OnCustomJSProperties="tree_CustomJSProperties" OnCustomCallback="tree_CustomCallback" >
                            <Columns><dxwtl:TreeListDataColumn FieldName="VisualizationName" Caption="Visualisation" /></Columns>
                            <SettingsBehavior AllowFocusedNode="True" FocusNodeOnExpandButtonClick="False" />
                            <ClientSideEvents FocusedNodeChanged="function(s,e){contentCBP.PerformCallback('load~'+s.GetFocusedNodeKey());}" EndCallback="function(s,e){if(s.cpUpdateName==1)contentCBP.PerformCallback('load~'+s.GetFocusedNodeKey());}" />
                          </dxwtl:ASPxTreeList>
                        </dxw:ContentControl>
                      </ContentCollection>
                    </dxtc:TabPage>
                    <dxtc:TabPage Name="Tab2" Text="Tab2">
                      <ContentCollection>
                        <dxw:ContentControl ID="LDMContent" runat="server">
                          <dxe:ASPxButton ID="btnAddEntity" runat="server" Text="Add visualisation" AutoPostBack="False">
                            <ClientSideEvents Click="function(s,e){popAddSchemaEntity.Show();}" />
                          </dxe:ASPxButton>
                          <dxe:ASPxButton ID="btnRenameEntity" runat="server" Text="Rename" AutoPostBack="False">
                            <ClientSideEvents Click="function(s,e){var k=ldmTree.GetFocusedNodeKey();if(ldmTree.cpData[k]==2)ldmTree.StartEdit(k);}" />
                          </dxe:ASPxButton>
                          <dxwtl:ASPxTreeList ID="ldmTree" runat="server" ClientInstanceName="ldmTree" KeyFieldName="Id" ParentFieldName="ParentId" OnHtmlDataCellPrepared="tree_HtmlDataCellPrepared" OnHtmlRowPrepared="tree_HtmlRowPrepared" OnInitNewNode="tree_InitNewNode" OnNodeInserting="tree_NodeInserting" OnNodeInserted="tree_NodeInserted" OnNodeUpdating="tree_NodeUpdating" OnNodeUpdated="tree_NodeUpdated" OnNodeDeleting="tree_NodeDeleting" OnNodeDeleted="tree_NodeDeleted" OnNodeValidating="tree_NodeValidating" OnCustomNodeSort="tree_CustomNodeSort" OnCustomJSProperties="tree_CustomJSProperties" OnCustomCallback="tree_CustomCallback" >
                            <Columns><dxwtl:TreeListDataColumn FieldName="VisualizationName" Caption="Visualisation" /></Columns>
                            <SettingsBehavior AllowFocusedNode="True" FocusNodeOnExpandButtonClick="False" />
                            <ClientSideEvents FocusedNodeChanged="function(s,e){contentCBP.PerformCallback('load~'+s.GetFocusedNodeKey());}" EndCallback="function(s,e){if(s.cpUpdateName==1)contentCBP.PerformCallback('load~'+s.GetFocusedNodeKey());}" />
                          </dxwtl:ASPxTreeList>
                        </dxw:ContentControl>
                      </ContentCollection>
                    </dxtc:TabPage>
                  </TabPages>
                </dxtc:ASPxPageControl>
              </dxp:PanelContent>
            </PanelCollection>
          </dxcp:ASPxCallbackPanel>
        </dxsp:SplitterContentControl>
      </ContentCollection>
    </dxsp:SplitterPane>
    <dxsp:SplitterPane Name="Pane2">
      <ContentCollection>
        <dxsp:SplitterContentControl ID="SplitterContentControl2" runat="server">
          <%-- The active visualisation's header and views (browse, design, search); its callbacks switch views, load and search. --%>
          <dxcp:ASPxCallbackPanel ID="contentCBP" runat="server" ClientInstanceName="contentCBP" OnCallback="contentCBP_Callback">
            <PanelCollection>
              <dxp:PanelContent runat="server">
                <dxe:ASPxLabel ID="lblVisID" runat="server" />
                <dxe:ASPxLabel ID="lblVisName" runat="server" />
                <dxe:ASPxLabel ID="lblFocusEntity" runat="server" />
                <dxe:ASPxButton ID="btnSave" runat="server" Text="Save" AutoPostBack="False">
                  <ClientSideEvents Click="function(s,e){cbHelper.PerformCallback('Save');}" />
                </dxe:ASPxButton>
                <dxe:ASPxComboBox ID="ddeSwitchViews" runat="server" Caption="View">
                  <ClientSideEvents SelectedIndexChanged="function(s,e){contentCBP.PerformCallback('view~'+s.GetText());}" />
                </dxe:ASPxComboBox>
                <asp:MultiView ID="mView" runat="server">
                  <asp:View ID="browseView" runat="server">
                    <dxrp:ASPxRoundPanel ID="browseFocusEntRP" runat="server">
                      <PanelCollection>
                        <dxp:PanelContent runat="server">
                    <%-- The source chosen gives the focus entity's rows mapped from it (loadFocusEntity); a row clicked is the one whose related rows show. --%>
                    <dxe:ASPxComboBox ID="ddeSwitchSrc" runat="server" ValueType="System.String">
                      <ClientSideEvents SelectedIndexChanged="function(s,e){gvwFocusEntityGrid.PerformCallback('loadFocusEntity~'+s.GetValue());}" />
                    </dxe:ASPxComboBox>
                    <dxwgv2:ASPxGridViewExporter ID="gvwFocusEntityGridExport" runat="server" />
                    <dxwgv:ASPxGridView ID="gvwFocusEntityGrid" runat="server" ClientInstanceName="gvwFocusEntityGrid" OnHtmlRowCreated="grid_HtmlRowCreated" OnHtmlDataCellPrepared="grid_HtmlDataCellPrepared" OnCustomCallback="grid_CustomCallback">
                      <SettingsBehavior AllowFocusedRow="True" />
                    </dxwgv:ASPxGridView>
                        </dxp:PanelContent>
                      </PanelCollection>
                    </dxrp:ASPxRoundPanel>
                    <dxrp:ASPxRoundPanel ID="relEntRP" runat="server">
                      <PanelCollection>
                        <dxp:PanelContent runat="server">
                    <%-- A related entity chosen shows its rows that refer to the focused row (loadRelatedEntity with the row's key). --%>
                    <dxe:ASPxListBox ID="lbxRelEntities" runat="server" ValueField="Id" TextField="Name">
                      <ClientSideEvents SelectedIndexChanged="function(s,e){gvwRelatedEntityGrid.PerformCallback('loadRelatedEntity~'+s.GetText()+'|rowid~'+gvwFocusEntityGrid.GetRowKey(gvwFocusEntityGrid.GetFocusedRowIndex()));}" />
                    </dxe:ASPxListBox>
                    <dxwgv2:ASPxGridViewExporter ID="gvwRelatedEntityGridExport" runat="server" />
                    <dxwgv:ASPxGridView ID="gvwRelatedEntityGrid" runat="server" ClientInstanceName="gvwRelatedEntityGrid" OnHtmlRowCreated="grid_HtmlRowCreated" OnHtmlDataCellPrepared="grid_HtmlDataCellPrepared" OnCustomCallback="grid_CustomCallback" />
                        </dxp:PanelContent>
                      </PanelCollection>
                    </dxrp:ASPxRoundPanel>
                  </asp:View>
                  <asp:View ID="designView" runat="server">
                    <dxcp:ASPxCallbackPanel ID="designViewCBP" runat="server">
                      <PanelCollection>
                        <dxp:PanelContent runat="server">
                    <dxe:ASPxLabel ID="lblDesignFocusEntity" runat="server" />
                    <%-- The focus entity's attributes not chosen yet (grdAttributes, cpEntityName) and the chosen columns (designGrid); the buttons move them. --%>
                    <dxcp:ASPxCallbackPanel ID="designTransferCBP" runat="server" ClientInstanceName="designTransferCBP" OnCallback="designTransferCBP_Callback">
                      <PanelCollection>
                        <dxp:PanelContent runat="server">
                    <dxwgv:ASPxGridView ID="grdAttributes" runat="server" ClientInstanceName="grdAttributes" KeyFieldName="ObjectId" OnCallback="grdAttributes_Callback">
                      <SettingsBehavior AllowSelectByRowClick="True" />
                    </dxwgv:ASPxGridView>
                    <dxe:ASPxButton ID="btnMoveAllItemsToRight" runat="server" Text="&gt;&gt;" AutoPostBack="False">
                      <ClientSideEvents Click="function(s,e){designTransferCBP.PerformCallback('addAll~1|ent~'+grdAttributes.cpEntityName);}" />
                    </dxe:ASPxButton>
                    <dxe:ASPxButton ID="btnMoveSelectedItemsToRight" runat="server" Text="&gt;" AutoPostBack="False">
                      <ClientSideEvents Click="function(s,e){designTransferCBP.PerformCallback('add~1|ent~'+grdAttributes.cpEntityName+'|selected~'+grdAttributes.GetSelectedKeysOnPage().join(','));}" />
                    </dxe:ASPxButton>
                    <dxe:ASPxButton ID="btnMoveSelectedItemsToLeft" runat="server" Text="&lt;" AutoPostBack="False">
                      <ClientSideEvents Click="function(s,e){designTransferCBP.PerformCallback('rem~1|ent~'+grdAttributes.cpEntityName);}" />
                    </dxe:ASPxButton>
                    <dxe:ASPxButton ID="btnMoveAllItemsToLeft" runat="server" Text="&lt;&lt;" AutoPostBack="False">
                      <ClientSideEvents Click="function(s,e){designTransferCBP.PerformCallback('remAll~1|ent~'+grdAttributes.cpEntityName);}" />
                    </dxe:ASPxButton>
                    <dxwgv:ASPxGridView ID="designGrid" runat="server" ClientInstanceName="designGrid" OnHtmlRowCreated="designGrid_HtmlRowCreated">
                      <SettingsBehavior AllowSelectByRowClick="True" />
                    </dxwgv:ASPxGridView>
                        </dxp:PanelContent>
                      </PanelCollection>
                    </dxcp:ASPxCallbackPanel>
                    <dxe:ASPxButton ID="ASPxButton6" runat="server" />
                    <dxe:ASPxButton ID="ASPxButton7" runat="server" />
                    <dxe:ASPxLabel ID="lblDesignRelatedEntity" runat="server" />
                    <%-- A related entity chosen (grdRelatedEntities) shows its attributes and chosen columns; the buttons move them as the focus entity's do. --%>
                    <dxwgv:ASPxGridView ID="grdRelatedEntities" runat="server" ClientInstanceName="grdRelatedEntities" KeyFieldName="ObjectName">
                      <SettingsBehavior AllowSelectByRowClick="True" AllowSelectSingleRowOnly="True" />
                      <ClientSideEvents SelectionChanged="function(s,e){relatedDesignTransferCBP.PerformCallback('loadRelatedEntities~1|ent~'+s.GetSelectedKeysOnPage()[0]);}" />
                    </dxwgv:ASPxGridView>
                    <dxcp:ASPxCallbackPanel ID="relatedDesignTransferCBP" runat="server" ClientInstanceName="relatedDesignTransferCBP" OnCallback="designTransferCBP_Callback">
                      <PanelCollection>
                        <dxp:PanelContent runat="server">
                    <dxwgv:ASPxGridView ID="grdRelatedAttributes" runat="server" ClientInstanceName="grdRelatedAttributes" KeyFieldName="ObjectId">
                      <SettingsBehavior AllowSelectByRowClick="True" />
                    </dxwgv:ASPxGridView>
                    <dxe:ASPxButton ID="btnRelatedMoveAllItemsToRight" runat="server" Text="&gt;&gt;" AutoPostBack="False">
                      <ClientSideEvents Click="function(s,e){relatedDesignTransferCBP.PerformCallback('addAll~1|ent~'+grdRelatedAttributes.cpEntityName);}" />
                    </dxe:ASPxButton>
                    <dxe:ASPxButton ID="btnRelatedMoveSelectedItemsToRight" runat="server" Text="&gt;" AutoPostBack="False">
                      <ClientSideEvents Click="function(s,e){relatedDesignTransferCBP.PerformCallback('add~1|ent~'+grdRelatedAttributes.cpEntityName+'|selected~'+grdRelatedAttributes.GetSelectedKeysOnPage().join(','));}" />
                    </dxe:ASPxButton>
                    <dxe:ASPxButton ID="btnRelatedMoveSelectedItemsToLeft" runat="server" Text="&lt;" AutoPostBack="False">
                      <ClientSideEvents Click="function(s,e){relatedDesignTransferCBP.PerformCallback('rem~1|ent~'+grdRelatedAttributes.cpEntityName);}" />
                    </dxe:ASPxButton>
                    <dxe:ASPxButton ID="btnRelatedMoveAllItemsToLeft" runat="server" Text="&lt;&lt;" AutoPostBack="False">
                      <ClientSideEvents Click="function(s,e){relatedDesignTransferCBP.PerformCallback('remAll~1|ent~'+grdRelatedAttributes.cpEntityName);}" />
                    </dxe:ASPxButton>
                    <dxwgv:ASPxGridView ID="relatedDesignGrid" runat="server" ClientInstanceName="relatedDesignGrid">
                      <SettingsBehavior AllowSelectByRowClick="True" />
                    </dxwgv:ASPxGridView>
                        </dxp:PanelContent>
                      </PanelCollection>
                    </dxcp:ASPxCallbackPanel>
                        </dxp:PanelContent>
                      </PanelCollection>
                    </dxcp:ASPxCallbackPanel>
                  </asp:View>
                  <asp:View ID="searchView" runat="server">
                    <dxrp:ASPxRoundPanel ID="searchRP" runat="server">
                      <PanelCollection>
                        <dxp:PanelContent runat="server">
                    <dxe:ASPxComboBox ID="ddeDefaultSrc" runat="server" ClientInstanceName="ddeDefaultSrc" ValueType="System.String" />
                    <dxwgv:ASPxGridView ID="searchGrid" runat="server" ClientInstanceName="searchGrid" OnCustomButtonCallback="searchGrid_CustomButtonCallback" OnHtmlRowCreated="searchGrid_HtmlRowCreated" OnHtmlDataCellPrepared="searchGrid_HtmlDataCellPrepared" OnAutoFilterCellEditorInitialize="grid_AutoFilterCellEditorInitialize" OnCustomCallback="grid_CustomCallback" />
                    <%-- The search rows' values are posted with the callbacks; Search takes the LDM visualisation's source (ds). --%>
                    <dxe:ASPxButton ID="btnClear" runat="server" Text="Clear" AutoPostBack="False">
                      <ClientSideEvents Click="function(s,e){searchGrid.PerformCallback('clear~1');}" />
                    </dxe:ASPxButton>
                    <dxe:ASPxButton ID="btnAddNewRow" runat="server" Text="Add row" AutoPostBack="False">
                      <ClientSideEvents Click="function(s,e){searchGrid.PerformCallback('addNew~1');}" />
                    </dxe:ASPxButton>
                    <dxe:ASPxButton ID="btnSearch" runat="server" Text="Search" AutoPostBack="False">
                      <ClientSideEvents Click="function(s,e){contentCBP.PerformCallback('search~1|ds~'+(window.ddeDefaultSrc?ddeDefaultSrc.GetValue():''));}" />
                    </dxe:ASPxButton>
                        </dxp:PanelContent>
                      </PanelCollection>
                    </dxrp:ASPxRoundPanel>
                  </asp:View>
                </asp:MultiView>
              </dxp:PanelContent>
            </PanelCollection>
          </dxcp:ASPxCallbackPanel>
        </dxsp:SplitterContentControl>
      </ContentCollection>
    </dxsp:SplitterPane>
  </Panes>
</dxsp:ASPxSplitter>
<dxpc:ASPxPopupControl ID="popAddSchemaEntity" runat="server" ClientInstanceName="popAddSchemaEntity" HeaderText="Add visualisation">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
      <dxe:ASPxComboBox ID="cbxPopSchema" runat="server" ClientInstanceName="cbxPopSchema" ValueField="Id" TextField="Name" Caption="Schema">
        <ClientSideEvents SelectedIndexChanged="function(s,e){lbPopEntity.PerformCallback(s.GetText());}" />
      </dxe:ASPxComboBox>
      <dxe:ASPxListBox ID="lbPopEntity" runat="server" ClientInstanceName="lbPopEntity" ValueField="Id" TextField="Name" Caption="Entity" OnCallback="lbPopEntity_Callback" />
      <dxe:ASPxTextBox ID="txtPopVisualizationName" runat="server" ClientInstanceName="txtPopVisualizationName" Caption="Visualisation name" />
      <dxe:ASPxButton ID="btnPopAdd" runat="server" Text="Add" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){AddVisualization();}" />
      </dxe:ASPxButton>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popAddVisualization" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
      <dxe:ASPxTextBox ID="txtVisualizationName" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="errpopup" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl7" runat="server">
      <dxe:ASPxLabel ID="errmessage" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxm:ASPxMenu ID="FocusEntityToolbar" runat="server" OnItemClick="ToolbarItemClick" />
<dxm:ASPxMenu ID="RelatedEntityToolbar" runat="server" OnItemClick="ToolbarItemClick" />

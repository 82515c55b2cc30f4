<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctl3DSecurityInput" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Data.Linq" TagPrefix="dxdl" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxClasses" TagPrefix="dxw" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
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
  // The add popup's choice: a data input form of the chosen ldm entity, named in its box (lhsCBP add).
  function AddDataInputForm() {
    lhsCBP.PerformCallback('add~1|ent~' + lbPopEntity.GetText() + '|name~' + txtPopVisualizationName.GetText());
    popAddSchemaEntity.Hide();
  }
</script>
<dxrp:ASPxRoundPanel ID="rpl3dVisualization" runat="server" />
<%-- Save's answer shows, and the tree lists the forms again from the store (a saved form now has its id). --%>
<dxcb:ASPxCallback ID="cbHelper" runat="server" ClientInstanceName="cbHelper" OnCallback="cbHelper_Callback">
  <ClientSideEvents CallbackComplete="function(s,e){alert(e.result);ldmTree.PerformCallback('refresh~1');}" />
</dxcb:ASPxCallback>
<%-- Output writes the entered rows to the files of the entities' import definitions; an answer names the files that failed. --%>
<dxcb:ASPxCallback ID="cbError" runat="server" ClientInstanceName="cbError" OnCallback="cbError_Callback">
  <ClientSideEvents CallbackComplete="function(s,e){if(e.result)alert(e.result);}" />
</dxcb:ASPxCallback>
<dxhf:ASPxHiddenField ID="hParams" runat="server" ClientInstanceName="hParams" />
<dxdl:LinqServerModeDataSource ID="ds1" runat="server" />
<dxcp:ASPxCallbackPanel ID="cbpVisualization" runat="server" OnCallback="cbpVisualization_Callback" />
<dxsp:ASPxSplitter ID="securityInputSplitter" runat="server">
  <Panes>
    <dxsp:SplitterPane Name="Pane1">
      <ContentCollection>
        <dxsp:SplitterContentControl ID="SplitterContentControl3" runat="server">
          <%-- A form added (the tree's cpUpdateMode 1) is the active form, focused in the tree: the content shows it. --%>
          <dxcp:ASPxCallbackPanel ID="lhsCBP" runat="server" ClientInstanceName="lhsCBP" OnCallback="lhsCBP_Callback">
            <ClientSideEvents EndCallback="function(s,e){if(ldmTree.cpUpdateMode==1)contentCBP.PerformCallback('load~'+ldmTree.GetFocusedNodeKey());}" />
            <PanelCollection>
              <dxp:PanelContent runat="server">
          <dxtc:ASPxPageControl ID="schemaTypeTabs" runat="server">
            <TabPages>
              <dxtc:TabPage Name="Tab1" Text="Tab1">
                <ContentCollection>
                  <dxw:ContentControl ID="LDMContent" runat="server">
                    <dxe:ASPxButton ID="btnAddEntity" runat="server" Text="Add data input form" AutoPostBack="False">
                      <ClientSideEvents Click="function(s,e){popAddSchemaEntity.Show();}" />
                    </dxe:ASPxButton>
                    <%-- Rename: the focused form's row (level 2) becomes its name box; Enter there ends the edit (the tree's NodeUpdating). --%>
                    <dxe:ASPxButton ID="btnRenameEntity" runat="server" Text="Rename" AutoPostBack="False">
                      <ClientSideEvents Click="function(s,e){var k=ldmTree.GetFocusedNodeKey();if(ldmTree.cpData[k]==2)ldmTree.StartEdit(k);}" />
                    </dxe:ASPxButton>
                    <dxwtl:ASPxTreeList ID="ldmTree" runat="server" ClientInstanceName="ldmTree" KeyFieldName="Id" ParentFieldName="ParentId" AutoGenerateColumns="False" EnableCallBacks="False" OnHtmlDataCellPrepared="tree_HtmlDataCellPrepared" OnHtmlRowPrepared="tree_HtmlRowPrepared" OnInitNewNode="tree_InitNewNode" OnNodeInserting="tree_NodeInserting" OnNodeInserted="tree_NodeInserted" OnNodeUpdating="tree_NodeUpdating" OnNodeUpdated="tree_NodeUpdated" OnNodeDeleting="tree_NodeDeleting" OnNodeDeleted="tree_NodeDeleted" OnNodeValidating="tree_NodeValidating" OnCustomNodeSort="tree_CustomNodeSort" OnCustomJSProperties="tree_CustomJSProperties" OnCustomCallback="tree_CustomCallback" OnCustomDataCallback="tree_CustomDataCallback">
                      <Columns>
                        <dxwtl:TreeListDataColumn FieldName="VisualizationName" Caption="Data Input Forms" />
                      </Columns>
                      <SettingsBehavior AllowFocusedNode="True" FocusNodeOnExpandButtonClick="False" />
                      <%-- A form's row (level 2 in the tree's cpData) opens it; an entity's row has no form to open. A form renamed (the
                           tree's cpUpdateMode 1, not a new one) opens again, so that Save stores its new name. --%>
                      <ClientSideEvents FocusedNodeChanged="function(s,e){var k=s.GetFocusedNodeKey();if(s.cpData[k]==2)contentCBP.PerformCallback('load~'+k);}" EndCallback="function(s,e){if(s.cpUpdateMode==1&&!s.cpNewNode)contentCBP.PerformCallback('load~'+s.GetFocusedNodeKey());}" />
                    </dxwtl:ASPxTreeList>
                  </dxw:ContentControl>
                </ContentCollection>
              </dxtc:TabPage>
            </TabPages>
          </dxtc:ASPxPageControl>
          <%-- The add's refusal (a name the entity's forms have already, or none). --%>
          <dxpc:ASPxPopupControl ID="popTreeMessage" runat="server">
            <ContentCollection>
              <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
                <dxe:ASPxLabel ID="treeMessage" runat="server" />
                <dxe:ASPxButton ID="ASPxButton8" runat="server" />
              </dxpc:PopupControlContentControl>
            </ContentCollection>
          </dxpc:ASPxPopupControl>
              </dxp:PanelContent>
            </PanelCollection>
          </dxcp:ASPxCallbackPanel>
        </dxsp:SplitterContentControl>
      </ContentCollection>
    </dxsp:SplitterPane>
    <dxsp:SplitterPane Name="Pane2">
      <ContentCollection>
        <dxsp:SplitterContentControl ID="SplitterContentControl2" runat="server">
          <%-- The active form's header and views (design, data entry); its callbacks load a form and switch views. --%>
          <dxcp:ASPxCallbackPanel ID="contentCBP" runat="server" ClientInstanceName="contentCBP" OnCallback="contentCBP_Callback">
            <PanelCollection>
              <dxp:PanelContent runat="server">
          <dxe:ASPxLabel ID="lblVisID" runat="server" />
          <dxe:ASPxLabel ID="lblVisName" runat="server" />
          <dxe:ASPxLabel ID="lblFocusEntity" runat="server" />
          <dxe:ASPxHyperLink ID="lnkInputView" runat="server" Text="Data Entry">
            <ClientSideEvents Click="function(s,e){contentCBP.PerformCallback('view~DataEntry');}" />
          </dxe:ASPxHyperLink>
          <div id="lnkSeparator" runat="server">
          </div>
          <dxe:ASPxHyperLink ID="lnkDesignView" runat="server" Text="Design">
            <ClientSideEvents Click="function(s,e){contentCBP.PerformCallback('view~Design');}" />
          </dxe:ASPxHyperLink>
          <dxe:ASPxButton ID="btnSave" runat="server" Text="Save" AutoPostBack="False">
            <ClientSideEvents Click="function(s,e){cbHelper.PerformCallback('Save');}" />
          </dxe:ASPxButton>
          <dxe:ASPxButton ID="btnOutput" runat="server" Text="Output" AutoPostBack="False">
            <ClientSideEvents Click="function(s,e){cbError.PerformCallback('SaveFiles');}" />
          </dxe:ASPxButton>
          <asp:MultiView ID="mView" runat="server">
            <asp:View ID="designView" runat="server">
              <dxcp:ASPxCallbackPanel ID="designViewCBP" runat="server">
                <PanelCollection>
                  <dxp:PanelContent runat="server">
              <dxe:ASPxLabel ID="lblDesignFocusEntity" runat="server" />
              <%-- The focus entity's attributes not chosen yet (grdAttributes, cpEntityName), the chosen columns (designGrid) and its import definition; the buttons move them. --%>
              <dxcp:ASPxCallbackPanel ID="designTransferCBP" runat="server" ClientInstanceName="designTransferCBP" OnCallback="DesignTransferCbpCallback">
                <PanelCollection>
                  <dxp:PanelContent runat="server">
              <dxwgv:ASPxGridView ID="grdAttributes" runat="server" ClientInstanceName="grdAttributes" KeyFieldName="ObjectId">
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
              <dxe:ASPxComboBox ID="cbxFocusEntFid" runat="server" ClientInstanceName="cbxFocusEntFid" ValueField="Id" TextField="Name" Caption="Import definition">
                <ClientSideEvents SelectedIndexChanged="function(s,e){designTransferCBP.PerformCallback('fidChange~'+s.GetValue()+'|ent~'+s.cpEntityName);}" />
              </dxe:ASPxComboBox>
                  </dxp:PanelContent>
                </PanelCollection>
              </dxcp:ASPxCallbackPanel>
              <dxe:ASPxLabel ID="lblDesignRelatedEntity" runat="server" />
              <%-- A related entity chosen (grdRelatedEntities) shows its attributes, chosen columns and import definition; the buttons move them as the focus entity's do. --%>
              <dxwgv:ASPxGridView ID="grdRelatedEntities" runat="server" ClientInstanceName="grdRelatedEntities" KeyFieldName="ObjectName">
                <SettingsBehavior AllowSelectByRowClick="True" AllowSelectSingleRowOnly="True" />
                <ClientSideEvents SelectionChanged="function(s,e){relatedDesignTransferCBP.PerformCallback('fidSet~'+s.GetSelectedKeysOnPage()[0]);}" />
              </dxwgv:ASPxGridView>
              <dxcp:ASPxCallbackPanel ID="relatedDesignTransferCBP" runat="server" ClientInstanceName="relatedDesignTransferCBP" OnCallback="DesignTransferCbpCallback">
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
              <dxe:ASPxComboBox ID="cbxRelatedEntFid" runat="server" ClientInstanceName="cbxRelatedEntFid" ValueField="Id" TextField="Name" Caption="Import definition" OnCallback="cbxRelatedEntFid_Callback">
                <ClientSideEvents SelectedIndexChanged="function(s,e){relatedDesignTransferCBP.PerformCallback('fidChange~'+s.GetValue()+'|ent~'+grdRelatedEntities.GetSelectedKeysOnPage()[0]);}" />
              </dxe:ASPxComboBox>
                  </dxp:PanelContent>
                </PanelCollection>
              </dxcp:ASPxCallbackPanel>
                  </dxp:PanelContent>
                </PanelCollection>
              </dxcp:ASPxCallbackPanel>
            </asp:View>
            <asp:View ID="dataEntryView" runat="server">
              <%-- The rows typed in a grid are posted with its callbacks: Add row keeps them and adds one, Clear drops the entity's rows. --%>
              <dxrp:ASPxRoundPanel ID="dataEntryViewRP" runat="server">
                <PanelCollection>
                  <dxp:PanelContent runat="server">
              <dxwgv:ASPxGridView ID="focusInputGrid" runat="server" ClientInstanceName="focusInputGrid" OnCustomCallback="InputGrid_CustomCallback" OnCustomButtonCallback="InputGrid_CustomButtonCallback" OnHtmlDataCellPrepared="InputGrid_HtmlDataCellPrepared" OnAutoFilterCellEditorInitialize="grid_AutoFilterCellEditorInitialize" />
              <dxe:ASPxButton ID="btnClear" runat="server" Text="Clear" AutoPostBack="False">
                <ClientSideEvents Click="function(s,e){focusInputGrid.PerformCallback('clear~');}" />
              </dxe:ASPxButton>
              <dxe:ASPxButton ID="ASPxButton6" runat="server" Text="Add row" AutoPostBack="False">
                <ClientSideEvents Click="function(s,e){focusInputGrid.PerformCallback('addNew~');}" />
              </dxe:ASPxButton>
                  </dxp:PanelContent>
                </PanelCollection>
              </dxrp:ASPxRoundPanel>
              <%-- A related entity chosen in the list loads its rows (loadRelatedEntity); the buttons act on that entity. --%>
              <dxrp:ASPxRoundPanel ID="relEntRP" runat="server">
                <PanelCollection>
                  <dxp:PanelContent runat="server">
              <dxe:ASPxListBox ID="lbxRelEntities" runat="server" ClientInstanceName="lbxRelEntities" ValueField="Id" TextField="Name">
                <ClientSideEvents SelectedIndexChanged="function(s,e){relatedEntityGrid.PerformCallback('loadRelatedEntity~'+s.GetText());}" />
              </dxe:ASPxListBox>
              <dxwgv:ASPxGridView ID="relatedEntityGrid" runat="server" ClientInstanceName="relatedEntityGrid" OnCustomCallback="InputGrid_CustomCallback" OnCustomButtonCallback="InputGrid_CustomButtonCallback" OnHtmlDataCellPrepared="InputGrid_HtmlDataCellPrepared" OnAutoFilterCellEditorInitialize="grid_AutoFilterCellEditorInitialize" />
              <dxe:ASPxButton ID="ASPxButton4" runat="server" Text="Clear" AutoPostBack="False">
                <ClientSideEvents Click="function(s,e){relatedEntityGrid.PerformCallback('clear~'+lbxRelEntities.GetText());}" />
              </dxe:ASPxButton>
              <dxe:ASPxButton ID="ASPxButton7" runat="server" Text="Add row" AutoPostBack="False">
                <ClientSideEvents Click="function(s,e){relatedEntityGrid.PerformCallback('addNew~'+lbxRelEntities.GetText());}" />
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
<dxpc:ASPxPopupControl ID="popAddSchemaEntity" runat="server" ClientInstanceName="popAddSchemaEntity" HeaderText="Add data input form">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
      <dxe:ASPxComboBox ID="cbxPopSchema" runat="server" ClientInstanceName="cbxPopSchema" Caption="Schema">
        <Items><dxe:ListEditItem Text="LDM" Value="ldm" /></Items>
        <ClientSideEvents SelectedIndexChanged="function(s,e){lbPopEntity.PerformCallback(s.GetValue());}" />
      </dxe:ASPxComboBox>
      <dxe:ASPxListBox ID="lbPopEntity" runat="server" ClientInstanceName="lbPopEntity" ValueField="Id" TextField="Name" Caption="Entity" OnCallback="lbPopEntity_Callback" />
      <dxe:ASPxTextBox ID="txtPopVisualizationName" runat="server" ClientInstanceName="txtPopVisualizationName" Caption="Data input form name" />
      <dxe:ASPxButton ID="btnPopAdd" runat="server" Text="Add" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){AddDataInputForm();}" />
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

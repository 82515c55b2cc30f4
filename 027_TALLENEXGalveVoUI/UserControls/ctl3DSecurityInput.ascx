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
<dxrp:ASPxRoundPanel ID="rpl3dVisualization" runat="server" />
<dxcb:ASPxCallback ID="cbHelper" runat="server" OnCallback="cbHelper_Callback" />
<dxcb:ASPxCallback ID="cbError" runat="server" OnCallback="cbError_Callback" />
<dxhf:ASPxHiddenField ID="hParams" runat="server" />
<dxdl:LinqServerModeDataSource ID="ds1" runat="server" />
<dxcp:ASPxCallbackPanel ID="cbpVisualization" runat="server" OnCallback="cbpVisualization_Callback" />
<dxsp:ASPxSplitter ID="securityInputSplitter" runat="server">
  <Panes>
    <dxsp:SplitterPane Name="Pane1">
      <ContentCollection>
        <dxsp:SplitterContentControl ID="SplitterContentControl3" runat="server">
          <dxcp:ASPxCallbackPanel ID="lhsCBP" runat="server" OnCallback="lhsCBP_Callback" />
          <dxtc:ASPxPageControl ID="schemaTypeTabs" runat="server">
            <TabPages>
              <dxtc:TabPage Name="Tab1" Text="Tab1">
                <ContentCollection>
                  <dxw:ContentControl ID="LDMContent" runat="server">
                    <dxe:ASPxButton ID="btnAddEntity" runat="server" />
                    <dxwtl:ASPxTreeList ID="ldmTree" runat="server" ClientInstanceName="ldmTree" KeyFieldName="Id" ParentFieldName="ParentId" AutoGenerateColumns="False" EnableCallBacks="False" OnHtmlDataCellPrepared="tree_HtmlDataCellPrepared" OnHtmlRowPrepared="tree_HtmlRowPrepared" OnInitNewNode="tree_InitNewNode" OnNodeInserting="tree_NodeInserting" OnNodeInserted="tree_NodeInserted" OnNodeUpdating="tree_NodeUpdating" OnNodeUpdated="tree_NodeUpdated" OnNodeDeleting="tree_NodeDeleting" OnNodeDeleted="tree_NodeDeleted" OnNodeValidating="tree_NodeValidating" OnCustomNodeSort="tree_CustomNodeSort" OnCustomJSProperties="tree_CustomJSProperties" OnCustomCallback="tree_CustomCallback" OnCustomDataCallback="tree_CustomDataCallback">
                      <Columns>
                        <dxwtl:TreeListDataColumn FieldName="VisualizationName" Caption="Data Input Forms" />
                      </Columns>
                    </dxwtl:ASPxTreeList>
                  </dxw:ContentControl>
                </ContentCollection>
              </dxtc:TabPage>
            </TabPages>
          </dxtc:ASPxPageControl>
        </dxsp:SplitterContentControl>
      </ContentCollection>
    </dxsp:SplitterPane>
    <dxsp:SplitterPane Name="Pane2">
      <ContentCollection>
        <dxsp:SplitterContentControl ID="SplitterContentControl2" runat="server">
          <dxcp:ASPxCallbackPanel ID="contentCBP" runat="server" OnCallback="contentCBP_Callback" />
          <dxe:ASPxLabel ID="lblVisID" runat="server" />
          <dxe:ASPxLabel ID="lblVisName" runat="server" />
          <dxe:ASPxLabel ID="lblFocusEntity" runat="server" />
          <dxe:ASPxHyperLink ID="lnkInputView" runat="server" />
          <div id="lnkSeparator" runat="server">
          </div>
          <dxe:ASPxHyperLink ID="lnkDesignView" runat="server" />
          <dxe:ASPxButton ID="btnSave" runat="server" />
          <dxe:ASPxButton ID="btnOutput" runat="server" />
          <asp:MultiView ID="mView" runat="server">
            <asp:View ID="designView" runat="server">
              <dxcp:ASPxCallbackPanel ID="designViewCBP" runat="server">
                <PanelCollection>
                  <dxp:PanelContent runat="server">
              <dxe:ASPxLabel ID="lblDesignFocusEntity" runat="server" />
              <dxcp:ASPxCallbackPanel ID="designTransferCBP" runat="server" OnCallback="DesignTransferCbpCallback" />
              <dxwgv:ASPxGridView ID="grdAttributes" runat="server" />
              <dxe:ASPxButton ID="btnMoveAllItemsToRight" runat="server" />
              <dxe:ASPxButton ID="btnMoveSelectedItemsToRight" runat="server" />
              <dxe:ASPxButton ID="btnMoveSelectedItemsToLeft" runat="server" />
              <dxe:ASPxButton ID="btnMoveAllItemsToLeft" runat="server" />
              <dxwgv:ASPxGridView ID="designGrid" runat="server" OnHtmlRowCreated="designGrid_HtmlRowCreated" />
              <dxe:ASPxComboBox ID="cbxFocusEntFid" runat="server" />
              <dxe:ASPxLabel ID="lblDesignRelatedEntity" runat="server" />
              <dxcp:ASPxCallbackPanel ID="relatedDesignTransferCBP" runat="server" />
              <dxwgv:ASPxGridView ID="grdRelatedEntities" runat="server" />
              <dxwgv:ASPxGridView ID="grdRelatedAttributes" runat="server" />
              <dxe:ASPxButton ID="btnRelatedMoveAllItemsToRight" runat="server" />
              <dxe:ASPxButton ID="btnRelatedMoveSelectedItemsToRight" runat="server" />
              <dxe:ASPxButton ID="btnRelatedMoveSelectedItemsToLeft" runat="server" />
              <dxe:ASPxButton ID="btnRelatedMoveAllItemsToLeft" runat="server" />
              <dxwgv:ASPxGridView ID="relatedDesignGrid" runat="server" />
              <dxe:ASPxComboBox ID="cbxRelatedEntFid" runat="server" OnCallback="cbxRelatedEntFid_Callback" />
                  </dxp:PanelContent>
                </PanelCollection>
              </dxcp:ASPxCallbackPanel>
            </asp:View>
            <asp:View ID="dataEntryView" runat="server">
              <dxrp:ASPxRoundPanel ID="dataEntryViewRP" runat="server">
                <PanelCollection>
                  <dxp:PanelContent runat="server">
              <dxwgv:ASPxGridView ID="focusInputGrid" runat="server" OnAutoFilterCellEditorInitialize="grid_AutoFilterCellEditorInitialize" />
              <dxe:ASPxButton ID="btnClear" runat="server" />
              <dxe:ASPxButton ID="ASPxButton6" runat="server" />
                  </dxp:PanelContent>
                </PanelCollection>
              </dxrp:ASPxRoundPanel>
              <dxrp:ASPxRoundPanel ID="relEntRP" runat="server">
                <PanelCollection>
                  <dxp:PanelContent runat="server">
              <dxe:ASPxListBox ID="lbxRelEntities" runat="server" />
              <dxwgv:ASPxGridView ID="relatedEntityGrid" runat="server" OnAutoFilterCellEditorInitialize="grid_AutoFilterCellEditorInitialize" />
              <dxe:ASPxButton ID="ASPxButton4" runat="server" />
              <dxe:ASPxButton ID="ASPxButton7" runat="server" />
                  </dxp:PanelContent>
                </PanelCollection>
              </dxrp:ASPxRoundPanel>
            </asp:View>
          </asp:MultiView>
        </dxsp:SplitterContentControl>
      </ContentCollection>
    </dxsp:SplitterPane>
  </Panes>
</dxsp:ASPxSplitter>
<dxpc:ASPxPopupControl ID="popTreeMessage" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
      <dxe:ASPxLabel ID="treeMessage" runat="server" />
      <dxe:ASPxButton ID="ASPxButton8" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popAddSchemaEntity" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
      <dxe:ASPxComboBox ID="cbxPopSchema" runat="server" />
      <dxe:ASPxListBox ID="lbPopEntity" runat="server" OnCallback="lbPopEntity_Callback" />
      <dxe:ASPxTextBox ID="txtPopVisualizationName" runat="server" />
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
<dxwgv:ASPxGridView ID="InputGrid" runat="server" OnCustomCallback="InputGrid_CustomCallback" OnCustomButtonCallback="InputGrid_CustomButtonCallback" OnHtmlDataCellPrepared="InputGrid_HtmlDataCellPrepared" />

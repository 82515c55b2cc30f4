<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlVisualisation" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridLookup" TagPrefix="dxgl" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView.Export" TagPrefix="dxwgv2" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxSplitter" TagPrefix="dxsp" %>
<script type="text/javascript">
  // A result cell's mouse down (gvwVisualisation_HtmlDataCellPrepared): a right click focuses the cell's row, whose
  // history cbpVizHistoryLoad reads, and opens the cell's menu (popMenu) for that cell.
  var vizCell = null;
  function VIZOnCellClick(value, viewId, rowId, column, ruleId, versionId, grid) {
    var e = window.event;
    if (!e || e.button != 2) return;
    e.target.oncontextmenu = function () { return false; };
    e.target.closest('tr').click();
    vizCell = { value: value, viewId: viewId, rowId: rowId, column: column };
    popVizCellMenu.ShowAtPos(e.pageX, e.pageY);
  }
</script>
<dxhf:ASPxHiddenField ID="hidControls" runat="server" />
<dxrp:ASPxRoundPanel ID="rplMain" runat="server">
  <PanelCollection>
    <dxp:PanelContent runat="server">
      <dxsp:ASPxSplitter ID="compviewSplitter" runat="server">
        <Panes>
          <dxsp:SplitterPane Name="Pane1">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="SplitterContentControl1" runat="server">
                <dxcp:ASPxCallbackPanel ID="lhsCBP" runat="server" OnCallback="lhsCBP_Callback">
                  <PanelCollection>
                    <dxp:PanelContent runat="server">
                      <dxgl:ASPxGridLookup ID="glComposition" runat="server" KeyFieldName="CompositionId" TextFormatString="{0}; {1}">
                        <ClientSideEvents ValueChanged="function(s, e) { cbpReloadVersions.PerformCallback('clear~1'); }" />
                        <Columns>
                          <dxwgv:GridViewDataTextColumn FieldName="CompositionId" Caption="Id" />
                          <dxwgv:GridViewDataTextColumn FieldName="CompositionName" Caption="Composition" />
                        </Columns>
                      </dxgl:ASPxGridLookup>
                      <dxcp:ASPxCallbackPanel ID="cbpReloadVersions" runat="server" ClientInstanceName="cbpReloadVersions" OnCallback="cbpReloadVersions_Callback">
                        <PanelCollection>
                          <dxp:PanelContent runat="server">
                            <dxwgv:ASPxGridView ID="grdCompositionVersions" runat="server">
                              <ClientSideEvents SelectionChanged="function(s, e) { contentCBP.PerformCallback('load~1'); }" />
                              <Columns>
                                <dxwgv:GridViewCommandColumn ShowSelectCheckbox="true" />
                                <dxwgv:GridViewDataTextColumn FieldName="CompositionViewId" Caption="View" />
                                <dxwgv:GridViewDataTextColumn FieldName="VersionedCompositionId" Caption="Version" />
                                <dxwgv:GridViewDataDateColumn FieldName="ViewCreationDate" Caption="Run" />
                                <dxwgv:GridViewDataTextColumn FieldName="RunNote" Caption="Note" />
                                <dxwgv:GridViewDataTextColumn FieldName="Label" Caption="Label" />
                              </Columns>
                            </dxwgv:ASPxGridView>
                          </dxp:PanelContent>
                        </PanelCollection>
                      </dxcp:ASPxCallbackPanel>
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
                <dxe:ASPxLabel ID="ASPxLabel7" runat="server" />
                <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
                <%-- Label a run: the popup shows the label of the run ticked in grdCompositionVersions (cbpCompViewLoadLabel). --%>
                <dxe:ASPxButton ID="btnAddLabel" runat="server" Text="Label" AutoPostBack="false">
                  <ClientSideEvents Click="function(s, e) { popupLabelCompView.Show(); cbpCompViewLoadLabel.PerformCallback('loadlabel~1'); }" />
                </dxe:ASPxButton>
              </dxsp:SplitterContentControl>
            </ContentCollection>
          </dxsp:SplitterPane>
          <dxsp:SplitterPane Name="Pane2">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="SplitterContentControl2" runat="server">
                <dxcp:ASPxCallbackPanel ID="contentCBP" runat="server" ClientInstanceName="contentCBP" OnCallback="contentCBP_Callback">
                  <PanelCollection>
                    <dxp:PanelContent runat="server">
                      <dxe:ASPxLabel ID="lblViewID" runat="server" />
                      <dxe:ASPxLabel ID="lblViewName" runat="server" />
                      <dxe:ASPxLabel ID="lblViewVersId" runat="server" />
                      <dxe:ASPxLabel ID="lblViewLabel" runat="server" />
                      <dxe:ASPxButton ID="btnViewMode" runat="server" AutoPostBack="false">
                        <ClientSideEvents Click="function(s, e) { contentCBP.PerformCallback('view~' + document.getElementById(s.id).value); }" />
                      </dxe:ASPxButton>
                      <asp:MultiView ID="mView" runat="server">
                        <asp:View ID="designView" runat="server">
                          <dxcp:ASPxCallbackPanel ID="designViewCBP" runat="server">
                            <PanelCollection>
                              <dxp:PanelContent runat="server">
                                <dxe:ASPxLabel ID="lblDesignFocusEntity" runat="server" />
                                <dxrp:ASPxRoundPanel ID="columnsGroupBox" runat="server" />
                                <dxe:ASPxListBox ID="lbAvailable" runat="server" />
                                <dxe:ASPxButton ID="btnMoveSelectedItemsToRight" runat="server" />
                                <dxe:ASPxButton ID="btnMoveAllItemsToRight" runat="server" Text="&gt;&gt;" AutoPostBack="false">
                                  <ClientSideEvents Click="function(s, e) { contentCBP.PerformCallback('moveall~available'); }" />
                                </dxe:ASPxButton>
                                <dxe:ASPxButton ID="btnMoveSelectedItemsToLeft" runat="server" />
                                <dxe:ASPxButton ID="btnMoveAllItemsToLeft" runat="server" Text="&lt;&lt;" AutoPostBack="false">
                                  <ClientSideEvents Click="function(s, e) { contentCBP.PerformCallback('moveall~chosen'); }" />
                                </dxe:ASPxButton>
                                <dxcp:ASPxCallbackPanel ID="designTransferCBP" runat="server" OnCallback="designTransferCBP_Callback">
                                  <PanelCollection>
                                    <dxp:PanelContent runat="server">
                                <dxrp:ASPxRoundPanel ID="attributesRP" runat="server" />
                                <dxe:ASPxListBox ID="lbChosen" runat="server" />
                                <dxe:ASPxButton ID="btnUp" runat="server" />
                                <dxe:ASPxButton ID="btnDown" runat="server" />
                                    </dxp:PanelContent>
                                  </PanelCollection>
                                </dxcp:ASPxCallbackPanel>
                              </dxp:PanelContent>
                            </PanelCollection>
                          </dxcp:ASPxCallbackPanel>
                        </asp:View>
                        <asp:View ID="SummaryView" runat="server">
                          <dxrp:ASPxRoundPanel ID="SummaryViewRP" runat="server">
                            <PanelCollection>
                              <dxp:PanelContent runat="server">
                                <dxwgv2:ASPxGridViewExporter ID="gridExporter" runat="server" />
                                <dxcp:ASPxCallbackPanel ID="cbpReloadData" runat="server" OnCallback="cbpReloadData_Callback" />
                                <dxwgv:ASPxGridView ID="gvwVisualisation" runat="server" ClientInstanceName="gvwVisualisation" Settings-ShowTitlePanel="true" SettingsBehavior-AllowFocusedRow="true" OnCustomCallback="gvwVisualisation_CustomCallback" OnClientLayout="gvwVisualisation_ClientLayout" OnProcessColumnAutoFilter="gvwVisualisation_ProcessColumnAutoFilter" OnDataBound="gvwVisualisation_DataBound" OnFocusedRowChanged="gvwVisualisation_FocusedRowChanged" OnHtmlDataCellPrepared="gvwVisualisation_HtmlDataCellPrepared" OnHeaderFilterFillItems="gvwVisualisation_HeaderFilterFillItems">
                                  <Columns>
                                    <dxwgv:GridViewDataTextColumn FieldName="record_name" />
                                  </Columns>
                                  <Templates>
                                    <TitlePanel>
                                      <dxe:ASPxButton ID="btnDistributeNow" runat="server" Text="Distribute now" AutoPostBack="false">
                                        <ClientSideEvents Click="function(s, e) { popupDistributeNow.Show(); cbpDistributionFids.PerformCallback('load'); }" />
                                      </dxe:ASPxButton>
                                      <%-- The user's layout of the results goes back to the one stored when the run was loaded (ClearGridSettings). --%>
                                      <dxe:ASPxButton ID="btnClearPreferences" runat="server" Text="Clear preferences" AutoPostBack="false">
                                        <ClientSideEvents Click="function(s, e) { gvwVisualisation.PerformCallback('ClearPreferences~1'); }" />
                                      </dxe:ASPxButton>
                                    </TitlePanel>
                                  </Templates>
                                </dxwgv:ASPxGridView>
                                <dxm:ASPxPopupMenu ID="popMenu" runat="server" ClientInstanceName="popVizCellMenu">
                                  <Items>
                                    <dxm:MenuItem Name="history" Text="Row history" />
                                    <dxm:MenuItem Name="exception" Text="Raise an exception" />
                                  </Items>
                                  <ClientSideEvents ItemClick="function(s, e) { s.Hide(); if (e.item.name == 'history') { popupVizHistory.Show(); cbpVizHistoryLoad.PerformCallback('load'); }
                                    else { c_popManualException.SetContentUrl('popManualException.aspx?cvid=' + vizCell.viewId + '&rowIds=' + vizCell.rowId + '&colName=' + encodeURIComponent(vizCell.column) + '&val=' + vizCell.value + '&defPopupName=c_popManualException'); c_popManualException.Show(); } }" />
                                </dxm:ASPxPopupMenu>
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
    </dxp:PanelContent>
  </PanelCollection>
</dxrp:ASPxRoundPanel>
<dxhf:ASPxHiddenField ID="hParams" runat="server" />
<dxpc:ASPxPopupControl ID="popup" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
      <dxcp:ASPxCallbackPanel ID="cpPopup" runat="server">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent3" runat="server">
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popOverwriteHistory" runat="server" />
<dxpc:ASPxPopupControl ID="popupVizHistory" runat="server" ClientInstanceName="popupVizHistory">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl2" runat="server">
      <dxwgv2:ASPxGridViewExporter ID="ASPxGridViewExporter1" runat="server" />
      <dxcp:ASPxCallbackPanel ID="cbpVizHistoryLoad" runat="server" ClientInstanceName="cbpVizHistoryLoad" OnCallback="cbpVizHistoryLoad_Callback">
        <ClientSideEvents EndCallback="function(s, e) { gvwVizHistItemGridView.PerformCallback('refresh'); }" />
      </dxcp:ASPxCallbackPanel>
      <dxwgv:ASPxGridView ID="gvwVizHistItemGridView" runat="server" ClientInstanceName="gvwVizHistItemGridView" OnCustomCallback="gvwVizHistItemGridView_CustomCallback" OnPageIndexChanged="gvwVizHistItemGridView_PageIndexChanged" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="errpopup" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
      <dxe:ASPxLabel ID="errmessage" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popManualException" runat="server" ClientInstanceName="c_popManualException" />
<dxm:ASPxPopupMenu ID="popHeaderMenu" runat="server" />
<dxpc:ASPxPopupControl ID="popOverride" runat="server" />
<%-- Save gives the run its label (cbkLabelCompView labeltext), Remove an empty one; the versions grid then shows it. --%>
<dxpc:ASPxPopupControl ID="popupLabelCompView" runat="server" ClientInstanceName="popupLabelCompView">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl4" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbpCompViewLoadLabel" runat="server" ClientInstanceName="cbpCompViewLoadLabel" OnCallback="cbpCompViewLoadLabel_Callback">
        <PanelCollection>
          <dxp:PanelContent runat="server">
      <dxe:ASPxLabel ID="ASPxLabel12" runat="server" />
      <dxe:ASPxMemo ID="txtCompViewLabel" runat="server" ClientInstanceName="txtCompViewLabel" />
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
      <dxe:ASPxLabel ID="lblCompLabelMessage" runat="server" />
      <dxe:ASPxButton ID="btnSaveLabel" runat="server" Text="Save" AutoPostBack="false">
        <ClientSideEvents Click="function(s, e) { cbkLabelCompView.PerformCallback('labeltext~' + txtCompViewLabel.GetText()); }" />
      </dxe:ASPxButton>
      <dxe:ASPxButton ID="btnRemoveLabel" runat="server" Text="Remove" AutoPostBack="false">
        <ClientSideEvents Click="function(s, e) { cbkLabelCompView.PerformCallback('labeltext~'); }" />
      </dxe:ASPxButton>
      <dxe:ASPxButton ID="btnCancelLabel" runat="server" Text="Cancel" AutoPostBack="false">
        <ClientSideEvents Click="function(s, e) { popupLabelCompView.Hide(); }" />
      </dxe:ASPxButton>
      <dxcb:ASPxCallback ID="cbkLabelCompView" runat="server" ClientInstanceName="cbkLabelCompView" OnCallback="cbkLabelCompView_Callback">
        <ClientSideEvents CallbackComplete="function(s, e) { if (e.result == '0') { popupLabelCompView.Hide(); cbpReloadVersions.PerformCallback(''); } }" />
      </dxcb:ASPxCallback>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popupDistributeNow" runat="server" ClientInstanceName="popupDistributeNow">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
      <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
      <dxcp:ASPxCallbackPanel ID="cbpDistributionFids" runat="server" ClientInstanceName="cbpDistributionFids" OnCallback="cbDistributionFids_CallBack">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent1" runat="server">
            <dxe:ASPxComboBox ID="cboDistributionFids" runat="server" />
            <dxe:ASPxLabel ID="lblDistributeMessage" runat="server" />
            <input type="button" value="Distribute" onclick="cbkDistributeNow.PerformCallback('distribute');" />
            <dxcb:ASPxCallback ID="cbkDistributeNow" runat="server" ClientInstanceName="cbkDistributeNow" OnCallback="cbkDistributeNow_Callback">
              <ClientSideEvents CallbackComplete="function(s, e) { alert({ '0': 'The distribution is queued.', '-2': 'This distribution is waiting already.', '-3': 'This distribution is in process.' }[e.result]); }" />
            </dxcb:ASPxCallback>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxm:ASPxMenu ID="ASPxPopupMenu1" runat="server" OnItemClick="ASPxPopupMenu1_ItemClick" />
<dxm:ASPxMenu ID="mnuToolbar" runat="server" OnItemClick="mnuToolbar_ItemClick" />
<dxm:ASPxMenu ID="mnuToolbarHistory" runat="server" OnItemClick="mnuToolbarHistory_ItemClick" />

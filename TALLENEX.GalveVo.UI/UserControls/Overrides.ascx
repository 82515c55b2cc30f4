<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlOverrides" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Data.Linq" TagPrefix="dxdl" %>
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
<%@ Register Src="~/UserControls/OverrideDetail.ascx" TagPrefix="uc" TagName="OverrideDetail" %>
<dxrp:ASPxRoundPanel ID="rplOverrides" runat="server" />
<dxcb:ASPxCallback ID="cbHelper" runat="server" OnCallback="cbHelper_Callback" />
<dxhf:ASPxHiddenField ID="hParams" runat="server" />
<%-- Show all binds the list to all the overrides again (cbpOverrides_Callback, after Related overrides). --%>
<dxcp:ASPxCallbackPanel ID="cbpOverrides" runat="server" ClientInstanceName="cbpOverrides" OnCallback="cbpOverrides_Callback">
  <PanelCollection>
    <dxp:PanelContent runat="server">
<dxtc:ASPxPageControl ID="pgcEditForm" runat="server">
  <TabPages>
    <dxtc:TabPage Name="Tab1" Text="Tab1">
      <ContentCollection>
        <dxw:ContentControl runat="server">
        </dxw:ContentControl>
      </ContentCollection>
    </dxtc:TabPage>
    <dxtc:TabPage Name="RelatedOverrides" Text="RelatedOverrides">
      <ContentCollection>
        <dxw:ContentControl runat="server">
        </dxw:ContentControl>
      </ContentCollection>
    </dxtc:TabPage>
    <dxtc:TabPage Name="tabOverrides" Text="Overrides">
      <ContentCollection>
        <dxw:ContentControl ID="ContentControl4" runat="server">
          <dxdl:LinqServerModeDataSource ID="dsOverrides" runat="server" />
          <dxwgv2:ASPxGridViewExporter ID="gridExportOverrides" runat="server" />
          <dxm:ASPxMenu ID="mnuToolbar" runat="server" OnItemClick="mnuToolbar_ItemClick" />
          <%-- The actions on the chosen override: Expire (compExcDetailsCBP), the overrides of its composition column (SummaryCBP,
               from the detail's composition id and column) and all the overrides again (cbpOverrides). --%>
          <dxm:ASPxMenu ID="topMenuActions" runat="server">
            <Items>
              <dxm:MenuItem Name="expire" Text="Expire" />
              <dxm:MenuItem Name="related" Text="Related overrides" />
              <dxm:MenuItem Name="all" Text="Show all" />
            </Items>
            <ClientSideEvents ItemClick="function(s,e){var k=gvwCompositionOverrides.GetSelectedKeysOnPage()[0];if(e.item.name=='all')cbpOverrides.PerformCallback('all~1');else if(k==null)return;else if(e.item.name=='expire')compExcDetailsCBP.PerformCallback('expire~'+k);else SummaryCBP.PerformCallback('RelatedOverrides~'+k+'|procId~'+document.querySelector('[id$=_txtCompId_I]').value+'|attrName~'+document.querySelector('[id$=_txtColName_I]').value);}" />
          </dxm:ASPxMenu>
          <dxe:ASPxCheckBox ID="chkIncExpired" runat="server" Text="Include expired">
            <ClientSideEvents CheckedChanged="function(s,e){gvwCompositionOverrides.PerformCallback('DefaultFilter~1');}" />
          </dxe:ASPxCheckBox>
          <dxe:ASPxLabel ID="ASPxLabel33" runat="server" />
          <dxsp:ASPxSplitter ID="exceptionSplitter" runat="server">
            <Panes>
              <dxsp:SplitterPane Name="Pane1">
                <ContentCollection>
                  <dxsp:SplitterContentControl ID="SplitterContentControl1" runat="server">
                    <dxcp:ASPxCallbackPanel ID="compExcSummaryCBP" runat="server" />
                    <dxcp:ASPxCallbackPanel ID="SummaryCBP" runat="server" ClientInstanceName="SummaryCBP" OnCallback="SummaryCBP_Callback">
                      <PanelCollection>
                        <dxp:PanelContent runat="server">
                    <%-- A click on an override's row shows its detail (compExcDetailsCBP d~id); the page size list sends ChangePageSize. --%>
                    <dxwgv:ASPxGridView ID="gvwCompositionOverrides" runat="server" ClientInstanceName="gvwCompositionOverrides" Settings-ShowStatusBar="true" DataSourceID="dsOverrides" KeyFieldName="OverrideId" OnPageIndexChanged="gvwCompositionOverrides_PageIndexChanged" OnProcessColumnAutoFilter="gvwCompositionOverrides_ProcessColumnAutoFilter" OnCustomCallback="Exceptions_CustomCallback" OnHeaderFilterFillItems="Exceptions_HeaderFilterFillItems" OnHtmlRowCreated="Exceptions_HtmlRowCreated" OnHtmlDataCellPrepared="Exceptions_HtmlDataCellPrepared">
                      <Columns>
                        <dxwgv:GridViewDataTextColumn FieldName="OverrideId" Caption="Id" />
                        <dxwgv:GridViewDataTextColumn FieldName="ActivityName" Caption="Activity" />
                        <dxwgv:GridViewDataTextColumn FieldName="ProcessName" Caption="Process" />
                        <dxwgv:GridViewDataTextColumn FieldName="TargetAttributeName" Caption="Column" />
                        <dxwgv:GridViewDataTextColumn FieldName="OriginalValue" Caption="Original value" />
                        <dxwgv:GridViewDataTextColumn FieldName="Description" Caption="Description" />
                        <dxwgv:GridViewDataDateColumn FieldName="ActiveDate" Caption="Active" />
                        <dxwgv:GridViewDataDateColumn FieldName="ExpireDate" Caption="Expires" />
                        <dxwgv:GridViewDataTextColumn FieldName="UserId" Caption="Created by" />
                      </Columns>
                      <SettingsBehavior AllowSelectByRowClick="True" AllowSelectSingleRowOnly="True" />
                      <ClientSideEvents SelectionChanged="function(s,e){compExcDetailsCBP.PerformCallback('d~'+s.GetSelectedKeysOnPage()[0]);}" />
                      <Templates>
                        <StatusBar>
                          <select onchange="gvwCompositionOverrides.PerformCallback('ChangePageSize~'+this.value);">
                            <option value="10" <%= WriteSelectedIndex(10) %>>10</option>
                            <option value="20" <%= WriteSelectedIndex(20) %>>20</option>
                            <option value="50" <%= WriteSelectedIndex(50) %>>50</option>
                            <option value="100" <%= WriteSelectedIndex(100) %>>100</option>
                          </select>
                        </StatusBar>
                      </Templates>
                    </dxwgv:ASPxGridView>
                        </dxp:PanelContent>
                      </PanelCollection>
                    </dxcp:ASPxCallbackPanel>
                  </dxsp:SplitterContentControl>
                </ContentCollection>
              </dxsp:SplitterPane>
              <dxsp:SplitterPane Name="Pane2">
                <ContentCollection>
                  <dxsp:SplitterContentControl ID="SplitterContentControl2" runat="server">
                    <dxcp:ASPxCallbackPanel ID="compExcDetailsCBP" runat="server" ClientInstanceName="compExcDetailsCBP" OnCallback="compExcDetailsCBP_Callback">
                      <PanelCollection>
                        <dxp:PanelContent runat="server">
                    <uc:OverrideDetail ID="overrideDetail" runat="server" />
                        </dxp:PanelContent>
                      </PanelCollection>
                    </dxcp:ASPxCallbackPanel>
                    <dxm:ASPxPopupMenu ID="popMenuComposition" runat="server" />
                  </dxsp:SplitterContentControl>
                </ContentCollection>
              </dxsp:SplitterPane>
            </Panes>
          </dxsp:ASPxSplitter>
        </dxw:ContentControl>
      </ContentCollection>
    </dxtc:TabPage>
  </TabPages>
</dxtc:ASPxPageControl>
    </dxp:PanelContent>
  </PanelCollection>
</dxcp:ASPxCallbackPanel>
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
<dxpc:ASPxPopupControl ID="popupShowExceptionValue" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl7" runat="server">
      <dxe:ASPxMemo ID="txtExpValue" runat="server" />
      <dxe:ASPxButton ID="ASPxButton7" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popOverride" runat="server" />
<dxm:ASPxPopupMenu ID="popActionMenu" runat="server" />
<dxdl:LinqServerModeDataSource ID="Overrides" runat="server" OnSelecting="Overrides_Selecting" />
<dxcb:ASPxCallback ID="cbkFormatAllComments" runat="server" OnCallback="cbkFormatAllComments_Callback" />
<dxcb:ASPxCallback ID="cbkFormatAllExpValues" runat="server" OnCallback="cbkFormatAllExpValues_Callback" />
<dxcp:ASPxCallbackPanel ID="cbpParams" runat="server" OnCallback="cbpParams_Callback" />

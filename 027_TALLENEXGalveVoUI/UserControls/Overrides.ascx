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
<dxcp:ASPxCallbackPanel ID="cbpOverrides" runat="server" OnCallback="cbpOverrides_Callback" />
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
          <dxm:ASPxMenu ID="topMenuActions" runat="server" />
          <dxe:ASPxCheckBox ID="chkIncExpired" runat="server" />
          <dxe:ASPxLabel ID="ASPxLabel33" runat="server" />
          <dxsp:ASPxSplitter ID="exceptionSplitter" runat="server">
            <Panes>
              <dxsp:SplitterPane Name="Pane1">
                <ContentCollection>
                  <dxsp:SplitterContentControl ID="SplitterContentControl1" runat="server">
                    <dxcp:ASPxCallbackPanel ID="compExcSummaryCBP" runat="server" />
                    <dxwgv:ASPxGridView ID="gvwCompositionOverrides" runat="server" DataSourceID="dsOverrides" KeyFieldName="OverrideId" OnPageIndexChanged="gvwCompositionOverrides_PageIndexChanged" OnProcessColumnAutoFilter="gvwCompositionOverrides_ProcessColumnAutoFilter" OnCustomCallback="Exceptions_CustomCallback" OnHeaderFilterFillItems="Exceptions_HeaderFilterFillItems" OnHtmlRowCreated="Exceptions_HtmlRowCreated" OnHtmlDataCellPrepared="Exceptions_HtmlDataCellPrepared">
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
                    </dxwgv:ASPxGridView>
                  </dxsp:SplitterContentControl>
                </ContentCollection>
              </dxsp:SplitterPane>
              <dxsp:SplitterPane Name="Pane2">
                <ContentCollection>
                  <dxsp:SplitterContentControl ID="SplitterContentControl2" runat="server">
                    <dxcp:ASPxCallbackPanel ID="compExcDetailsCBP" runat="server" OnCallback="compExcDetailsCBP_Callback" />
                    <uc:OverrideDetail ID="overrideDetail" runat="server" />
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
<dxcp:ASPxCallbackPanel ID="SummaryCBP" runat="server" OnCallback="SummaryCBP_Callback" />
<dxcb:ASPxCallback ID="cbkFormatAllComments" runat="server" OnCallback="cbkFormatAllComments_Callback" />
<dxcb:ASPxCallback ID="cbkFormatAllExpValues" runat="server" OnCallback="cbkFormatAllExpValues_Callback" />
<dxcp:ASPxCallbackPanel ID="cbpParams" runat="server" OnCallback="cbpParams_Callback" />

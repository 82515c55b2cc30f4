<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlExtensibility" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxLoadingPanel" TagPrefix="dxlp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<asp:ObjectDataSource ID="dsSourceSchemasLDM" runat="server" />
<asp:ObjectDataSource ID="TreeObjDs" runat="server" OnUpdating="TreeObjDs_Updating" OnDeleting="TreeObjDs_Deleting" OnInserting="TreeObjDs_Inserting">
  <SelectParameters><asp:Parameter Name="schema" /></SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="AtrObjDs" runat="server" OnUpdated="AtrObjDs_Updated" />
<asp:ObjectDataSource ID="GrpObjDs" runat="server" OnSelecting="GrpObjDs_Selecting" />
<asp:ObjectDataSource ID="TypObjDs" runat="server" />
<asp:ObjectDataSource ID="LupObjDs" runat="server">
  <SelectParameters><asp:Parameter Name="schemaName" /></SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="EntObjDs" runat="server">
  <SelectParameters><asp:Parameter Name="schemaName" /></SelectParameters>
</asp:ObjectDataSource>
<dxrp:ASPxRoundPanel ID="Rpnl" runat="server" />
<dxcp:ASPxCallbackPanel ID="TlCbPnl" runat="server" OnCallback="TlCbPnl_Callback" />
<dxe:ASPxButton ID="NewEntBtn" runat="server" />
<dxe:ASPxButton ID="NewGrpBtn" runat="server" />
<dxe:ASPxButton ID="btnClearRelId" runat="server" />
<dxe:ASPxButton ID="ImportCsvBtn" runat="server" />
<dxe:ASPxButton ID="SaveBtn" runat="server" />
<dxe:ASPxButton ID="CancelBtn" runat="server" />
<dxe:ASPxLabel ID="ASPxLabel24" runat="server" />
<dxe:ASPxComboBox ID="cboSchema" runat="server" />
<dxcp:ASPxCallbackPanel ID="cbpLDM" runat="server" />
<dxwtl:ASPxTreeList ID="Tl" runat="server" OnCustomErrorText="Tl_CustomErrorText" OnHtmlDataCellPrepared="Tl_HtmlDataCellPrepared" OnInitNewNode="Tl_InitNewNode" OnCellEditorInitialize="Tl_CellEditorInitialize" OnCustomJSProperties="Tl_CustomJSProperties">
  <Columns>
    <dxwtl:TreeListDataColumn FieldName="Column0" />
    <dxwtl:TreeListDataColumn FieldName="Column1" />
  </Columns>
</dxwtl:ASPxTreeList>
<dxcp:ASPxCallbackPanel ID="GvCbPnl" runat="server" OnCallback="GvCbPnl_Callback" />
<dxwgv:ASPxGridView ID="Gv" runat="server" OnCustomErrorText="Gv_CustomErrorText" OnInitNewRow="Gv_InitNewRow" OnCellEditorInitialize="Gv_CellEditorInitialize" OnCommandButtonInitialize="Gv_CommandButtonInitialize" OnHtmlDataCellPrepared="GV_HtmlDataCellPrepared" OnBeforePerformDataSelect="Gv_BeforePerformDataSelect" />
<dxcb:ASPxCallback ID="Cb" runat="server" OnCallback="Cb_Callback" />
<dxlp:ASPxLoadingPanel ID="loadingPanel" runat="server" />
<dxpc:ASPxPopupControl ID="errpopup" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl7" runat="server">
      <dxe:ASPxLabel ID="errmessage" runat="server" />
      <dxm:ASPxPopupMenu ID="popMenu" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>

<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlLookupMapping" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxUploadControl" TagPrefix="dxuc" %>
<asp:ObjectDataSource ID="SchObjDs" runat="server" />
<asp:ObjectDataSource ID="LupObjDs" runat="server" OnSelecting="LupObjDs_Selecting" />
<asp:ObjectDataSource ID="LupValObjDs" runat="server">
  <SelectParameters><asp:Parameter Name="vendorAttributeLookupId" /></SelectParameters>
  <UpdateParameters><asp:Parameter Name="vendorLookupValueId" /><asp:Parameter Name="systemLookupValueId" /></UpdateParameters>
  <DeleteParameters><asp:Parameter Name="vendorLookupValueId" /></DeleteParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="SysLupObjDs" runat="server" />
<asp:ObjectDataSource ID="SysLupValObjDs" runat="server">
  <SelectParameters><asp:Parameter Name="attributeLookupId" /></SelectParameters>
</asp:ObjectDataSource>
<dxrp:ASPxRoundPanel ID="Rpnl" runat="server" />
<dxhf:ASPxHiddenField ID="hLookups" runat="server" />
<dxcp:ASPxCallbackPanel ID="CbPnl" runat="server" OnCallback="CbPnl_Callback" />
<dxe:ASPxComboBox ID="SchCbo" runat="server" />
<dxwgv:ASPxGridView ID="Gv" runat="server" OnDetailRowExpandedChanged="Gv_DetailRowExpandedChanged" OnCustomErrorText="CustomErrorText">
  <Templates>
    <DetailRow>
      <dxcp:ASPxCallbackPanel ID="ValCbPnl" runat="server" OnCallback="ValCbPnl_Callback">
        <PanelCollection>
          <dxp:PanelContent runat="server">
            <dxwgv:ASPxGridView ID="ValGv" runat="server" OnStartRowEditing="ValGv_StartRowEditing" OnCustomErrorText="CustomErrorText" OnRowUpdating="ValGv_OnRowUpdating" OnBeforePerformDataSelect="ValGv_BeforePerformDataSelect" OnRowValidating="ValGv_RowValidating" OnRowDeleting="ValGv_RowDeleting" />
            <dxe:ASPxComboBox ID="SysLupCbo" runat="server" />
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </DetailRow>
  </Templates>
</dxwgv:ASPxGridView>
<dxuc:ASPxUploadControl ID="Upload" runat="server" OnFileUploadComplete="Upload_FileUploadComplete" />

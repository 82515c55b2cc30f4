<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.MultiColumnGrid" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<dxwgv:ASPxGridView ID="gvwMultiColumn" runat="server" OnCustomCallback="MultiColumnGridCustomCallback" OnHtmlRowCreated="MultiColumnGridHtmlRowCreated" OnHtmlDataCellPrepared="MultiColumnGridHtmlDataCellPrepared">
  <Templates>
    <TitlePanel>
      <dxe:ASPxButton ID="btnMoveFirst" runat="server" />
      <dxe:ASPxButton ID="btnMovePrevious" runat="server" />
      <dxe:ASPxButton ID="btnMoveNext" runat="server" />
      <dxe:ASPxButton ID="btnMoveLast" runat="server" />
    </TitlePanel>
  </Templates>
</dxwgv:ASPxGridView>
<dxm:ASPxPopupMenu ID="popMenu" runat="server" />

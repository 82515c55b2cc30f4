<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlAttributeFinder" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<dxe:ASPxButtonEdit ID="bedSource" runat="server" />
<dxe:ASPxListBox ID="lstSource" runat="server" OnCallback="lstSource_Callback" />
<dxpc:ASPxPopupControl ID="popSearch" runat="server" />
<dxwtl:ASPxTreeList ID="treLDM" runat="server" OnVirtualModeCreateChildren="treLDM_VirtualModeCreateChildren" OnVirtualModeNodeCreating="treLDM_VirtualModeNodeCreating" OnCustomCallback="treLDM_CustomCallback">
  <Columns>
    <dxwtl:TreeListDataColumn FieldName="FieldLabel" />
  </Columns>
</dxwtl:ASPxTreeList>

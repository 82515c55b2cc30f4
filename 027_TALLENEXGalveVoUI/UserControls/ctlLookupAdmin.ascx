<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlLookupAdmin" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxUploadControl" TagPrefix="dxuc" %>
<asp:ObjectDataSource ID="SchObjDs" runat="server" />
<asp:ObjectDataSource ID="LupObjDs" runat="server" OnSelecting="LupObjDs_Selecting" OnInserting="LupObjDs_Inserting" OnDeleting="LupObjDs_Deleting">
  <UpdateParameters><asp:Parameter Name="id" /><asp:Parameter Name="name" /></UpdateParameters>
  <InsertParameters><asp:Parameter Name="name" /></InsertParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="LupValObjDs" runat="server">
  <InsertParameters><asp:Parameter Name="attributeLookupId" /><asp:Parameter Name="code" /><asp:Parameter Name="text" /></InsertParameters>
  <DeleteParameters><asp:Parameter Name="id" /></DeleteParameters>
  <SelectParameters><asp:Parameter Name="attributeLookupId" /></SelectParameters>
  <UpdateParameters><asp:Parameter Name="id" /><asp:Parameter Name="code" /><asp:Parameter Name="text" /></UpdateParameters>
</asp:ObjectDataSource>
<dxrp:ASPxRoundPanel ID="Rpnl" runat="server" />
<dxcp:ASPxCallbackPanel ID="CbPnl" runat="server" OnCallback="CbPnl_Callback" />
<dxe:ASPxComboBox ID="SchCbo" runat="server" />
<dxwgv:ASPxGridView ID="Gv" runat="server" OnStartRowEditing="Gv_StartRowEditing" OnInitNewRow="Gv_InitNewRow" OnRowUpdating="Gv_RowUpdating" OnRowInserting="Gv_RowInserting" OnCustomErrorText="CustomErrorText" />
<dxwgv:ASPxGridView ID="ValGv" runat="server" OnRowValidating="ValGv_RowValidating" OnRowInserting="ValGv_RowInserting" OnRowDeleting="ValGv_RowDeleting" OnBeforePerformDataSelect="ValGv_BeforePerformDataSelect" OnCustomErrorText="CustomErrorText" OnRowUpdating="ValGv_RowUpdating" OnCustomCallback="ValGv_CustomCallback" />
<dxuc:ASPxUploadControl ID="Upload" runat="server" OnFileUploadComplete="Upload_FileUploadComplete" />

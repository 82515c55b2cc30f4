<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlUsersGroups" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTabControl" TagPrefix="dxtc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<dxtc:ASPxPageControl ID="pagCtrlUsersAndGroups" runat="server" OnActiveTabChanging="pagCtrlUsersAndGroups_ActiveTabChanging" OnActiveTabChanged="pagCtrlUsersAndGroups_ActiveTabChanged" OnTabClick="pagCtrlUsersAndGroups_TabClick">
  <TabPages>
  </TabPages>
</dxtc:ASPxPageControl>
<dxwgv:ASPxGridView ID="gridViewUsers" runat="server" />
<asp:SqlDataSource ID="SqlDataSourceUsers" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
<asp:SqlDataSource ID="SqlDataSourceRoles" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
<dxrp:ASPxRoundPanel ID="pngGroups" runat="server" />
<dxe:ASPxComboBox ID="comUserId111" runat="server" OnSelectedIndexChanged="comUserId_SelectedIndexChanged" OnTextChanged="comUserId_TextChanged" OnUnload="comUserId_Unload" />
<dxwgv:ASPxGridView ID="grdUserGroup" runat="server" />
<asp:SqlDataSource ID="SqlDataSrcUsersGroups" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
<dxwtl:ASPxTreeList ID="treeGroups" runat="server" OnNodeInserting="treeGroups_NodeInserting" />
<asp:SqlDataSource ID="SqlDataSourceGroup" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
<asp:Panel ID="pnlMain" runat="server" OnPreRender="pnlMain_PreRender" />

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
<dxwgv:ASPxGridView ID="gridViewUsers" runat="server" DataSourceID="SqlDataSourceUsers" KeyFieldName="userId">
  <Columns>
    <dxwgv:GridViewDataTextColumn FieldName="userId" Caption="User" />
    <dxwgv:GridViewDataTextColumn FieldName="fullName" Caption="Name" />
  </Columns>
</dxwgv:ASPxGridView>
<asp:SqlDataSource ID="SqlDataSourceUsers" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient"
    SelectCommand="SELECT userId, fullName FROM Users ORDER BY userId" />
<asp:SqlDataSource ID="SqlDataSourceUserChoice" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient"
    SelectCommand="SELECT '(All)' AS userId, 0 AS sortOrder UNION ALL SELECT userId, 1 FROM Users ORDER BY sortOrder, userId" />
<asp:SqlDataSource ID="SqlDataSourceRoles" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient" />
<dxrp:ASPxRoundPanel ID="pngGroups" runat="server" />
<dxe:ASPxComboBox ID="comUserId111" runat="server" DataSourceID="SqlDataSourceUserChoice" TextField="userId" ValueField="userId" AutoPostBack="true" OnSelectedIndexChanged="comUserId_SelectedIndexChanged" OnTextChanged="comUserId_TextChanged" OnUnload="comUserId_Unload" />
<dxwgv:ASPxGridView ID="grdUserGroup" runat="server" DataSourceID="SqlDataSrcUsersGroups" KeyFieldName="UserGroupId">
  <Columns>
    <dxwgv:GridViewDataTextColumn FieldName="userId" Caption="User" />
    <dxwgv:GridViewDataTextColumn FieldName="fullName" Caption="Name" />
    <dxwgv:GridViewDataTextColumn FieldName="Group" Caption="Group" />
    <dxwgv:GridViewDataCheckColumn FieldName="inGroup" Caption="In group" />
  </Columns>
</dxwgv:ASPxGridView>
<asp:SqlDataSource ID="SqlDataSrcUsersGroups" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient"
    SelectCommand="SELECT UserGroupId, inGroup, [Group], Users.userId, fullName FROM UserGroup, Users, Groups WHERE Users.userId = UserGroup.userId AND UserGroup.GroupId = Groups.GroupId ORDER BY Users.userId" />
<%-- New adds a top-level group, a group's New one under it (numbered by treeGroups_NodeInserting). --%>
<dxe:ASPxButton ID="btnNewGroup" runat="server" Text="New" AutoPostBack="False">
  <ClientSideEvents Click="function(s,e){treeGroups.StartEditNewNode('');}" />
</dxe:ASPxButton>
<dxwtl:ASPxTreeList ID="treeGroups" runat="server" ClientInstanceName="treeGroups" DataSourceID="SqlDataSourceGroup" KeyFieldName="GroupID" ParentFieldName="ParentGroupID" OnNodeInserting="treeGroups_NodeInserting">
  <Columns>
    <dxwtl:TreeListDataColumn FieldName="Group" Caption="Group">
      <DataCellTemplate><%# Server.HtmlEncode(Container.Text) %> <a href="javascript:void(0)" onclick="treeGroups.StartEditNewNode('<%# Container.NodeKey %>');">New</a></DataCellTemplate>
    </dxwtl:TreeListDataColumn>
  </Columns>
</dxwtl:ASPxTreeList>
<asp:SqlDataSource ID="SqlDataSourceGroup" runat="server" ConnectionString="<%$ ConnectionStrings:DefaultConnectionString %>" ProviderName="System.Data.SqlClient"
    SelectCommand="SELECT GroupID, ParentGroupID, [Group] FROM Groups ORDER BY [Group]"
    InsertCommand="INSERT INTO Groups (GroupID, ParentGroupID, [Group]) VALUES (@GroupID, @ParentGroupID, @Group)">
  <InsertParameters>
    <asp:Parameter Name="GroupID" Type="Int32" />
    <asp:Parameter Name="ParentGroupID" Type="Int32" />
    <asp:Parameter Name="Group" Type="String" />
  </InsertParameters>
</asp:SqlDataSource>
<asp:Panel ID="pnlMain" runat="server" OnPreRender="pnlMain_PreRender" />

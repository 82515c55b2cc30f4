<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popExceptionDetail" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxNavBar" TagPrefix="dxnb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server"><title>GalveVo</title>
<script type="text/javascript">
  // The exception action as the rule builder keeps it: message;severity id;;attribute;attribute... (the severities
  // are listed by id from 1, so an item's id is its index + 1).
  function exceptionValue() {
    var sev = document.querySelector('[id$=cboSeverity_I]'), msg = document.querySelector('[id$=txtMessage_I]'), att = document.querySelector('[id$=lstAttributes_I]');
    var parts = [msg.value.replace(/'/g, '%27'), sev.value != '-1' ? String(parseInt(sev.value, 10) + 1) : '', ''];
    for (var i = 0; att && i < att.options.length; i++) parts.push(att.options[i].text.trim());
    return parts.join(';');
  }
  function addAttribute(list) { var o = window[list], l = o && document.getElementById(o.id + '_I'); if (l && l.selectedIndex >= 0) cbpAttRefresh.PerformCallback('additem~' + l.options[l.selectedIndex].text.trim()); }
</script>
</head>
<body>
<form id="form1" runat="server">
  <asp:ObjectDataSource ID="dsSourceSchemas" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetSourceEntityTreeview">
    <SelectParameters><asp:Parameter Name="excludePrimary" Type="Boolean" DefaultValue="false" /></SelectParameters>
  </asp:ObjectDataSource>
  <asp:ObjectDataSource ID="dsLDMSchema" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetLdmEntityTreeview" />
  <dxhf:ASPxHiddenField ID="hidControls" runat="server" />
  <dxnb:ASPxNavBar ID="navbarColValueSelectOptions" runat="server">
    <Groups>
      <dxnb:NavBarGroup Name="Group1" Text="Group1">
        <ContentTemplate>
          <dxwtl:ASPxTreeList ID="treSource" runat="server" DataSourceID="dsSourceSchemas" KeyFieldName="Field" ParentFieldName="ParentID" OnDataBound="tree_DataBound">
                        <Columns><dxwtl:TreeListDataColumn FieldName="FieldLabel" /></Columns>
                      </dxwtl:ASPxTreeList>
          <dxe:ASPxListBox ID="lstSource" runat="server" ClientInstanceName="lstSource" TextField="ObjectFullName" ValueField="ObjectFullName" OnCallback="lstSource_Callback" />
          <input type="button" value="Add" onclick="addAttribute('lstSource');" />
        </ContentTemplate>
      </dxnb:NavBarGroup>
      <dxnb:NavBarGroup Name="Group2" Text="Group2">
        <ContentTemplate>
          <dxcp:ASPxCallbackPanel ID="cbpLDM" runat="server">
            <PanelCollection>
              <dxp:PanelContent runat="server">
                <dxwtl:ASPxTreeList ID="treLDM" runat="server" DataSourceID="dsLDMSchema" KeyFieldName="Field" ParentFieldName="ParentID" OnDataBound="tree_DataBound">
                        <Columns><dxwtl:TreeListDataColumn FieldName="FieldLabel" /></Columns>
                      </dxwtl:ASPxTreeList>
              </dxp:PanelContent>
            </PanelCollection>
          </dxcp:ASPxCallbackPanel>
          <dxe:ASPxListBox ID="lstDestination" runat="server" ClientInstanceName="lstDestination" TextField="ObjectFullName" ValueField="ObjectFullName" OnCallback="lstDestination_Callback" />
          <input type="button" value="Add" onclick="addAttribute('lstDestination');" />
        </ContentTemplate>
      </dxnb:NavBarGroup>
    </Groups>
  </dxnb:ASPxNavBar>
  <dxe:ASPxLabel ID="ASPxLabel1" runat="server" Text="Severity" />
  <dxe:ASPxComboBox ID="cboSeverity" runat="server" />
  <dxe:ASPxLabel ID="ASPxLabel2" runat="server" Text="Message" />
  <dxe:ASPxMemo ID="txtMessage" runat="server" />
  <dxe:ASPxLabel ID="ASPxLabel3" runat="server" Text="Attributes" />
  <dxcp:ASPxCallbackPanel ID="cbpAttRefresh" runat="server" ClientInstanceName="cbpAttRefresh" OnCallback="cbpAttRefresh_CallBack">
    <PanelCollection>
      <dxp:PanelContent ID="PanelContent6" runat="server">
        <dxe:ASPxListBox ID="lstAttributes" runat="server" />
        <dxe:ASPxHyperLink ID="hypDeleteAtt" runat="server" />
        <dxe:ASPxButton ID="btn" runat="server" Text="OK" AutoPostBack="false">
          <ClientSideEvents Click="function(s,e){if(window.parent && window.parent.ExceptionDetailReturn) window.parent.ExceptionDetailReturn(exceptionValue());}" />
        </dxe:ASPxButton>
      </dxp:PanelContent>
    </PanelCollection>
  </dxcp:ASPxCallbackPanel>
  <dxpc:ASPxPopupControl ID="c_popSelectSchema" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
        <dxe:ASPxListBox ID="lstSelectSchema" runat="server" />
        <asp:ObjectDataSource ID="dsSchema" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
</form>
</body>
</html>

<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popRuleAttributeSelection" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxNavBar" TagPrefix="dxnb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server" id="Head1"><title>GalveVo</title>
<script type="text/javascript">
  // Returns the chosen attribute to the screen that opened the popup, adds it to the recently used and closes the popup: its
  // function and popup are named by the query's returnJSMethod and parentPopup (hdnControl), on the window that holds it.
  function selectedText(name) { var o = window[name], s = o && document.getElementById(o.id + '_I'); return s && s.selectedIndex >= 0 ? s.options[s.selectedIndex].text.trim() : ''; }
  function returnAttribute(value) {
    var m = window.parent[hdnControl.Get('parentReturnJSMethod')], p = window.parent[hdnControl.Get('parentPopup')];
    if (typeof m == 'function') m('attribute', value);
    cbkAddToRecentUsed.PerformCallback('ruletype~A|rulevalue~' + value);
    if (p && p.Hide) p.Hide();
  }
  // An ldm attribute (ldm.entity.attribute) comes back with the source schema chosen for it after its store.
  function CloseAndReturnLDMSchemaAttribute(schema, returnMethod, parentPopup) {
    returnAttribute(selectedText('lstDestination').replace('.', '.' + schema + '.'));
  }
</script>
</head>
<body>
<form id="form1" runat="server">
  <asp:ObjectDataSource ID="dsSourceSchemas" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetSourceEntityTreeview">
    <SelectParameters><asp:Parameter Name="excludePrimary" Type="Boolean" DefaultValue="false" /></SelectParameters>
  </asp:ObjectDataSource>
  <asp:ObjectDataSource ID="dsLDMSchema" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetLdmEntityTreeview" />
  <asp:ObjectDataSource ID="dsSchema" runat="server" TypeName="TALLENEX.GalveVo.UI.SourceData" SelectMethod="GetSourceSchemasOnly" />
  <asp:ObjectDataSource ID="dsRecentRules" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetAllRecentUsedRules" />
  <dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
  <dxhf:ASPxHiddenField ID="hidControls" runat="server" />
  <dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" ClientInstanceName="cbpMain" OnCallback="cbpMain_CallBack">
    <PanelCollection>
      <dxp:PanelContent ID="PanelContent6" runat="server">
        <dxnb:ASPxNavBar ID="navbarColValueSelectOptions" runat="server">
          <Groups>
            <dxnb:NavBarGroup Name="Group1" Text="Group1">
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
                <dxe:ASPxButtonEdit ID="bedDestination" runat="server" />
                <input type="button" value="Search" onclick="lstDestination.PerformCallback('desttxt~'+document.querySelector('[id$=_bedDestination_I]').value);" />
                <dxe:ASPxListBox ID="lstDestination" runat="server" ClientInstanceName="lstDestination" TextField="ObjectFullName" ValueField="ObjectFullName" OnCallback="lstDestination_Callback">
                  <ClientSideEvents ValueChanged="function(s,e){var d=document.getElementById('popSelectSchemaAndClose');if(d)d.style.display='';}" />
                </dxe:ASPxListBox>
              </ContentTemplate>
            </dxnb:NavBarGroup>
            <dxnb:NavBarGroup Name="Group2" Text="Group2">
              <ContentTemplate>
                <dxwtl:ASPxTreeList ID="treSource" runat="server" DataSourceID="dsSourceSchemas" KeyFieldName="Field" ParentFieldName="ParentID" OnDataBound="tree_DataBound">
                        <Columns><dxwtl:TreeListDataColumn FieldName="FieldLabel" /></Columns>
                      </dxwtl:ASPxTreeList>
                <dxe:ASPxButtonEdit ID="bedSource" runat="server" />
                <input type="button" value="Search" onclick="lstSource.PerformCallback('srctxt~'+document.querySelector('[id$=_bedSource_I]').value);" />
                <dxe:ASPxListBox ID="lstSource" runat="server" ClientInstanceName="lstSource" TextField="ObjectFullName" ValueField="ObjectFullName" OnCallback="lstSource_Callback">
                  <ClientSideEvents ValueChanged="function(s,e){returnAttribute(selectedText('lstSource'));}" />
                </dxe:ASPxListBox>
              </ContentTemplate>
            </dxnb:NavBarGroup>
            <dxnb:NavBarGroup Name="Group3" Text="Group3" />
            <dxnb:NavBarGroup Name="Group4" Text="Group4" />
            <dxnb:NavBarGroup Name="Group5" Text="Group5">
              <ContentTemplate>
                <dxcp:ASPxCallbackPanel ID="cbpRecentList" runat="server" ClientInstanceName="cbpRecentList" OnCallback="cbpRecentList_CallBack">
                  <PanelCollection>
                    <dxp:PanelContent runat="server">
                      <dxe:ASPxListBox ID="lstRecentFunctions" runat="server" DataSourceID="dsRecentRules" TextField="RuleCleanName" ValueField="RuleId" />
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxcp:ASPxCallbackPanel>
              </ContentTemplate>
            </dxnb:NavBarGroup>
          </Groups>
        </dxnb:ASPxNavBar>
        <dxcb:ASPxCallback ID="cbkAddToRecentUsed" runat="server" ClientInstanceName="cbkAddToRecentUsed" OnCallback="c_cbkAddToRecentUsed_Callback">
          <ClientSideEvents CallbackComplete="function(s,e){cbpRecentList.PerformCallback('');}" />
        </dxcb:ASPxCallback>
      </dxp:PanelContent>
    </PanelCollection>
  </dxcp:ASPxCallbackPanel>
  <dxpc:ASPxPopupControl ID="popSelectSchema" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
        <dxe:ASPxListBox ID="lstSelectSchema" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="popSelectSchemaAndClose" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
        <dxe:ASPxListBox ID="lstSelectAndCloseSchema" runat="server" ClientInstanceName="c_lstSelectAndCloseSchema" DataSourceID="dsSchema" TextField="SchemaName" ValueField="SchemaName" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
</form>
</body>
</html>

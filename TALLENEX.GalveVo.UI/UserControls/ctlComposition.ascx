<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlComposition" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxClasses" TagPrefix="dxw" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView.Export" TagPrefix="dxwgv2" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxLoadingPanel" TagPrefix="dxlp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxSplitter" TagPrefix="dxsp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTabControl" TagPrefix="dxtc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTimer" TagPrefix="dxt" %>
<script type="text/javascript">
  // The composition grid's column-name filter box (hdrCompositionHeaderTitleTemplate) restarts the timer at each key; when
  // it ticks, cbpDesignView_Callback shows the columns whose name holds the box's text.
  function StartTimer(s, e, timer) {
    timer.SetEnabled(false);
    timer.SetEnabled(true);
  }
  // A sample-data cell (grdComposition_HtmlDataCellPrepared) of a data source's column, ldm.<source>.<entity> or
  // <source>.source.<entity>, makes that source the column's (cbkComposition_CallBack: ColDataSource, ColDataStore).
  function COMPOnCellClick(cell, cvId, position, dataSource, entity, field) {
    var source = dataSource == 'ldm' ? entity : dataSource;
    c_cbkComposition.PerformCallback('cvID~' + cvId + '|cvdetailID~' + position + '|ColDataSource~' + source + '|ColDataStore~' + source + '|subrulevalue~' + field);
  }
  // The rule menu's Fixed value, Attribute, Function and Rule (popActionMenu) open the fixed-value, attribute, function and
  // rule popups for the column c_hidCV holds, under the header their cbkSet...PopupHeaderText gives; they hand their choice
  // back through CloseRuleSelection_COMP, which gives it to the column (cbkComposition_CallBack: rulescope simple, a Static,
  // Attribute (its data source the ldm attribute's second part) or function entry, or conditional).
  function OpenRulePopup(popup, page, query, header) {
    popup.SetHeaderText(header);
    popup.SetContentUrl(page + '?CVID=' + document.querySelector('[id$=_lblRuleId]').textContent + '&colID=' + c_hidCV.Get('selectedcolid') + '&ruleid=' + c_hidCV.Get('selectedruleid') + query);
    popup.SetSize(1200, 660);
    popup.Show();
  }
  function CloseRuleSelection_COMP(kind, value, ruleId) {
    c_cbkComposition.PerformCallback('cvID~' + document.querySelector('[id$=_lblRuleId]').textContent + '|cvdetailID~' + c_hidCV.Get('selectedcolid')
      + '|rulescope~' + (kind == 'rule' ? 'conditional' : 'simple') + '|subruletype~' + ({ fixedvalue: 'Static', attribute: 'Attribute' }[kind] || 'R')
      + '|subruleid~' + (ruleId || 0) + '|subrulevalue~' + value + (kind == 'attribute' ? '|ColDataSource~' + value.split('.')[1] : ''));
  }
</script>
<asp:ObjectDataSource ID="dsRules" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetRulesByType">
  <SelectParameters>
    <asp:Parameter Name="process" DefaultValue="Delivery" />
    <asp:Parameter Name="subprocess" DefaultValue="Composition" />
    <asp:Parameter Name="ruletype" DefaultValue="CompositionRule" />
  </SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="dsDataSourceGroups" runat="server" TypeName="TALLENEX.GalveVo.UI.SourceData" SelectMethod="GetSourceSchemasOnly" />
<asp:ObjectDataSource ID="dsEntitiesLDMSourceList" runat="server" TypeName="TALLENEX.GalveVo.UI.MetadataHelper" SelectMethod="GetEntitiesLDMSourceListAllCustom" />
<asp:ObjectDataSource ID="dsEntitiesAllList" runat="server" TypeName="TALLENEX.GalveVo.UI.LDM" SelectMethod="GetEntitiesAGSourceListAllCustom" />
<asp:ObjectDataSource ID="dsQualities" runat="server" TypeName="TALLENEX.GalveVo.UI.MatchingHelper" SelectMethod="getCompositionQualities" />
<asp:ObjectDataSource ID="dsScope" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetScopeListAll">
  <SelectParameters><asp:Parameter Name="entityname" /></SelectParameters>
</asp:ObjectDataSource>
<dxhf:ASPxHiddenField ID="hidPageStore" runat="server" />
<dxhf:ASPxHiddenField ID="hidCV" runat="server" ClientInstanceName="c_hidCV" />
<dxrp:ASPxRoundPanel ID="ASPxRoundPanel1" runat="server" />
<dxsp:ASPxSplitter ID="compositionSplitter" runat="server">
  <Panes>
    <dxsp:SplitterPane Name="Pane1">
      <ContentCollection>
        <dxsp:SplitterContentControl ID="SplitterContentControl2" runat="server">
          <dxcp:ASPxCallbackPanel ID="cbpFinder" runat="server" ClientInstanceName="cbpCompFinder" OnCallback="cbpFinder_Callback">
            <PanelCollection>
              <dxp:PanelContent runat="server">
                <input type="button" value="New composition" onclick="var d=document.querySelector('[id$=_popupNewComposition]');if(d)d.style.display='';" />
                <dxp:ASPxPanel ID="pnlFinder" runat="server">
                  <PanelCollection>
                    <dxp:PanelContent ID="PanelContent1" runat="server">
                      <dxp:ASPxPanel ID="pnlResults" runat="server">
                        <PanelCollection>
                          <dxp:PanelContent ID="PanelContent3" runat="server">
                            <dxwgv:ASPxGridView ID="grdRuleList" runat="server" ClientInstanceName="grdCompositionList" DataSourceID="dsRules" KeyFieldName="RuleId" OnPageIndexChanged="grdRuleList_PageIndexChanged" OnCustomCallback="grdRuleList_CustomCallback" OnProcessColumnAutoFilter="grdRuleList_ProcessColumnAutoFilter">
                              <Columns>
                                <dxwgv:GridViewCommandColumn ShowSelectCheckbox="true" />
                                <dxwgv:GridViewDataTextColumn FieldName="RuleId" Caption="Id" />
                                <dxwgv:GridViewDataTextColumn FieldName="RuleName" Caption="Composition">
                                  <DataItemTemplate>
                                    <a href="javascript:void(0)" onclick="cbpCompDetail.PerformCallback('selectnewrule~<%# DataBinder.Eval(((IDataItemContainer)Container).DataItem, "RuleId") %>');"><%# Server.HtmlEncode(Convert.ToString(DataBinder.Eval(((IDataItemContainer)Container).DataItem, "RuleName"))) %></a>
                                  </DataItemTemplate>
                                </dxwgv:GridViewDataTextColumn>
                              </Columns>
                            </dxwgv:ASPxGridView>
                          </dxp:PanelContent>
                        </PanelCollection>
                      </dxp:ASPxPanel>
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxp:ASPxPanel>
              </dxp:PanelContent>
            </PanelCollection>
          </dxcp:ASPxCallbackPanel>
        </dxsp:SplitterContentControl>
      </ContentCollection>
    </dxsp:SplitterPane>
    <dxsp:SplitterPane Name="Pane2">
      <ContentCollection>
        <dxsp:SplitterContentControl ID="SplitterContentControl1" runat="server">
          <dxcp:ASPxCallbackPanel ID="cbpRuleDetail" runat="server" ClientInstanceName="cbpCompDetail" OnCallback="cbpRuleDetail_CallBack">
            <PanelCollection>
              <dxp:PanelContent ID="PanelContent5" runat="server">
                <dxe:ASPxLabel ID="lbl" runat="server" />
                <dxe:ASPxLabel ID="lblRuleId" runat="server" />
                <dxe:ASPxLabel ID="lblHead1" runat="server" />
                <dxe:ASPxLabel ID="lblHeadLabel" runat="server" />
                <dxe:ASPxButton ID="menuSave" runat="server" Text="Save" AutoPostBack="false">
                  <ClientSideEvents Click="function(s,e){cbpCompDetail.PerformCallback('save~1');}" />
                </dxe:ASPxButton>
                <dxe:ASPxButton ID="menuRunComp" runat="server" Text="Run" AutoPostBack="false">
                  <ClientSideEvents Click="function(s,e){var d=document.querySelector('[id$=_popupRunComposition]');if(d)d.style.display='';}" />
                </dxe:ASPxButton>
                <dxtc:ASPxPageControl ID="pagComposition" runat="server">
                  <TabPages>
                    <dxtc:TabPage Name="tabDesign" Text="Design">
                      <ContentCollection>
                        <dxw:ContentControl ID="ContentControl3" runat="server">
                          <dxcp:ASPxCallbackPanel ID="cbkComposition" runat="server" ClientInstanceName="c_cbkComposition" OnCallback="cbkComposition_CallBack">
                            <PanelCollection>
                              <dxp:PanelContent runat="server">
                          <dxe:ASPxLabel ID="lblMessage" runat="server" />
                          <dxsp:ASPxSplitter ID="RHSHorizSplitter" runat="server">
                            <Panes>
                              <dxsp:SplitterPane Name="Pane1">
                                <ContentCollection>
                                  <dxsp:SplitterContentControl ID="SplitterContentControl3" runat="server">
                                    <dxe:ASPxLabel ID="lblId" runat="server" />
                                    <dxe:ASPxTextBox ID="txtName" runat="server" Caption="Composition name" />
                                    <dxe:ASPxLabel ID="lblMemo" runat="server" />
                                    <dxe:ASPxMemo ID="txtMemo" runat="server" Caption="Notes" />
                                    <dxrp:ASPxRoundPanel ID="columnsGroupBox" runat="server" />
                                    <dxe:ASPxLabel ID="ASPxLabel6" runat="server" />
                                    <dxe:ASPxComboBox ID="cboFocus" runat="server" ClientInstanceName="c_cboFocus" Caption="Focus" DataSourceID="dsEntitiesAllList" TextField="ObjectFullLabel" ValueField="ObjectId">
                                      <ClientSideEvents SelectedIndexChanged="function(s,e){c_cboDefaultDS.SetEnabled(s.GetText().indexOf('LDM')>=0);cbpScopeRefresh.PerformCallback(s.GetText());}" />
                                      <Columns>
                                        <dxe:ListBoxColumn FieldName="ObjectFullLabel" />
                                        <dxe:ListBoxColumn FieldName="ObjectType" Visible="false" />
                                        <dxe:ListBoxColumn FieldName="ObjectFullName" Visible="false" />
                                      </Columns>
                                    </dxe:ASPxComboBox>
                                    <dxe:ASPxLabel ID="lblDataSource" runat="server" />
                                    <dxe:ASPxComboBox ID="cboDefaultDS" runat="server" ClientInstanceName="c_cboDefaultDS" Caption="Default data source" DataSourceID="dsDataSourceGroups" TextField="SchemaName" ValueField="SchemaName" />
                                    <dxe:ASPxLabel ID="ASPxLabel5" runat="server" />
                                    <dxcp:ASPxCallbackPanel ID="cbpScopeRefresh" runat="server" ClientInstanceName="cbpScopeRefresh" OnCallback="cbpScopeRefresh_CallBack">
                                      <PanelCollection>
                                        <dxp:PanelContent runat="server">
                                    <dxe:ASPxComboBox ID="cboScope" runat="server" Caption="Scope" DataSourceID="dsScope" TextField="Label" ValueField="TagId" />
                                        </dxp:PanelContent>
                                      </PanelCollection>
                                    </dxcp:ASPxCallbackPanel>
                                    <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
                                    <dxe:ASPxDropDownEdit ID="cboRefDataSource" runat="server" Caption="Reference data sources">
                                      <DropDownWindowTemplate>
                                        <dxe:ASPxListBox ID="lstRefDataSource" runat="server" DataSourceID="dsEntitiesLDMSourceList" SelectionMode="CheckColumn" TextField="ObjectFullLabel" ValueField="ObjectId" />
                                      </DropDownWindowTemplate>
                                    </dxe:ASPxDropDownEdit>
                                    <dxe:ASPxLabel ID="ASPxLabel7" runat="server" />
                                    <dxe:ASPxComboBox ID="cboDefaultSourceQuality" runat="server" Caption="Default source matching quality" DataSourceID="dsQualities" TextField="Name" ValueField="Id" />
                                    <dxe:ASPxLabel ID="ASPxLabel4" runat="server" />
                                    <dxe:ASPxDropDownEdit ID="cboDataSource" runat="server" Caption="Data sources" />
                                    <dxe:ASPxLabel ID="lblMinQlty" runat="server" />
                                    <dxe:ASPxComboBox ID="cboOtherSourcesQuality" runat="server" Caption="Other sources matching quality" DataSourceID="dsQualities" TextField="Name" ValueField="Id" />
                                  </dxsp:SplitterContentControl>
                                </ContentCollection>
                              </dxsp:SplitterPane>
                              <dxsp:SplitterPane Name="Pane2">
                                <ContentCollection>
                                  <dxsp:SplitterContentControl ID="SplitterContentControl4" runat="server">
                                    <input type="button" value="Add columns" onclick="if(c_cboFocus.GetValue()!=null)cbkSetColPickerPopupHeaderText.PerformCallback(c_cboFocus.GetText());" />
                                    <dxcp:ASPxCallbackPanel ID="cbpDesignView" runat="server" ClientInstanceName="cbpDesignView" OnCallback="cbpDesignView_Callback">
                                      <PanelCollection>
                                        <dxp:PanelContent runat="server">
                                    <dxt:ASPxTimer ID="CompTimer" runat="server" ClientInstanceName="CompTimer" Interval="600">
                                      <ClientSideEvents Tick="function(s,e){s.SetEnabled(false);cbpDesignView.PerformCallback('Filter');}" />
                                    </dxt:ASPxTimer>
                                    <dxwgv:ASPxGridView ID="grdComposition" runat="server" Settings-ShowTitlePanel="true" OnPageIndexChanged="grdComposition_PageIndexChanged" OnHtmlDataCellPrepared="grdComposition_HtmlDataCellPrepared">
                                      <Templates>
                                        <TitlePanel>
                                          <dxe:ASPxButton ID="btnShowSampleData" runat="server" Text="Show sample data" AutoPostBack="false">
                                            <ClientSideEvents Click="function(s,e){c_cbkComposition.PerformCallback('SampleData~1|Show~1');}" />
                                          </dxe:ASPxButton>
                                          <dxe:ASPxButton ID="btnHideSampleData" runat="server" Visible="false" Text="Hide sample data" AutoPostBack="false">
                                            <ClientSideEvents Click="function(s,e){c_cbkComposition.PerformCallback('SampleData~1|Hide~1');}" />
                                          </dxe:ASPxButton>
                                          <dxe:ASPxButton ID="btnRefreshSampleData" runat="server" Visible="false" Text="Refresh sample data" AutoPostBack="false">
                                            <ClientSideEvents Click="function(s,e){c_cbkComposition.PerformCallback('SampleData~1|Refresh~1');}" />
                                          </dxe:ASPxButton>
                                        </TitlePanel>
                                      </Templates>
                                    </dxwgv:ASPxGridView>
                                        </dxp:PanelContent>
                                      </PanelCollection>
                                    </dxcp:ASPxCallbackPanel>
                                  </dxsp:SplitterContentControl>
                                </ContentCollection>
                              </dxsp:SplitterPane>
                            </Panes>
                          </dxsp:ASPxSplitter>
                              </dxp:PanelContent>
                            </PanelCollection>
                          </dxcp:ASPxCallbackPanel>
                        </dxw:ContentControl>
                      </ContentCollection>
                    </dxtc:TabPage>
                    <dxtc:TabPage Name="tabPreview" Text="Preview">
                      <ContentCollection>
                        <dxw:ContentControl ID="ContentControl2" runat="server">
                          <input type="button" value="Load preview" onclick="cbpLoadPreview.PerformCallback('load~1');" />
                          <dxcp:ASPxCallbackPanel ID="cbpLoadPreview" runat="server" ClientInstanceName="cbpLoadPreview" OnCallback="cbpLoadPreview_Callback">
                          <PanelCollection>
                          <dxp:PanelContent runat="server">
                          <dxwgv2:ASPxGridViewExporter ID="grdPreviewExp" runat="server" />
                          <dxwgv:ASPxGridView ID="grdPreview" runat="server" />
                          </dxp:PanelContent>
                          </PanelCollection>
                          </dxcp:ASPxCallbackPanel>
                          <dxlp:ASPxLoadingPanel ID="loadingPanel" runat="server" />
                        </dxw:ContentControl>
                      </ContentCollection>
                    </dxtc:TabPage>
                  </TabPages>
                </dxtc:ASPxPageControl>
              </dxp:PanelContent>
            </PanelCollection>
          </dxcp:ASPxCallbackPanel>
        </dxsp:SplitterContentControl>
      </ContentCollection>
    </dxsp:SplitterPane>
  </Panes>
</dxsp:ASPxSplitter>
<dxpc:ASPxPopupControl ID="errpopup" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
      <dxe:ASPxLabel ID="errmessage" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popColQuantity" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
      <dxe:ASPxLabel ID="ASPxLabel10" runat="server" />
      <dxe:ASPxTextBox ID="txtColQty" runat="server" />
      <dxe:ASPxButton ID="btnCreateCols" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popColumnSelection" runat="server" />
<dxcb:ASPxCallback ID="cbkLoadColumnPicker" runat="server" />
<dxpc:ASPxPopupControl ID="popColumnPicker" runat="server" ClientInstanceName="c_popColumnPicker" />
<dxm:ASPxPopupMenu ID="popMenu" runat="server" />
<%-- The column and rule menus the composition grid opens on a right click (grdComposition_HtmlDataCellPrepared), acting on the
     column whose position c_hidCV holds through cbkComposition_CallBack. --%>
<dxm:ASPxPopupMenu ID="popCompGridContextMenu" runat="server" ClientInstanceName="c_popCompGridContextMenu">
  <Items>
    <dxm:MenuItem Name="primary" Text="Primary column" />
    <dxm:MenuItem Name="delete" Text="Delete column" />
  </Items>
  <ClientSideEvents ItemClick="function(s,e){s.Hide();var c=c_hidCV.Get('selectedcol');if(e.item.name=='delete')c_cbkComposition.PerformCallback('DirectDeleteCol~'+c);else c_cbkComposition.PerformCallback('cvID~'+document.querySelector('[id$=_lblRuleId]').textContent+'|cvdetailID~'+c+'|defaultcol~'+c);}" />
</dxm:ASPxPopupMenu>
<dxpc:ASPxPopupControl ID="popupNewComposition" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
      <dxe:ASPxLabel ID="lblCompositionName" runat="server" />
      <dxe:ASPxTextBox ID="txtNewName" runat="server" Caption="Composition name" />
      <dxe:ASPxLabel ID="lblNewRuleMessage" runat="server" />
      <input type="button" value="Create" onclick="cbkNewComposition.PerformCallback('new~1');" />
      <dxcb:ASPxCallback ID="cbkNewComposition" runat="server" ClientInstanceName="cbkNewComposition" OnCallback="cbkNewComposition_Callback">
        <ClientSideEvents CallbackComplete="function(s,e){if(parseInt(e.result,10)>0){document.querySelector('[id$=_popupNewComposition]').style.display='none';grdCompositionList.PerformCallback('newruleid~'+e.result);cbpCompDetail.PerformCallback('selectnewrule~'+e.result);}else{alert(e.result=='-1'?'A composition with this name exists already.':'The name is not valid.');}}" />
      </dxcb:ASPxCallback>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popupRunComposition" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl4" runat="server">
      <dxe:ASPxLabel ID="ASPxLabel12" runat="server" />
      <dxe:ASPxMemo ID="txtRunNote" runat="server" Caption="Composition note" />
      <dxe:ASPxLabel ID="lblRunMessage" runat="server" />
      <input type="button" value="Run" onclick="cbkRunComposition.PerformCallback('runcomp~'+document.querySelector('[id$=_lblRuleId]').textContent);" />
      <dxcb:ASPxCallback ID="cbkRunComposition" runat="server" ClientInstanceName="cbkRunComposition" OnCallback="cbkRunComposition_Callback">
        <ClientSideEvents CallbackComplete="function(s,e){alert({'-1':'The composition is not complete.','-2':'A run is waiting already.','-3':'A run is in process.','0':'Composition job scheduled - view its status in the Dashboard.'}[e.result]);}" />
      </dxcb:ASPxCallback>
      <dxcb:ASPxCallback ID="cbkLoadFixedValue" runat="server" />
      <dxcb:ASPxCallback ID="cbkLoadAttribute" runat="server" />
      <dxcb:ASPxCallback ID="cbkLoadFunction" runat="server" />
      <dxcb:ASPxCallback ID="cbkLoadRule" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popRuleSelection" runat="server" ClientInstanceName="c_popRuleSelection" />
<dxpc:ASPxPopupControl ID="popSelectSimpleRule" runat="server" ClientInstanceName="c_popSelectSimpleRule" />
<dxpc:ASPxPopupControl ID="popRuleAttributeSelection" runat="server" ClientInstanceName="c_popRuleAttributeSelection" />
<dxpc:ASPxPopupControl ID="popRuleFixedValueEntry" runat="server" ClientInstanceName="c_popRuleFixedValueEntry" />
<dxm:ASPxPopupMenu ID="popActionMenu" runat="server" ClientInstanceName="c_popActionMenu">
  <Items>
    <dxm:MenuItem Name="fixedvalue" Text="Fixed value" />
    <dxm:MenuItem Name="attribute" Text="Attribute" />
    <dxm:MenuItem Name="function" Text="Function" />
    <dxm:MenuItem Name="rule" Text="Rule" />
    <dxm:MenuItem Name="remove" Text="Remove rule" />
  </Items>
  <ClientSideEvents ItemClick="function(s,e){s.Hide();var c=c_hidCV.Get('selectedcolname');if(e.item.name=='fixedvalue')cbkSetFixedValuePopupHeaderText.PerformCallback(c);else if(e.item.name=='attribute')cbkSetAttributePopupHeaderText.PerformCallback(c);else if(e.item.name=='function')cbkSetFunctionPopupHeaderText.PerformCallback(c);else if(e.item.name=='rule')cbkSetRulePopupHeaderText.PerformCallback(c);else c_cbkComposition.PerformCallback('RemoveRule~'+c_hidCV.Get('selectedcolid')+'|cvID~'+document.querySelector('[id$=_lblRuleId]').textContent);}" />
</dxm:ASPxPopupMenu>
<dxpc:ASPxPopupControl ID="saveWarnpopup" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl7" runat="server">
      <dxlp:ASPxLoadingPanel ID="lpWarnMessage" runat="server" />
      <dxe:ASPxLabel ID="lblWarnMessage" runat="server" />
      <%-- Leaving the tab with a renamed column (the shell's menu, mainAppMenu.cpIsDirty) saves the composition, then opens the chosen tab. --%>
      <dxcb:ASPxCallback ID="cbkIsDirtySave" runat="server" ClientInstanceName="cbkIsDirtySave" OnCallback="cbkIsDirtySave_Callback">
        <ClientSideEvents CallbackComplete="function(s,e){mainAppMenu.cpIsDirty=false;document.forms[0].submit();}" />
      </dxcb:ASPxCallback>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxm:ASPxMenu ID="popContextMenu" runat="server" OnItemClick="popContextMenu_ItemClick" />
<dxm:ASPxMenu ID="mnuToolbar" runat="server" OnItemClick="mnuToolbar_ItemClick" />
<dxcb:ASPxCallback ID="cbkSetFixedValuePopupHeaderText" runat="server" ClientInstanceName="cbkSetFixedValuePopupHeaderText" OnCallback="cbkSetFixedValuePopupHeaderText_Callback">
  <ClientSideEvents CallbackComplete="function(s,e){OpenRulePopup(c_popRuleFixedValueEntry,'popRuleFixedValueEntry.aspx','&rulescope=simple&proc=COMP&coltype=fixedvalue&parentPopup=c_popRuleFixedValueEntry&returnJSMethod=CloseRuleSelection_COMP',e.result);}" />
</dxcb:ASPxCallback>
<dxcb:ASPxCallback ID="cbkSetAttributePopupHeaderText" runat="server" ClientInstanceName="cbkSetAttributePopupHeaderText" OnCallback="cbkSetAttributePopupHeaderText_Callback">
  <ClientSideEvents CallbackComplete="function(s,e){OpenRulePopup(c_popRuleAttributeSelection,'popRuleAttributeSelection.aspx','&rulescope=attribute&proc=COMP&coltype=ldm&parentPopup=c_popRuleAttributeSelection&returnJSMethod=CloseRuleSelection_COMP',e.result);}" />
</dxcb:ASPxCallback>
<dxcb:ASPxCallback ID="cbkSetFunctionPopupHeaderText" runat="server" ClientInstanceName="cbkSetFunctionPopupHeaderText" OnCallback="cbkSetFunctionPopupHeaderText_Callback">
  <ClientSideEvents CallbackComplete="function(s,e){OpenRulePopup(c_popSelectSimpleRule,'popSimpleRuleSelector.aspx','&rulescope=simple&proc=COMP&coltype=function&parentPopup=c_popSelectSimpleRule&returnJSMethod=CloseRuleSelection_COMP',e.result);}" />
</dxcb:ASPxCallback>
<dxcb:ASPxCallback ID="cbkSetRulePopupHeaderText" runat="server" ClientInstanceName="cbkSetRulePopupHeaderText" OnCallback="cbkSetRulePopupHeaderText_Callback">
  <ClientSideEvents CallbackComplete="function(s,e){OpenRulePopup(c_popRuleSelection,'popRuleSelection.aspx','&rulescope=complex&proc=COMP&process=Delivery&subprocess=Composition&coltype=rule&parentPopup=c_popRuleSelection&returnJSMethod=CloseRuleSelection_COMP',e.result);}" />
</dxcb:ASPxCallback>
<%-- Add columns: the column picker opens in c_popColumnPicker under the header this callback gives, for the chosen focus. --%>
<dxcb:ASPxCallback ID="cbkSetColPickerPopupHeaderText" runat="server" ClientInstanceName="cbkSetColPickerPopupHeaderText" OnCallback="cbkSetColPickerPopupHeaderText_Callback">
  <ClientSideEvents CallbackComplete="function(s,e){var p=c_popColumnPicker;p.SetHeaderText(e.result);p.SetContentUrl('popColumnPicker.aspx?cvid='+document.querySelector('[id$=_lblRuleId]').textContent+'&focusid='+c_cboFocus.GetValue()+'&focustext='+encodeURIComponent(c_cboFocus.GetText())+'&defaultdatasource='+encodeURIComponent(c_cboDefaultDS.GetText()));p.SetSize(800,500);p.Show();p.UpdatePosition();}" />
</dxcb:ASPxCallback>

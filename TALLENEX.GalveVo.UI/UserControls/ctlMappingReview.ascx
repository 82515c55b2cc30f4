<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlMappingReview" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxNavBar" TagPrefix="dxnb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxSplitter" TagPrefix="dxsp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<dxe:ASPxListBox ID="LdmLst" runat="server" OnCallback="LdmLst_Callback" />
<dxe:ASPxListBox ID="SrcLst" runat="server" OnCallback="SrcLst_Callback" />
<asp:ObjectDataSource ID="dsLDMSchema" runat="server" TypeName="TALLENEX.GalveVo.UI.MetadataHelper" SelectMethod="GetLdmEntityTreeview" />
<asp:ObjectDataSource ID="dsSourceSchemas" runat="server" TypeName="TALLENEX.GalveVo.UI.MetadataHelper" SelectMethod="GetSourceEntityTreeview" />
<dxrp:ASPxRoundPanel ID="rplHeader" runat="server">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent1" runat="server">
      <dxcp:ASPxCallbackPanel ID="MainCbPnl" runat="server" ClientInstanceName="MainCbPnl" OnCallback="MainCbPnl_CallBack">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent2" runat="server">
            <dxsp:ASPxSplitter ID="mappingReviewSplitter" runat="server">
              <Panes>
                <dxsp:SplitterPane Name="Pane1">
                  <ContentCollection>
                    <dxsp:SplitterContentControl ID="SplitterContentControl1" runat="server">
                      <dxe:ASPxButton ID="cmdClear" runat="server" Text="Clear" AutoPostBack="False">
                        <ClientSideEvents Click="function(s,e){MainCbPnl.PerformCallback('Clear~1');}" />
                      </dxe:ASPxButton>
                      <dxe:ASPxButton ID="cmdApply" runat="server" Text="Apply" AutoPostBack="False">
                        <ClientSideEvents Click="function(s,e){MapDtlCbPnl.PerformCallback('Apply~1');}" />
                      </dxe:ASPxButton>
                      <dxcp:ASPxCallbackPanel ID="cbpSource" runat="server" OnCallback="cbpSource_CallBack">
                        <PanelCollection>
                          <dxp:PanelContent ID="PanelContent4" runat="server">
                            <dxnb:ASPxNavBar ID="navSearch" runat="server">
                              <Groups>
                                <dxnb:NavBarGroup Name="Group1" Text="Group1">
                                  <ContentTemplate>
                                    <dxwtl:ASPxTreeList ID="SrcTl" runat="server" DataSourceID="dsSourceSchemas" KeyFieldName="Field" ParentFieldName="ParentID" OnDataBound="SrcTl_DataBound">
                                      <Columns>
                                        <dxwtl:TreeListDataColumn FieldName="FieldLabel" Caption="Source" />
                                      </Columns>
                                      <SettingsSelection Enabled="True" />
                                    </dxwtl:ASPxTreeList>
                                  </ContentTemplate>
                                </dxnb:NavBarGroup>
                                <dxnb:NavBarGroup Name="Group2" Text="Group2">
                                  <ContentTemplate>
                                    <dxwtl:ASPxTreeList ID="LdmTl" runat="server" DataSourceID="dsLDMSchema" KeyFieldName="Field" ParentFieldName="ParentID">
                                      <Columns>
                                        <dxwtl:TreeListDataColumn FieldName="FieldLabel" Caption="LDM" />
                                      </Columns>
                                      <SettingsSelection Enabled="True" />
                                    </dxwtl:ASPxTreeList>
                                  </ContentTemplate>
                                </dxnb:NavBarGroup>
                              </Groups>
                            </dxnb:ASPxNavBar>
                          </dxp:PanelContent>
                        </PanelCollection>
                      </dxcp:ASPxCallbackPanel>
                    </dxsp:SplitterContentControl>
                  </ContentCollection>
                </dxsp:SplitterPane>
                <dxsp:SplitterPane Name="Pane2">
                  <ContentCollection>
                    <dxsp:SplitterContentControl ID="SplitterContentControl2" runat="server">
                      <dxcp:ASPxCallbackPanel ID="MapDtlCbPnl" runat="server" ClientInstanceName="MapDtlCbPnl" OnCallback="MapDtlCbPnl_Callback">
                        <PanelCollection>
                          <dxp:PanelContent ID="PanelContent3" runat="server">
                            <dxwgv:ASPxGridView ID="MapDtlGv" runat="server" KeyFieldName="VersionId" OnBeforePerformDataSelect="MapDtlGv_BeforePerformDataSelect" />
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
    </dxp:PanelContent>
  </PanelCollection>
</dxrp:ASPxRoundPanel>

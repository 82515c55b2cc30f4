<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlDistribution" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxClasses" TagPrefix="dxw" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxSplitter" TagPrefix="dxsp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTabControl" TagPrefix="dxtc" %>
<%@ Register Src="~/UserControls/StorageDetail.ascx" TagPrefix="uc" TagName="StorageDetail" %>
<%@ Register Src="~/UserControls/ctlFolderSelection.ascx" TagPrefix="uc" TagName="ctlFolderSelection" %>
<asp:ObjectDataSource ID="dsDFD" runat="server" TypeName="TALLENEX.GalveVo.Distribution.Helpers.DistributionFileDefinitionHelper" SelectMethod="GetDistributionFileDefinitions" />
<asp:ObjectDataSource ID="dsFileFormats" runat="server" TypeName="TALLENEX.GalveVo.Service.Import.ImportHelpers.ImportDataFileFormatAdmin" SelectMethod="GetFileFormatsForDistribution" />
<asp:ObjectDataSource ID="dsFileFormatTypes" runat="server" />
<asp:ObjectDataSource ID="dsFileLocs" runat="server" TypeName="TALLENEX.GalveVo.Service.Import.ImportHelpers.ImportDataFileLocationAdmin" SelectMethod="GetFileLocations" />
<asp:ObjectDataSource ID="dsFTPLocs" runat="server" TypeName="TALLENEX.GalveVo.Service.Import.ImportHelpers.ImportDataFileFtpLocationAdmin" SelectMethod="GetFileFtpLocations" />
<asp:ObjectDataSource ID="dsDataSubTypes" runat="server" />
<asp:ObjectDataSource ID="dsCompositionRules" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetRulesByType">
  <SelectParameters>
    <asp:Parameter Name="process" DefaultValue="Delivery" />
    <asp:Parameter Name="subprocess" DefaultValue="Composition" />
    <asp:Parameter Name="ruletype" DefaultValue="CompositionRule" />
  </SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="TagTypesObjDS" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetTagTypes" />
<asp:ObjectDataSource ID="TagsObjDS" runat="server" TypeName="TALLENEX.GalveVo.UI.Rules" SelectMethod="GetTags">
  <SelectParameters><asp:Parameter Name="tagtypeId" Type="Int64" DefaultValue="0" /></SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="dsExceptionSeverity" runat="server" />
<asp:ObjectDataSource ID="dsExceptionStatus" runat="server" />
<asp:ObjectDataSource ID="dsReleaseIntervals" runat="server" />
<dxrp:ASPxRoundPanel ID="rpnlHeader" runat="server">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent3" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbpDistribution" runat="server" ClientInstanceName="cbpDistribution" OnCallback="cbpDistribution_Callback">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContentDistribution" runat="server">
            <dxsp:ASPxSplitter ID="distributionSplitter" runat="server">
              <Panes>
                <dxsp:SplitterPane Name="Pane1">
                  <ContentCollection>
                    <dxsp:SplitterContentControl ID="LHSPane" runat="server">
                      <dxwgv:ASPxGridView ID="grdDistributions" runat="server" DataSourceID="dsDFD" KeyFieldName="FileDistributionId">
                        <Columns>
                          <dxwgv:GridViewCommandColumn ShowSelectCheckbox="true" />
                          <dxwgv:GridViewDataTextColumn FieldName="FileDistributionName" Caption="Distribution" />
                        </Columns>
                        <SettingsBehavior AllowSelectSingleRowOnly="true" AllowSelectByRowClick="true" />
                      </dxwgv:ASPxGridView>
                    </dxsp:SplitterContentControl>
                  </ContentCollection>
                </dxsp:SplitterPane>
                <dxsp:SplitterPane Name="Pane2">
                  <ContentCollection>
                    <dxsp:SplitterContentControl ID="SplitterContentControl1" runat="server">
                      <dxm:ASPxMenu ID="mnuToolbar" runat="server">
                        <Items>
                          <dxm:MenuItem Name="new" Text="New" />
                          <dxm:MenuItem Name="save" Text="Save" />
                        </Items>
                        <ClientSideEvents ItemClick="function(s,e){e.processOnServer=false;cbpDistribution.PerformCallback(e.item.name=='new'?'newfdd~1':'save~1');}" />
                      </dxm:ASPxMenu>
                      <dxe:ASPxLabel ID="lblMessage" runat="server" />
                      <dxcp:ASPxCallbackPanel ID="cbpDistributionTab" runat="server" OnCallback="CbpDistributionTabCallback">
                        <PanelCollection>
                          <dxp:PanelContent ID="PanelContentDistributionTab" runat="server">
                            <dxtc:ASPxPageControl ID="pgcMain" runat="server">
                              <TabPages>
                                <dxtc:TabPage Name="Tab1" Text="Tab1">
                                  <ContentCollection>
                                    <dxw:ContentControl ID="ContentControl3" runat="server">
                                      <dxp:ASPxPanel ID="pnlDistributionFields" runat="server">
                                        <PanelCollection>
                                          <dxp:PanelContent ID="PanelContent13" runat="server">
                                            <dxe:ASPxLabel ID="ASPxLabel4" runat="server" />
                                            <dxe:ASPxTextBox ID="txtDefinitionName" runat="server" />
                                            <dxe:ASPxLabel ID="ASPxLabel17" runat="server" />
                                            <dxe:ASPxTextBox ID="txtFileShortDesc" runat="server" />
                                            <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
                                            <dxe:ASPxComboBox ID="cboDFDFileFormats" runat="server" DataSourceID="dsFileFormats" ValueField="FileFormaId" TextField="Description" />
                                            <dxe:ASPxButton ID="btnFDDCustom" runat="server" />
                                            <dxe:ASPxLabel ID="ASPxLabel20" runat="server" />
                                            <dxe:ASPxComboBox ID="cboTagTypes" runat="server" DataSourceID="TagTypesObjDS" ValueField="TagTypeId" TextField="TagTypeName" />
                                            <dxe:ASPxLabel ID="ASPxLabel11" runat="server" />
                                            <dxcp:ASPxCallbackPanel ID="cbpRefreshTags" runat="server" OnCallback="CbpRefreshTagsCallback" />
                                            <dxe:ASPxComboBox ID="cboTags" runat="server" DataSourceID="TagsObjDS" ValueField="LookUpId" TextField="LookUpValue" />
                                            <dxrp:ASPxRoundPanel ID="rpException" runat="server" />
                                            <dxe:ASPxDropDownEdit ID="cboSeverity" runat="server">
                                              <DropDownWindowTemplate>
                                                <dxe:ASPxListBox ID="lstSeverity" runat="server" />
                                              </DropDownWindowTemplate>
                                            </dxe:ASPxDropDownEdit>
                                            <dxe:ASPxCheckBox ID="chkHold" runat="server" />
                                            <dxe:ASPxSpinEdit ID="spnIntervalValue" runat="server" />
                                            <dxe:ASPxComboBox ID="cboIntervalUnit" runat="server" />
                                            <dxrp:ASPxRoundPanel ID="rpRelease" runat="server" />
                                            <dxe:ASPxComboBox ID="cboStatus" runat="server" />
                                            <dxe:ASPxCheckBox ID="chkRelease" runat="server" />
                                          </dxp:PanelContent>
                                        </PanelCollection>
                                      </dxp:ASPxPanel>
                                    </dxw:ContentControl>
                                  </ContentCollection>
                                </dxtc:TabPage>
                                <dxtc:TabPage Name="Tab2" Text="Tab2">
                                  <ContentCollection>
                                    <dxw:ContentControl ID="ContentControl2" runat="server">
                                      <dxcp:ASPxCallbackPanel ID="cbpComposition" runat="server" OnCallback="CbpCompositionCallback" />
                                      <dxp:ASPxPanel ID="pnlComposition" runat="server">
                                        <PanelCollection>
                                          <dxp:PanelContent ID="PanelContent1" runat="server">
                                            <dxp:ASPxPanel ID="pnlResults" runat="server">
                                              <PanelCollection>
                                                <dxp:PanelContent ID="PanelContent2" runat="server">
                                                  <dxe:ASPxLabel ID="ASPxLabel5" runat="server" />
                                                  <dxe:ASPxTextBox ID="txtCurrentComposition" runat="server" />
                                                  <dxe:ASPxButton ID="ASPxButton1" runat="server" />
                                                  <dxwgv:ASPxGridView ID="grdCompositions" runat="server" DataSourceID="dsCompositionRules" KeyFieldName="RuleId">
  <Columns>
    <dxwgv:GridViewCommandColumn ShowSelectCheckbox="true" />
    <dxwgv:GridViewDataTextColumn FieldName="RuleName" Caption="Composition" />
  </Columns>
  <SettingsBehavior AllowSelectSingleRowOnly="true" />
</dxwgv:ASPxGridView>
                                                </dxp:PanelContent>
                                              </PanelCollection>
                                            </dxp:ASPxPanel>
                                          </dxp:PanelContent>
                                        </PanelCollection>
                                      </dxp:ASPxPanel>
                                    </dxw:ContentControl>
                                  </ContentCollection>
                                </dxtc:TabPage>
                                <dxtc:TabPage Name="Tab3" Text="Tab3">
                                  <ContentCollection>
                                    <dxw:ContentControl ID="ContentControl1" runat="server">
                                      <dxcp:ASPxCallbackPanel ID="cbpLocation" runat="server">
                                        <PanelCollection>
                                          <dxp:PanelContent ID="PanelContent10" runat="server">
                                            <dxe:ASPxComboBox ID="cbxStorageType" runat="server">
  <Items>
    <dxe:ListEditItem Text="File system" Value="0" />
    <dxe:ListEditItem Text="FTP" Value="1" />
    <dxe:ListEditItem Text="Database" Value="2" />
  </Items>
</dxe:ASPxComboBox>
                                            <asp:MultiView ID="locationView" runat="server">
                                              <asp:View ID="fileLocationView" runat="server">
                                                <dxcp:ASPxCallbackPanel ID="cbpFileLocation" runat="server" OnCallback="CbpFileLocationCallback">
                                                  <PanelCollection>
                                                    <dxp:PanelContent ID="PanelContent4" runat="server">
                                                      <dxe:ASPxTextBox ID="txtCurrentFileLocation" runat="server" />
                                                      <dxe:ASPxButton ID="cmdClear" runat="server" />
                                                      <dxwgv:ASPxGridView ID="grdFileLocs" runat="server" DataSourceID="dsFileLocs" KeyFieldName="LocationId" OnHtmlEditFormCreated="GrdFileLocsHtmlEditFormCreated" OnRowInserting="GrdFileLocsRowInserting" OnRowUpdating="GrdFileLocsRowUpdating">
                                                        <Columns>
                                                          <dxwgv:GridViewDataTextColumn FieldName="LocationName">
                                                            <EditItemTemplate>
                                                              <dxe:ASPxButtonEdit ID="btnFileLocPopup" runat="server" />
                                                            </EditItemTemplate>
                                                          </dxwgv:GridViewDataTextColumn>
                                                        </Columns>
                                                        <Templates>
                                                          <EditForm>
                                                            <uc:StorageDetail ID="storageFileSysDetail" runat="server" />
                                                          </EditForm>
                                                        </Templates>
                                                      </dxwgv:ASPxGridView>
                                                    </dxp:PanelContent>
                                                  </PanelCollection>
                                                </dxcp:ASPxCallbackPanel>
                                              </asp:View>
                                              <asp:View ID="ftpLocationView" runat="server">
                                                <dxcp:ASPxCallbackPanel ID="cbpFtpLocation" runat="server" OnCallback="CbpFtpLocationCallback" />
                                                <dxe:ASPxTextBox ID="txtCurrentFTPLocation" runat="server" />
                                                <dxe:ASPxButton ID="ASPxButton3" runat="server" />
                                                <dxwgv:ASPxGridView ID="grdFtpLocs" runat="server" DataSourceID="dsFTPLocs" KeyFieldName="LocationId" OnHtmlEditFormCreated="GrdFtpLocsHtmlEditFormCreated" OnRowInserting="GrdFtpLocsRowInserting" OnRowUpdating="GrdFtpLocsRowUpdating" />
                                              </asp:View>
                                              <asp:View ID="databaseConnectionView" runat="server">
                                                <uc:StorageDetail ID="storageDatabaseConnection" runat="server" />
                                              </asp:View>
                                            </asp:MultiView>
                                          </dxp:PanelContent>
                                        </PanelCollection>
                                      </dxcp:ASPxCallbackPanel>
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
            <dxpc:ASPxPopupControl ID="errpopup" runat="server" ClientInstanceName="errpopup">
              <ContentCollection>
                <dxpc:PopupControlContentControl ID="PopupControlContentControl7" runat="server">
                  <dxe:ASPxLabel ID="errmessage" runat="server" ClientInstanceName="errmessage" />
                </dxpc:PopupControlContentControl>
              </ContentCollection>
            </dxpc:ASPxPopupControl>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </dxp:PanelContent>
  </PanelCollection>
</dxrp:ASPxRoundPanel>
<dxpc:ASPxPopupControl ID="popFileFormats" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
      <dxm:ASPxMenu ID="ASPxMenu1" runat="server" />
      <dxcp:ASPxCallbackPanel ID="cbpFileFormat" runat="server" OnCallback="CbpFileFormatCallBack" />
      <dxwgv:ASPxGridView ID="grdFileFormats" runat="server" DataSourceID="dsFileFormats" KeyFieldName="FileFormaId" />
      <dxcp:ASPxCallbackPanel ID="cbpResetFileFormatFields" runat="server" OnCallback="CbpResetFileFormatFieldsCallBack" />
      <dxe:ASPxLabel ID="ASPxLabel18" runat="server" />
      <dxe:ASPxTextBox ID="txtFileFormatName" runat="server" />
      <dxe:ASPxLabel ID="lblFileType" runat="server" />
      <dxe:ASPxComboBox ID="cboFileType" runat="server" />
      <dxp:ASPxPanel ID="pnlXSD" runat="server">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent5" runat="server">
            <dxe:ASPxLabel ID="ASPxLabel52" runat="server" />
            <dxe:ASPxButtonEdit ID="btnXSD" runat="server" />
            <dxp:ASPxPanel ID="pnlSubTypes" runat="server">
              <PanelCollection>
                <dxp:PanelContent ID="PanelContent6" runat="server">
                  <dxe:ASPxLabel ID="ASPxLabel53" runat="server" />
                  <dxe:ASPxComboBox ID="cboDataSubType" runat="server" />
                  <dxp:ASPxPanel ID="pnlDefFields" runat="server">
                    <PanelCollection>
                      <dxp:PanelContent ID="PanelContent7" runat="server">
                        <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
                        <dxe:ASPxCheckBox ID="chkHeader" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel3" runat="server" />
                        <dxe:ASPxTextBox ID="txtIgnoreHeaderRow" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel6" runat="server" />
                        <dxe:ASPxTextBox ID="txtIgnoreDataRow" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel7" runat="server" />
                        <dxe:ASPxTextBox ID="txtIgnoreTrailerRow" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel8" runat="server" />
                        <dxe:ASPxComboBox ID="cboHeadDelimiters" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel9" runat="server" />
                        <dxe:ASPxComboBox ID="cboBodyDelimiters" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel10" runat="server" />
                        <dxe:ASPxTextBox ID="txtHeaderRow" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel12" runat="server" />
                        <dxe:ASPxTextBox ID="txtDataRow" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel15" runat="server" />
                        <dxe:ASPxTextBox ID="txtRowStart" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel16" runat="server" />
                        <dxe:ASPxTextBox ID="txtRowEnd" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel13" runat="server" />
                        <dxe:ASPxTextBox ID="txtFileStart" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel14" runat="server" />
                        <dxe:ASPxTextBox ID="txtFileEnd" runat="server" />
                        <dxcb:ASPxCallback ID="cbkCreateNewFileFormat" runat="server" OnCallback="CbkCreateNewFileFormatCallback" />
                      </dxp:PanelContent>
                    </PanelCollection>
                  </dxp:ASPxPanel>
                </dxp:PanelContent>
              </PanelCollection>
            </dxp:ASPxPanel>
          </dxp:PanelContent>
        </PanelCollection>
      </dxp:ASPxPanel>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popSelectFileLocation" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl2" runat="server">
      <uc:ctlFolderSelection ID="FolderSelection1" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxcp:ASPxCallbackPanel ID="cbpCloseFolderSelection" runat="server" OnCallback="CbpCloseFolderSelectionCallBack" />

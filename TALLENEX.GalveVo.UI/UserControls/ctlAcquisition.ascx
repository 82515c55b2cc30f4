<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlAcquisition" %>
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
<%@ Register Src="~/UserControls/ctlImportMatchKeys.ascx" TagPrefix="uc" TagName="ctlImportMatchKeys" %>
<asp:ObjectDataSource ID="dsFIDs" runat="server" TypeName="TALLENEX.GalveVo.Service.Import.ImportHelpers.ImportDataFileImportDefinitionAdmin" SelectMethod="GetFileImportDefinitions" />
<asp:ObjectDataSource ID="dsFileFormats" runat="server" TypeName="TALLENEX.GalveVo.Service.Import.ImportHelpers.ImportDataFileFormatAdmin" SelectMethod="GetFileFormatsForAcquisition" />
<asp:ObjectDataSource ID="dsFileFormatTypes" runat="server" TypeName="TALLENEX.GalveVo.Service.Import.ImportHelpers.ImportDataFileFormatTypeAdmin" SelectMethod="GetFileFormatTypesForAcquisition" />
<asp:ObjectDataSource ID="dsFileLocs" runat="server" TypeName="TALLENEX.GalveVo.Service.Import.ImportHelpers.ImportDataFileLocationAdmin" SelectMethod="GetFileLocations" />
<asp:ObjectDataSource ID="dsFTPLocs" runat="server" TypeName="TALLENEX.GalveVo.Service.Import.ImportHelpers.ImportDataFileFtpLocationAdmin" SelectMethod="GetFileFtpLocations" />
<asp:ObjectDataSource ID="dsDataSubTypes" runat="server" TypeName="TALLENEX.GalveVo.Presentation.Helpers.AcquisitionHelper" SelectMethod="GetFileTypes">
  <SelectParameters><asp:Parameter Name="FileFormatType" /></SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="dsDataSourceGroups" runat="server" TypeName="TALLENEX.GalveVo.UI.SourceData" SelectMethod="GetSourceSchemasOnly" />
<asp:ObjectDataSource ID="dsSourceAttributesForSelection" runat="server" TypeName="TALLENEX.GalveVo.UI.SourceData" SelectMethod="GetSourceColumns">
  <SelectParameters><asp:Parameter Name="schema" /><asp:Parameter Name="entity" /></SelectParameters>
</asp:ObjectDataSource>
<dxrp:ASPxRoundPanel ID="rpnlHeader" runat="server" HeaderText="Acquisition">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent3" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbpAcquisition" runat="server" ClientInstanceName="cbpAcquisition" OnCallback="cbpAcquisition_Callback">
        <PanelCollection>
          <dxp:PanelContent runat="server">
      <dxsp:ASPxSplitter ID="mainSplitter" runat="server">
        <Panes>
          <dxsp:SplitterPane Name="Pane1">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="LHSPane" runat="server">
                <dxe:ASPxButton ID="btnNewFid" runat="server" Text="New" AutoPostBack="False">
                  <ClientSideEvents Click="function(s,e){cbpImportTabs.PerformCallback('newfid~1');}" />
                </dxe:ASPxButton>
                <dxe:ASPxButton ID="btnDeleteFid" runat="server" Text="Delete" AutoPostBack="False">
                  <ClientSideEvents Click="function(s,e){cbkDelete.PerformCallback('delete');}" />
                </dxe:ASPxButton>
                <dxwgv:ASPxGridView ID="grdFileImportDefs" runat="server" ClientInstanceName="grdFileImportDefs" DataSourceID="dsFIDs" KeyFieldName="FileImportDefinitionId" AutoGenerateColumns="False" OnPageIndexChanged="grdFileImportDefs_PageIndexChanged" OnCustomCallback="grdFileImportDefs_CustomCallback">
                  <Columns>
                    <dxwgv:GridViewCommandColumn ShowSelectCheckbox="True" />
                    <dxwgv:GridViewDataTextColumn FieldName="FileImportDefinition" Caption="File Import Definition" />
                    <dxwgv:GridViewDataTextColumn FieldName="SchemaName" Caption="Data Source" />
                    <dxwgv:GridViewDataTextColumn FieldName="FileFormatDescription" Caption="File Format" />
                    <dxwgv:GridViewDataTextColumn FieldName="ImportType" Caption="Import Mode" />
                    <dxwgv:GridViewDataCheckColumn FieldName="Enabled" Caption="Active" />
                  </Columns>
                  <SettingsBehavior AllowSelectSingleRowOnly="True" />
                  <ClientSideEvents SelectionChanged="function(s,e){cbpImportTabs.PerformCallback('fidselected~1');}" />
                  <Templates>
                    <TitlePanel>
                      <dxe:ASPxButton ID="btnShowfilter" runat="server" Text="Show filter" AutoPostBack="False">
                        <ClientSideEvents Click="function(s,e){grdFileImportDefs.PerformCallback('showFilterRow');}" />
                      </dxe:ASPxButton>
                      <dxe:ASPxButton ID="btnHidefilter" runat="server" Text="Hide filter" AutoPostBack="False" Visible="False">
                        <ClientSideEvents Click="function(s,e){grdFileImportDefs.PerformCallback('hideFilterRow');}" />
                      </dxe:ASPxButton>
                    </TitlePanel>
                  </Templates>
                </dxwgv:ASPxGridView>
              </dxsp:SplitterContentControl>
            </ContentCollection>
          </dxsp:SplitterPane>
          <dxsp:SplitterPane Name="Pane2">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="SplitterContentControl1" runat="server">
                <dxe:ASPxButton ID="menuSave" runat="server" Text="Save" AutoPostBack="False">
                  <ClientSideEvents Click="function(s,e){cbkSave.PerformCallback('save');}" />
                </dxe:ASPxButton>
                <dxe:ASPxLabel ID="lblMessage" runat="server" ClientInstanceName="lblMessage" />
                <dxcp:ASPxCallbackPanel ID="cbpImportTabs" runat="server" ClientInstanceName="cbpImportTabs" OnCallback="cbpImportTabs_Callback">
                  <PanelCollection>
                    <dxp:PanelContent runat="server">
                <dxtc:ASPxPageControl ID="pgcMain" runat="server">
                  <TabPages>
                    <dxtc:TabPage Name="Tab1" Text="Definition">
                      <ContentCollection>
                        <dxw:ContentControl ID="ContentControl3" runat="server">
                          <dxcp:ASPxCallbackPanel ID="cbpFileImportDef" runat="server" ClientInstanceName="cbpFileImportDef" OnCallback="cbpFileImportDef_Callback">
                            <PanelCollection>
                              <dxp:PanelContent runat="server">
                          <dxp:ASPxPanel ID="pnlSelectSchema" runat="server">
                            <PanelCollection>
                              <dxp:PanelContent ID="PanelContent12" runat="server">
                                <dxe:ASPxLabel ID="ASPxLabel24" runat="server" Text="Data Source" />
                                <dxe:ASPxComboBox ID="cboSchema" runat="server" DataSourceID="dsDataSourceGroups" TextField="SchemaName" ValueField="SchemaID" ValueType="System.Int64">
                                  <ValidationSettings><RequiredField IsRequired="True" /></ValidationSettings>
                                </dxe:ASPxComboBox>
                                <dxe:ASPxButton ID="btnNewSchema" runat="server" Text="New Data Source" AutoPostBack="False">
                                  <ClientSideEvents Click="function(s,e){popupNewSchema.Show();}" />
                                </dxe:ASPxButton>
                                <dxp:ASPxPanel ID="pnlDataFileDefFields" runat="server">
                                  <PanelCollection>
                                    <dxp:PanelContent ID="PanelContent13" runat="server">
                                      <dxe:ASPxLabel ID="ASPxLabel4" runat="server" Text="Name" />
                                      <dxe:ASPxTextBox ID="txtFIDName" runat="server">
                                        <ValidationSettings><RequiredField IsRequired="True" /></ValidationSettings>
                                        <ClientSideEvents ValueChanged="function(s,e){cbpResetStagingAndSource.PerformCallback('changestagingandsource~name|hidescopeclause~'+cboFIDFileFormats.GetValue());}" />
                                      </dxe:ASPxTextBox>
                                      <dxe:ASPxLabel ID="ASPxLabel2" runat="server" Text="File Format" />
                                      <dxe:ASPxComboBox ID="cboFIDFileFormats" runat="server" ClientInstanceName="cboFIDFileFormats" DataSourceID="dsFileFormats" TextField="Description" ValueField="FileFormaId" ValueType="System.Int64">
                                        <ValidationSettings><RequiredField IsRequired="True" /></ValidationSettings>
                                        <ClientSideEvents SelectedIndexChanged="function(s,e){cbpResetStagingAndSource.PerformCallback('hidescopeclause~'+s.GetValue());}" />
                                      </dxe:ASPxComboBox>
                                      <dxe:ASPxButton ID="btnFIDCustom" runat="server" Text="Formats..." AutoPostBack="False">
                                        <ClientSideEvents Click="function(s,e){popFileFormats.Show();cbpFileFormat.PerformCallback('initialise~1');}" />
                                      </dxe:ASPxButton>
                                      <dxe:ASPxLabel ID="ASPxLabel20" runat="server" Text="File Name Filter" />
                                      <dxe:ASPxTextBox ID="txtFIDFileFilter" runat="server">
                                        <ValidationSettings><RequiredField IsRequired="True" /></ValidationSettings>
                                      </dxe:ASPxTextBox>
                                      <dxe:ASPxLabel ID="ASPxLabel50" runat="server" Text="Exclusion Filter" />
                                      <dxcp:ASPxCallbackPanel ID="cbpFIDFileExcFilter" runat="server" ClientInstanceName="cbpFIDFileExcFilter" OnCallback="cbFIDFileExcFilter_CallBack">
                                        <PanelCollection>
                                          <dxp:PanelContent ID="PanelContent11" runat="server">
                                            <dxe:ASPxButtonEdit ID="btnFIDFileExcFilter" runat="server">
                                              <ClientSideEvents ButtonClick="function(s,e){popAddExclusion.Show();}" />
                                            </dxe:ASPxButtonEdit>
                                            <dxe:ASPxLabel ID="ASPxLabel11" runat="server" Text="Import Mode" />
                                            <dxe:ASPxComboBox ID="cboFIDImportType" runat="server">
                                              <Items>
                                                <dxe:ListEditItem Text="Append" Value="Append" />
                                                <dxe:ListEditItem Text="Update" Value="Update" />
                                                <dxe:ListEditItem Text="Replace" Value="Replace" />
                                              </Items>
                                              <ValidationSettings><RequiredField IsRequired="True" /></ValidationSettings>
                                            </dxe:ASPxComboBox>
                                            <dxe:ASPxLabel ID="ASPxLabel21" runat="server" Text="Active" />
                                            <dxe:ASPxCheckBox ID="chkActive" runat="server" />
                                            <dxe:ASPxLabel ID="ASPxLabel17" runat="server" Text="Prevent reload of files" />
                                            <dxe:ASPxCheckBox ID="chkPreventReloadOfFiles" runat="server" />
                                            <dxe:ASPxLabel ID="ASPxLabel19" runat="server" Text="Reference Key" />
                                            <dxe:ASPxDropDownEdit ID="ddeReferenceKey" runat="server" />
                                            <dxe:ASPxLabel ID="ASPxLabel25" runat="server" Text="Ignore History" />
                                            <dxe:ASPxCheckBox ID="chkIgnoreHistory" runat="server" />
                                            <dxcp:ASPxCallbackPanel ID="cbpResetStagingAndSource" runat="server" ClientInstanceName="cbpResetStagingAndSource" OnCallback="cbpResetStagingAndSource_Callback">
                                              <PanelCollection>
                                                <dxp:PanelContent runat="server">
                                            <dxe:ASPxLabel ID="lblStage" runat="server" Text="Staging Table" />
                                            <dxe:ASPxTextBox ID="txtFIDStageTableName" runat="server" />
                                            <dxe:ASPxLabel ID="ASPxLabel48" runat="server" Text="Source Table" />
                                            <dxe:ASPxTextBox ID="txtFIDSourceTableName" runat="server" />
                                            <dxe:ASPxLabel ID="lblScopeClause" runat="server" Text="Scope Clause" />
                                            <dxe:ASPxTextBox ID="txtScopeRule" runat="server" />
                                                </dxp:PanelContent>
                                              </PanelCollection>
                                            </dxcp:ASPxCallbackPanel>
                                            <dxe:ASPxLabel ID="ASPxLabel22" runat="server" Text="Post Processing" />
                                            <dxe:ASPxTextBox ID="txtPostProcessingSP" runat="server" />
                                          </dxp:PanelContent>
                                        </PanelCollection>
                                      </dxcp:ASPxCallbackPanel>
                                    </dxp:PanelContent>
                                  </PanelCollection>
                                </dxp:ASPxPanel>
                              </dxp:PanelContent>
                            </PanelCollection>
                          </dxp:ASPxPanel>
                              </dxp:PanelContent>
                            </PanelCollection>
                          </dxcp:ASPxCallbackPanel>
                        </dxw:ContentControl>
                      </ContentCollection>
                    </dxtc:TabPage>
                    <dxtc:TabPage Name="Tab2" Text="Location">
                      <ContentCollection>
                        <dxw:ContentControl ID="ContentControl1" runat="server">
                          <dxcp:ASPxCallbackPanel ID="cbpLocation" runat="server">
                            <PanelCollection>
                              <dxp:PanelContent ID="PanelContent4" runat="server">
                                <dxe:ASPxLabel ID="ASPxLabel5" runat="server" Text="Storage" />
                                <dxe:ASPxComboBox ID="cbxStorageType" runat="server">
                                  <Items>
                                    <dxe:ListEditItem Text="File System" Value="0" />
                                    <dxe:ListEditItem Text="FTP" Value="1" />
                                    <dxe:ListEditItem Text="Database" Value="2" />
                                  </Items>
                                  <ValidationSettings><RequiredField IsRequired="True" /></ValidationSettings>
                                  <ClientSideEvents SelectedIndexChanged="function(s,e){cbpFileLocation.PerformCallback('loadStorage~1');}" />
                                </dxe:ASPxComboBox>
                                <dxcp:ASPxCallbackPanel ID="cbpFileLocation" runat="server" ClientInstanceName="cbpFileLocation" OnCallback="cbpFileLocation_Callback">
                                  <PanelCollection>
                                    <dxp:PanelContent ID="PanelContent10" runat="server">
                                <asp:MultiView ID="locationView" runat="server">
                                  <asp:View ID="fileLocationView" runat="server">
                                          <dxe:ASPxTextBox ID="txtCurrentFileLocation" runat="server" ReadOnly="True" />
                                          <dxe:ASPxButton ID="cmdClear" runat="server" Text="Clear" AutoPostBack="False">
                                            <ClientSideEvents Click="function(s,e){cbpFileLocation.PerformCallback('filelocclear~1');}" />
                                          </dxe:ASPxButton>
                                          <dxwgv:ASPxGridView ID="grdFileLocs" runat="server" ClientInstanceName="grdFileLocs" DataSourceID="dsFileLocs" KeyFieldName="LocationId" AutoGenerateColumns="False" EnableCallBacks="False" OnHtmlEditFormCreated="grdFileLocs_HtmlEditFormCreated" OnRowInserting="grdFileLocs_RowInserting" OnRowUpdating="grdFileLocs_RowUpdating">
                                            <Columns>
                                              <dxwgv:GridViewCommandColumn NewButton-Visible="True" EditButton-Visible="True" />
                                              <dxwgv:GridViewDataTextColumn FieldName="LocationName" Caption="Folder" />
                                            </Columns>
                                            <SettingsBehavior AllowFocusedRow="True" />
                                            <Templates>
                                              <EditForm>
                                                <uc:StorageDetail ID="storageFileSysDetail" runat="server" StorageLocationType="FileSystem" />
                                                <dxwgv:ASPxGridViewTemplateReplacement runat="server" ReplacementType="EditFormUpdateButton" />
                                                <dxwgv:ASPxGridViewTemplateReplacement runat="server" ReplacementType="EditFormCancelButton" />
                                              </EditForm>
                                            </Templates>
                                          </dxwgv:ASPxGridView>
                                  </asp:View>
                                  <asp:View ID="ftpLocationView" runat="server">
                                    <dxcp:ASPxCallbackPanel ID="cbpFtpLocation" runat="server" ClientInstanceName="cbpFtpLocation" OnCallback="cbpFTPLocation_Callback">
                                      <PanelCollection>
                                        <dxp:PanelContent runat="server">
                                    <dxe:ASPxLabel ID="lblCurrentFTPLoc" runat="server" Text="FTP Site" />
                                    <dxe:ASPxTextBox ID="txtCurrentFTPLocation" runat="server" ReadOnly="True" />
                                    <dxe:ASPxButton ID="ASPxButton3" runat="server" Text="Clear" AutoPostBack="False">
                                      <ClientSideEvents Click="function(s,e){cbpFtpLocation.PerformCallback('ftplocclear~1');}" />
                                    </dxe:ASPxButton>
                                    <dxe:ASPxLabel ID="lblImportFTPFileLocation" runat="server" Text="Local Folder" />
                                    <dxcp:ASPxCallbackPanel ID="cbpImportFTPFileLocation" runat="server" ClientInstanceName="cbpImportFTPFileLocation" OnCallback="cbImportFTPFileLocation_CallBack">
                                      <PanelCollection>
                                        <dxp:PanelContent ID="PanelContent15" runat="server">
                                          <dxe:ASPxComboBox ID="cboImportFTPFileLocation" runat="server" ValueType="System.Int64" />
                                          <dxe:ASPxButton ID="btnAddFTPFileLoc" runat="server" Text="Add Folder" AutoPostBack="False">
                                            <ClientSideEvents Click="function(s,e){popAddFTPFileLoc.Show();}" />
                                          </dxe:ASPxButton>
                                          <dxwgv:ASPxGridView ID="grdFtpLocs" runat="server" ClientInstanceName="grdFtpLocs" DataSourceID="dsFTPLocs" KeyFieldName="LocationId" AutoGenerateColumns="False" EnableCallBacks="False" OnHtmlEditFormCreated="grdFtpLocs_HtmlEditFormCreated" OnRowInserting="grdFtpLocs_RowInserting" OnRowUpdating="grdFtpLocs_RowUpdating">
                                            <Columns>
                                              <dxwgv:GridViewCommandColumn ShowSelectCheckbox="True" NewButton-Visible="True" EditButton-Visible="True" />
                                              <dxwgv:GridViewDataTextColumn FieldName="Name" />
                                              <dxwgv:GridViewDataTextColumn FieldName="HostName" Caption="Host" />
                                              <dxwgv:GridViewDataTextColumn FieldName="FtpFolderName" Caption="Folder" />
                                            </Columns>
                                            <SettingsBehavior AllowSelectSingleRowOnly="True" />
                                            <ClientSideEvents SelectionChanged="function(s,e){cbpFtpLocation.PerformCallback('ftplocselect~1');}" />
                                            <Templates>
                                              <EditForm>
                                                <uc:StorageDetail ID="storageFtpDetail" runat="server" StorageLocationType="Ftp" />
                                                <dxwgv:ASPxGridViewTemplateReplacement runat="server" ReplacementType="EditFormUpdateButton" />
                                                <dxwgv:ASPxGridViewTemplateReplacement runat="server" ReplacementType="EditFormCancelButton" />
                                              </EditForm>
                                            </Templates>
                                          </dxwgv:ASPxGridView>
                                        </dxp:PanelContent>
                                      </PanelCollection>
                                    </dxcp:ASPxCallbackPanel>
                                        </dxp:PanelContent>
                                      </PanelCollection>
                                    </dxcp:ASPxCallbackPanel>
                                  </asp:View>
                                  <asp:View ID="databaseConnectionView" runat="server">
                                    <uc:StorageDetail ID="storageDatabaseConnection" runat="server" StorageLocationType="Database" />
                                  </asp:View>
                                </asp:MultiView>
                                    </dxp:PanelContent>
                                  </PanelCollection>
                                </dxcp:ASPxCallbackPanel>
                              </dxp:PanelContent>
                            </PanelCollection>
                          </dxcp:ASPxCallbackPanel>
                        </dxw:ContentControl>
                      </ContentCollection>
                    </dxtc:TabPage>
                    <dxtc:TabPage Name="Tab3" Text="Match Keys">
                      <ContentCollection>
                        <dxw:ContentControl ID="ContentControl2" runat="server">
                          <dxp:ASPxPanel ID="pnlImportMatching" runat="server">
                            <PanelCollection>
                              <dxp:PanelContent ID="PanelContent1" runat="server">
                                <uc:ctlImportMatchKeys ID="ImportMatchKeys" runat="server" />
                              </dxp:PanelContent>
                            </PanelCollection>
                          </dxp:ASPxPanel>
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
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
      <dxcb:ASPxCallback ID="cbkSave" runat="server" ClientInstanceName="cbkSave" OnCallback="cbkSave_Callback">
        <ClientSideEvents CallbackComplete="function(s,e){if(e.result.indexOf('fid~')==0){cbpAcquisition.PerformCallback('selectsavedfid~'+e.result.substring(4));}else{alert(e.result==''?'The definition was not saved.':e.result);}}" />
      </dxcb:ASPxCallback>
      <dxcb:ASPxCallback ID="cbkDelete" runat="server" ClientInstanceName="cbkDelete" OnCallback="cbkDelete_Callback">
        <ClientSideEvents CallbackComplete="function(s,e){if(e.result=='success'){grdFileImportDefs.PerformCallback('');cbpAcquisition.PerformCallback('refreshDSafterDelete~1');}else{alert('The definition is in use and was not deleted.');}}" />
      </dxcb:ASPxCallback>
    </dxp:PanelContent>
  </PanelCollection>
</dxrp:ASPxRoundPanel>
<dxpc:ASPxPopupControl ID="popAddExclusion" runat="server" ClientInstanceName="popAddExclusion" HeaderText="Add Exclusion">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControlAddExclusion" runat="server">
      <dxe:ASPxTextBox ID="txtPopExclusion" runat="server" ClientInstanceName="txtPopExclusion" />
      <dxe:ASPxButton ID="btnAddExclusion" runat="server" Text="Add" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){cbpFIDFileExcFilter.PerformCallback('addexclusion~'+txtPopExclusion.GetText());popAddExclusion.Hide();}" />
      </dxe:ASPxButton>
      <dxm:ASPxPopupMenu ID="popMenuFileImportDef" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popAddFTPFileLoc" runat="server" ClientInstanceName="popAddFTPFileLoc" HeaderText="Add Folder">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl8" runat="server">
      <dxe:ASPxTextBox ID="txtPopFTPFileLoc" runat="server" ClientInstanceName="txtPopFTPFileLoc" />
      <dxe:ASPxButton ID="btnAddFTPFileLocOk" runat="server" Text="Add" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){cbpImportFTPFileLocation.PerformCallback('addfilelocation~'+txtPopFTPFileLoc.GetText());popAddFTPFileLoc.Hide();}" />
      </dxe:ASPxButton>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popSelectFileLocation" runat="server" ClientInstanceName="popSelectFileLocation" HeaderText="XSD File">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl2" runat="server">
      <uc:ctlFolderSelection ID="FolderSelection1" runat="server" DisplayFiles="True" FileExtentionFilter=".xsd" ParentButtonEditClientId="btnXSD" ParentPopupClientInstanceName="popSelectFileLocation" SelectedFolderClientInstanceName="txtSelectedXsd" UsePathButtonClientInstanceName="btnUseXsdPath" CloseButtonClientInstanceName="btnCloseXsd" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popSelectXSLTLocation" runat="server" ClientInstanceName="popSelectXSLTLocation" HeaderText="XSLT File">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
      <uc:ctlFolderSelection ID="FolderSelection2" runat="server" DisplayFiles="True" FileExtentionFilter=".xslt|.xsl" ParentButtonEditClientId="btnXSLT" ParentPopupClientInstanceName="popSelectXSLTLocation" SelectedFolderClientInstanceName="txtSelectedXslt" UsePathButtonClientInstanceName="btnUseXsltPath" CloseButtonClientInstanceName="btnCloseXslt" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popupNewSchema" runat="server" ClientInstanceName="popupNewSchema" HeaderText="New Data Source">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbpCreateNewSchema" runat="server" ClientInstanceName="cbpCreateNewSchema" OnCallback="cbpCreateNewSchema_Callback">
        <ClientSideEvents EndCallback="function(s,e){var c=document.querySelector('#'+s.id+' [close=true]');if(c){popupNewSchema.Hide();cbpAcquisition.PerformCallback('refreshDS~1');}}" />
        <PanelCollection>
          <dxp:PanelContent runat="server">
      <dxe:ASPxLabel ID="lblName" runat="server" Text="Name" />
      <dxe:ASPxTextBox ID="txtNewSchemaName" runat="server" />
      <dxe:ASPxButton ID="btnNewOk" runat="server" Text="OK" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){cbpCreateNewSchema.PerformCallback('create~1');}" />
      </dxe:ASPxButton>
      <dxe:ASPxButton ID="btnNewCancel" runat="server" Text="Cancel" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){popupNewSchema.Hide();}" />
      </dxe:ASPxButton>
      <dxe:ASPxLabel ID="lblNewWarning" runat="server" ClientVisible="False" />
      <dxe:ASPxButton ID="btnNewContinue" runat="server" Text="Continue" AutoPostBack="False" ClientVisible="False">
        <ClientSideEvents Click="function(s,e){cbpCreateNewSchema.PerformCallback('continue~1');}" />
      </dxe:ASPxButton>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popupNewFileFormat" runat="server" ClientInstanceName="popupNewFileFormat" HeaderText="New File Format">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl6" runat="server">
      <dxe:ASPxLabel ID="ASPxLabel30" runat="server" Text="Name" />
      <dxe:ASPxTextBox ID="txtNewFileFormatName" runat="server" />
      <dxe:ASPxButton ID="btnNewFileFormatOk" runat="server" Text="OK" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){cbkCreateNewFileFormat.PerformCallback('new');}" />
      </dxe:ASPxButton>
      <dxe:ASPxLabel ID="lblNewErrorMessage" runat="server" />
      <dxcb:ASPxCallback ID="cbkCreateNewFileFormat" runat="server" ClientInstanceName="cbkCreateNewFileFormat" OnCallback="cbkCreateNewFileFormat_Callback">
        <ClientSideEvents CallbackComplete="function(s,e){if(e.result!='-1'){popupNewFileFormat.Hide();cbpFileFormat.PerformCallback('selectnewfileformat~'+e.result);cbpFileImportDef.PerformCallback('refreshformatlist~1');}else{alert('The name is empty or holds invalid characters.');}}" />
      </dxcb:ASPxCallback>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popupNewRecordCode" runat="server" ClientInstanceName="popupNewRecordCode" HeaderText="New Record Type">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl4" runat="server">
      <dxe:ASPxLabel ID="ASPxLabel29" runat="server" Text="Code" />
      <dxe:ASPxTextBox ID="txtNewRecordCode" runat="server" />
      <dxe:ASPxLabel ID="ASPxLabel31" runat="server" Text="Length" />
      <dxe:ASPxTextBox ID="txtNewRecordCodeLength" runat="server" />
      <dxe:ASPxButton ID="btnSaveRecordCode" runat="server" Text="Save" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){cbkCreateNewRecordCode.PerformCallback('new');}" />
      </dxe:ASPxButton>
      <dxe:ASPxButton ID="btnCancelRecordCode" runat="server" Text="Cancel" AutoPostBack="False">
        <ClientSideEvents Click="function(s,e){popupNewRecordCode.Hide();}" />
      </dxe:ASPxButton>
      <dxcb:ASPxCallback ID="cbkCreateNewRecordCode" runat="server" ClientInstanceName="cbkCreateNewRecordCode" OnCallback="cbkCreateNewRecordCode_Callback">
        <ClientSideEvents CallbackComplete="function(s,e){if(e.result!='-1'){popupNewRecordCode.Hide();cbpRefreshFixedDetails.PerformCallback('refreshById~'+e.result);}else{alert('The code or its length is empty, or the length is not a number.');}}" />
      </dxcb:ASPxCallback>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="errpopup" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl7" runat="server">
      <dxe:ASPxLabel ID="errmessage" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popFileFormats" runat="server" ClientInstanceName="popFileFormats" HeaderText="File Formats">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
      <dxm:ASPxMenu ID="ASPxMenu1" runat="server">
        <Items>
          <dxm:MenuItem Name="New" Text="New" />
          <dxm:MenuItem Name="Save" Text="Save" />
        </Items>
        <ClientSideEvents ItemClick="function(s,e){if(e.item.name=='New'){popupNewFileFormat.Show();}else{cbpFileFormat.PerformCallback('update~1');}}" />
      </dxm:ASPxMenu>
      <dxcp:ASPxCallbackPanel ID="cbpFileFormat" runat="server" ClientInstanceName="cbpFileFormat" OnCallback="cbpFileFormat_CallBack">
        <PanelCollection>
          <dxp:PanelContent runat="server">
      <dxwgv:ASPxGridView ID="grdFileFormats" runat="server" ClientInstanceName="grdFileFormats" DataSourceID="dsFileFormats" KeyFieldName="FileFormaId" AutoGenerateColumns="False" OnCustomCallback="grdFileFormats_CustomCallback">
        <Columns>
          <dxwgv:GridViewCommandColumn ShowSelectCheckbox="True" />
          <dxwgv:GridViewDataTextColumn FieldName="Description" Caption="File Format" />
          <dxwgv:GridViewDataTextColumn FieldName="TypeName" Caption="Type" />
        </Columns>
        <SettingsBehavior AllowSelectSingleRowOnly="True" />
        <ClientSideEvents SelectionChanged="function(s,e){cbpFileFormat.PerformCallback('formatselect~1');}" />
      </dxwgv:ASPxGridView>
      <dxcp:ASPxCallbackPanel ID="cbpResetFileFormatFields" runat="server" ClientInstanceName="cbpResetFileFormatFields" OnCallback="cbpResetFileFormatFields_CallBack">
        <PanelCollection>
          <dxp:PanelContent runat="server">
      <dxtc:ASPxPageControl ID="pagFileTypes" runat="server">
        <TabPages>
          <dxtc:TabPage Name="Tab1" Text="Tab1">
            <ContentCollection>
              <dxw:ContentControl ID="ContentControl5" runat="server">
                <dxp:ASPxPanel ID="pnlFileTypeFields" runat="server">
                  <PanelCollection>
                    <dxp:PanelContent ID="PanelContent14" runat="server">
                      <dxe:ASPxLabel ID="ASPxLabel18" runat="server" />
                      <dxe:ASPxTextBox ID="txtFileFormatName" runat="server" />
                      <dxe:ASPxLabel ID="lblFileType" runat="server" />
                      <dxe:ASPxComboBox ID="cboFileType" runat="server" DataSourceID="dsFileFormatTypes" TextField="TypeName" ValueField="FileTypeId" ValueType="System.Int32">
                        <ClientSideEvents SelectedIndexChanged="function(s,e){cbpResetFileFormatFields.PerformCallback('changetype~'+s.GetValue());}" />
                      </dxe:ASPxComboBox>
                      <dxp:ASPxPanel ID="pnlXSD" runat="server">
                        <PanelCollection>
                          <dxp:PanelContent ID="PanelContent5" runat="server">
                            <dxe:ASPxLabel ID="ASPxLabel52" runat="server" />
                            <dxe:ASPxButtonEdit ID="btnXSD" runat="server" ClientInstanceName="btnXSD">
                              <ClientSideEvents ButtonClick="function(s,e){popSelectFileLocation.Show();}" />
                            </dxe:ASPxButtonEdit>
                            <dxp:ASPxPanel ID="pnlXSLT" runat="server">
                              <PanelCollection>
                                <dxp:PanelContent ID="PanelContent2" runat="server">
                                  <dxe:ASPxLabel ID="ASPxLabel26" runat="server" />
                                  <dxe:ASPxButtonEdit ID="btnXSLT" runat="server" ClientInstanceName="btnXSLT">
                                    <ClientSideEvents ButtonClick="function(s,e){popSelectXSLTLocation.Show();}" />
                                  </dxe:ASPxButtonEdit>
                                  <dxp:ASPxPanel ID="pnlSubTypes" runat="server">
                                    <PanelCollection>
                                      <dxp:PanelContent ID="PanelContent6" runat="server">
                                        <dxe:ASPxLabel ID="ASPxLabel53" runat="server" />
                                        <dxe:ASPxComboBox ID="cboDataSubType" runat="server" />
                                      </dxp:PanelContent>
                                    </PanelCollection>
                                  </dxp:ASPxPanel>
                                </dxp:PanelContent>
                              </PanelCollection>
                            </dxp:ASPxPanel>
                          </dxp:PanelContent>
                        </PanelCollection>
                      </dxp:ASPxPanel>
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxp:ASPxPanel>
              </dxw:ContentControl>
            </ContentCollection>
          </dxtc:TabPage>
          <dxtc:TabPage Name="Tab2" Text="Tab2">
            <ContentCollection>
              <dxw:ContentControl ID="ContentControl6" runat="server">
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
                      <dxe:ASPxComboBox ID="cboHeadDelimiters" runat="server">
                        <Items>
                          <dxe:ListEditItem Text="," Value="," />
                          <dxe:ListEditItem Text=";" Value=";" />
                          <dxe:ListEditItem Text="|" Value="|" />
                          <dxe:ListEditItem Text="tab" Value="/t" />
                        </Items>
                      </dxe:ASPxComboBox>
                      <dxe:ASPxLabel ID="ASPxLabel9" runat="server" />
                      <dxe:ASPxComboBox ID="cboBodyDelimiters" runat="server">
                        <Items>
                          <dxe:ListEditItem Text="," Value="," />
                          <dxe:ListEditItem Text=";" Value=";" />
                          <dxe:ListEditItem Text="|" Value="|" />
                          <dxe:ListEditItem Text="tab" Value="/t" />
                        </Items>
                      </dxe:ASPxComboBox>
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
                      <dxe:ASPxLabel ID="ASPxLabel32" runat="server" />
                      <dxe:ASPxComboBox ID="cbxTextQualifier" runat="server">
                        <Items>
                          <dxe:ListEditItem Text="&quot;" Value="&quot;" />
                          <dxe:ListEditItem Text="'" Value="'" />
                          <dxe:ListEditItem Text="tab" Value="/t" />
                        </Items>
                      </dxe:ASPxComboBox>
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxp:ASPxPanel>
              </dxw:ContentControl>
            </ContentCollection>
          </dxtc:TabPage>
          <dxtc:TabPage Name="Tab3" Text="Tab3">
            <ContentCollection>
              <dxw:ContentControl ID="ContentControl7" runat="server">
                <dxm:ASPxMenu ID="mnuToolbarFixed" runat="server" />
                <dxp:ASPxPanel ID="pnlFixedSingleFields" runat="server">
                  <PanelCollection>
                    <dxp:PanelContent ID="PanelContent8" runat="server">
                      <dxe:ASPxLabel ID="ASPxLabel28" runat="server" />
                      <dxe:ASPxSpinEdit ID="spinTotalFixedLen" runat="server" />
                      <dxe:ASPxLabel ID="lblSingleFixedMessage" runat="server" />
                      <dxrp:ASPxRoundPanel ID="fixedSingleGroupBox" runat="server" />
                      <dxwgv:ASPxGridView ID="grdFixedSingle" runat="server" OnRowInserting="grdFixedSingle_RowInserting" OnRowDeleting="grdFixedSingle_RowDeleting" OnRowUpdating="grdFixedSingle_RowUpdating" OnPageIndexChanged="grdFixedSingle_PageIndexChanged" />
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxp:ASPxPanel>
                <dxp:ASPxPanel ID="pnlFixedMultiFields" runat="server">
                  <PanelCollection>
                    <dxp:PanelContent ID="PanelContent9" runat="server">
                      <dxcp:ASPxCallbackPanel ID="cbpRefreshFixedDetails" runat="server" ClientInstanceName="cbpRefreshFixedDetails" OnCallback="cbpRefreshFixedDetails_CallBack">
                        <PanelCollection>
                          <dxp:PanelContent runat="server">
                      <dxe:ASPxLabel ID="ASPxLabel27" runat="server" Text="Record Type" />
                      <dxe:ASPxComboBox ID="cboRecordTypes" runat="server">
                        <ClientSideEvents SelectedIndexChanged="function(s,e){cbpRefreshFixedDetails.PerformCallback('refreshById~'+s.GetValue());}" />
                      </dxe:ASPxComboBox>
                      <dxe:ASPxHyperLink ID="hypAddNewRecType" runat="server" Text="Add record type">
                        <ClientSideEvents Click="function(s,e){popupNewRecordCode.Show();}" />
                      </dxe:ASPxHyperLink>
                      <dxe:ASPxLabel ID="lblMultiFixedMessage" runat="server" />
                      <dxrp:ASPxRoundPanel ID="fixedMultiGroupBox" runat="server" />
                      <dxwgv:ASPxGridView ID="grdFixedMulti" runat="server" OnRowInserting="grdFixedMulti_RowInserting" OnRowDeleting="grdFixedMulti_RowDeleting" OnRowUpdating="grdFixedMulti_RowUpdating" OnPageIndexChanged="grdFixedMulti_PageIndexChanged" />
                          </dxp:PanelContent>
                        </PanelCollection>
                      </dxcp:ASPxCallbackPanel>
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxp:ASPxPanel>
              </dxw:ContentControl>
            </ContentCollection>
          </dxtc:TabPage>
        </TabPages>
      </dxtc:ASPxPageControl>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
          </dxp:PanelContent>
        </PanelCollection>
      </dxcp:ASPxCallbackPanel>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxwgv:ASPxGridView ID="grdFixed" runat="server" OnCustomCallback="grdFixed_CustomCallback" OnInitNewRow="grdFixed_InitNewRow" />
<dxwgv:ASPxGridView ID="grdFixedGrid" runat="server" OnRowValidating="grdFixedGrid_RowValidating" />

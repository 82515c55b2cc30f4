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
<asp:ObjectDataSource ID="dsFIDs" runat="server" />
<asp:ObjectDataSource ID="dsFileFormats" runat="server" />
<asp:ObjectDataSource ID="dsFileFormatTypes" runat="server" />
<asp:ObjectDataSource ID="dsFileLocs" runat="server" />
<asp:ObjectDataSource ID="dsFTPLocs" runat="server" />
<asp:ObjectDataSource ID="dsDataSubTypes" runat="server">
  <SelectParameters><asp:Parameter Name="FileFormatType" /></SelectParameters>
</asp:ObjectDataSource>
<asp:ObjectDataSource ID="dsDataSourceGroups" runat="server" />
<asp:ObjectDataSource ID="dsSourceAttributesForSelection" runat="server">
  <SelectParameters><asp:Parameter Name="schema" /><asp:Parameter Name="entity" /></SelectParameters>
</asp:ObjectDataSource>
<dxrp:ASPxRoundPanel ID="rpnlHeader" runat="server">
  <PanelCollection>
    <dxp:PanelContent ID="PanelContent3" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbpAcquisition" runat="server" OnCallback="cbpAcquisition_Callback" />
      <dxsp:ASPxSplitter ID="mainSplitter" runat="server">
        <Panes>
          <dxsp:SplitterPane Name="Pane1">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="LHSPane" runat="server">
                <dxwgv:ASPxGridView ID="grdFileImportDefs" runat="server" OnPageIndexChanged="grdFileImportDefs_PageIndexChanged" OnCustomCallback="grdFileImportDefs_CustomCallback">
                  <Templates>
                    <TitlePanel>
                      <dxe:ASPxButton ID="btnShowfilter" runat="server" />
                      <dxe:ASPxButton ID="btnHidefilter" runat="server" />
                    </TitlePanel>
                  </Templates>
                </dxwgv:ASPxGridView>
              </dxsp:SplitterContentControl>
            </ContentCollection>
          </dxsp:SplitterPane>
          <dxsp:SplitterPane Name="Pane2">
            <ContentCollection>
              <dxsp:SplitterContentControl ID="SplitterContentControl1" runat="server">
                <dxe:ASPxButton ID="menuSave" runat="server" />
                <dxe:ASPxLabel ID="lblMessage" runat="server" />
                <dxcp:ASPxCallbackPanel ID="cbpImportTabs" runat="server" OnCallback="cbpImportTabs_Callback" />
                <dxtc:ASPxPageControl ID="pgcMain" runat="server">
                  <TabPages>
                    <dxtc:TabPage Name="Tab1" Text="Tab1">
                      <ContentCollection>
                        <dxw:ContentControl ID="ContentControl3" runat="server">
                          <dxcp:ASPxCallbackPanel ID="cbpFileImportDef" runat="server" OnCallback="cbpFileImportDef_Callback" />
                          <dxp:ASPxPanel ID="pnlSelectSchema" runat="server">
                            <PanelCollection>
                              <dxp:PanelContent ID="PanelContent12" runat="server">
                                <dxe:ASPxLabel ID="ASPxLabel24" runat="server" />
                                <dxe:ASPxComboBox ID="cboSchema" runat="server" />
                                <dxe:ASPxButton ID="btnNewSchema" runat="server" />
                                <dxp:ASPxPanel ID="pnlDataFileDefFields" runat="server">
                                  <PanelCollection>
                                    <dxp:PanelContent ID="PanelContent13" runat="server">
                                      <dxe:ASPxLabel ID="ASPxLabel4" runat="server" />
                                      <dxe:ASPxTextBox ID="txtFIDName" runat="server" />
                                      <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
                                      <dxe:ASPxComboBox ID="cboFIDFileFormats" runat="server" />
                                      <dxe:ASPxButton ID="btnFIDCustom" runat="server" />
                                      <dxe:ASPxLabel ID="ASPxLabel20" runat="server" />
                                      <dxe:ASPxTextBox ID="txtFIDFileFilter" runat="server" />
                                      <dxe:ASPxLabel ID="ASPxLabel50" runat="server" />
                                      <dxcp:ASPxCallbackPanel ID="cbpFIDFileExcFilter" runat="server" OnCallback="cbFIDFileExcFilter_CallBack">
                                        <PanelCollection>
                                          <dxp:PanelContent ID="PanelContent11" runat="server">
                                            <dxe:ASPxButtonEdit ID="btnFIDFileExcFilter" runat="server" />
                                            <dxe:ASPxLabel ID="ASPxLabel11" runat="server" />
                                            <dxe:ASPxComboBox ID="cboFIDImportType" runat="server" />
                                            <dxe:ASPxLabel ID="ASPxLabel21" runat="server" />
                                            <dxe:ASPxCheckBox ID="chkActive" runat="server" />
                                            <dxe:ASPxLabel ID="ASPxLabel17" runat="server" />
                                            <dxe:ASPxCheckBox ID="chkPreventReloadOfFiles" runat="server" />
                                            <dxe:ASPxLabel ID="ASPxLabel19" runat="server" />
                                            <dxe:ASPxDropDownEdit ID="ddeReferenceKey" runat="server" />
                                            <dxe:ASPxLabel ID="ASPxLabel25" runat="server" />
                                            <dxe:ASPxCheckBox ID="chkIgnoreHistory" runat="server" />
                                            <dxcp:ASPxCallbackPanel ID="cbpResetStagingAndSource" runat="server" OnCallback="cbpResetStagingAndSource_Callback" />
                                            <dxe:ASPxLabel ID="lblStage" runat="server" />
                                            <dxe:ASPxTextBox ID="txtFIDStageTableName" runat="server" />
                                            <dxe:ASPxLabel ID="ASPxLabel48" runat="server" />
                                            <dxe:ASPxTextBox ID="txtFIDSourceTableName" runat="server" />
                                            <dxe:ASPxLabel ID="lblScopeClause" runat="server" />
                                            <dxe:ASPxTextBox ID="txtScopeRule" runat="server" />
                                            <dxe:ASPxLabel ID="ASPxLabel22" runat="server" />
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
                        </dxw:ContentControl>
                      </ContentCollection>
                    </dxtc:TabPage>
                    <dxtc:TabPage Name="Tab2" Text="Tab2">
                      <ContentCollection>
                        <dxw:ContentControl ID="ContentControl1" runat="server">
                          <dxcp:ASPxCallbackPanel ID="cbpLocation" runat="server">
                            <PanelCollection>
                              <dxp:PanelContent ID="PanelContent4" runat="server">
                                <dxe:ASPxLabel ID="ASPxLabel5" runat="server" />
                                <dxe:ASPxComboBox ID="cbxStorageType" runat="server" />
                                <asp:MultiView ID="locationView" runat="server">
                                  <asp:View ID="fileLocationView" runat="server">
                                    <dxcp:ASPxCallbackPanel ID="cbpFileLocation" runat="server" OnCallback="cbpFileLocation_Callback">
                                      <PanelCollection>
                                        <dxp:PanelContent ID="PanelContent10" runat="server">
                                          <dxe:ASPxTextBox ID="txtCurrentFileLocation" runat="server" />
                                          <dxe:ASPxButton ID="cmdClear" runat="server" />
                                          <dxwgv:ASPxGridView ID="grdFileLocs" runat="server" OnHtmlEditFormCreated="grdFileLocs_HtmlEditFormCreated" OnRowInserting="grdFileLocs_RowInserting" OnRowUpdating="grdFileLocs_RowUpdating">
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
                                    <dxcp:ASPxCallbackPanel ID="cbpFtpLocation" runat="server" OnCallback="cbpFTPLocation_Callback" />
                                    <dxe:ASPxLabel ID="lblCurrentFTPLoc" runat="server" />
                                    <dxe:ASPxTextBox ID="txtCurrentFTPLocation" runat="server" />
                                    <dxe:ASPxButton ID="ASPxButton3" runat="server" />
                                    <dxe:ASPxLabel ID="lblImportFTPFileLocation" runat="server" />
                                    <dxcp:ASPxCallbackPanel ID="cbpImportFTPFileLocation" runat="server" OnCallback="cbImportFTPFileLocation_CallBack">
                                      <PanelCollection>
                                        <dxp:PanelContent ID="PanelContent15" runat="server">
                                          <dxe:ASPxComboBox ID="cboImportFTPFileLocation" runat="server" />
                                          <dxwgv:ASPxGridView ID="grdFtpLocs" runat="server" OnHtmlEditFormCreated="grdFtpLocs_HtmlEditFormCreated" OnRowInserting="grdFtpLocs_RowInserting" OnRowUpdating="grdFtpLocs_RowUpdating">
                                            <Templates>
                                              <EditForm>
                                                <uc:StorageDetail ID="storageFtpDetail" runat="server" />
                                              </EditForm>
                                            </Templates>
                                          </dxwgv:ASPxGridView>
                                        </dxp:PanelContent>
                                      </PanelCollection>
                                    </dxcp:ASPxCallbackPanel>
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
                    <dxtc:TabPage Name="Tab3" Text="Tab3">
                      <ContentCollection>
                        <dxw:ContentControl ID="ContentControl2" runat="server">
                          <dxp:ASPxPanel ID="pnlImportMatching" runat="server">
                            <PanelCollection>
                              <dxp:PanelContent ID="PanelContent1" runat="server">
                                <uc:ctlImportMatchKeys ID="ImportMatchKeys" runat="server" />
                                <dxcb:ASPxCallback ID="cbkSave" runat="server" OnCallback="cbkSave_Callback" />
                                <dxcb:ASPxCallback ID="cbkDelete" runat="server" OnCallback="cbkDelete_Callback" />
                              </dxp:PanelContent>
                            </PanelCollection>
                          </dxp:ASPxPanel>
                        </dxw:ContentControl>
                      </ContentCollection>
                    </dxtc:TabPage>
                  </TabPages>
                </dxtc:ASPxPageControl>
              </dxsp:SplitterContentControl>
            </ContentCollection>
          </dxsp:SplitterPane>
        </Panes>
      </dxsp:ASPxSplitter>
    </dxp:PanelContent>
  </PanelCollection>
</dxrp:ASPxRoundPanel>
<dxpc:ASPxPopupControl ID="popAddExclusion" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControlAddExclusion" runat="server">
      <dxe:ASPxTextBox ID="txtPopExclusion" runat="server" />
      <dxm:ASPxPopupMenu ID="popMenuFileImportDef" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popAddFTPFileLoc" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl8" runat="server">
      <dxe:ASPxTextBox ID="txtPopFTPFileLoc" runat="server" />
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
<dxpc:ASPxPopupControl ID="popSelectXSLTLocation" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl3" runat="server">
      <uc:ctlFolderSelection ID="FolderSelection2" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popupNewSchema" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
      <dxcp:ASPxCallbackPanel ID="cbpCreateNewSchema" runat="server" OnCallback="cbpCreateNewSchema_Callback" />
      <dxe:ASPxLabel ID="lblName" runat="server" />
      <dxe:ASPxTextBox ID="txtNewSchemaName" runat="server" />
      <dxe:ASPxButton ID="btnNewOk" runat="server" />
      <dxe:ASPxButton ID="btnNewCancel" runat="server" />
      <dxe:ASPxLabel ID="lblNewWarning" runat="server" />
      <dxe:ASPxButton ID="btnNewContinue" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popupNewFileFormat" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl6" runat="server">
      <dxe:ASPxLabel ID="ASPxLabel30" runat="server" />
      <dxe:ASPxTextBox ID="txtNewFileFormatName" runat="server" />
      <dxe:ASPxLabel ID="lblNewErrorMessage" runat="server" />
      <dxcb:ASPxCallback ID="cbkCreateNewFileFormat" runat="server" OnCallback="cbkCreateNewFileFormat_Callback" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxpc:ASPxPopupControl ID="popupNewRecordCode" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl4" runat="server">
      <dxe:ASPxLabel ID="ASPxLabel29" runat="server" />
      <dxe:ASPxTextBox ID="txtNewRecordCode" runat="server" />
      <dxe:ASPxLabel ID="ASPxLabel31" runat="server" />
      <dxe:ASPxTextBox ID="txtNewRecordCodeLength" runat="server" />
      <dxe:ASPxButton ID="btnSaveRecordCode" runat="server" />
      <dxe:ASPxButton ID="btnCancelRecordCode" runat="server" />
      <dxcb:ASPxCallback ID="cbkCreateNewRecordCode" runat="server" OnCallback="cbkCreateNewRecordCode_Callback" />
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
<dxpc:ASPxPopupControl ID="popFileFormats" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
      <dxm:ASPxMenu ID="ASPxMenu1" runat="server" />
      <dxcp:ASPxCallbackPanel ID="cbpFileFormat" runat="server" OnCallback="cbpFileFormat_CallBack" />
      <dxwgv:ASPxGridView ID="grdFileFormats" runat="server" OnCustomCallback="grdFileFormats_CustomCallback" />
      <dxcp:ASPxCallbackPanel ID="cbpResetFileFormatFields" runat="server" OnCallback="cbpResetFileFormatFields_CallBack" />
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
                      <dxe:ASPxComboBox ID="cboFileType" runat="server" />
                      <dxp:ASPxPanel ID="pnlXSD" runat="server">
                        <PanelCollection>
                          <dxp:PanelContent ID="PanelContent5" runat="server">
                            <dxe:ASPxLabel ID="ASPxLabel52" runat="server" />
                            <dxe:ASPxButtonEdit ID="btnXSD" runat="server" />
                            <dxp:ASPxPanel ID="pnlXSLT" runat="server">
                              <PanelCollection>
                                <dxp:PanelContent ID="PanelContent2" runat="server">
                                  <dxe:ASPxLabel ID="ASPxLabel26" runat="server" />
                                  <dxe:ASPxButtonEdit ID="btnXSLT" runat="server" />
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
                      <dxe:ASPxLabel ID="ASPxLabel32" runat="server" />
                      <dxe:ASPxComboBox ID="cbxTextQualifier" runat="server" />
                    </dxp:PanelContent>
                  </PanelCollection>
                </dxp:ASPxPanel>
                <dxp:ASPxPanel ID="pnlFixedMultiFields" runat="server">
                  <PanelCollection>
                    <dxp:PanelContent ID="PanelContent9" runat="server">
                      <dxcp:ASPxCallbackPanel ID="cbpRefreshFixedDetails" runat="server" OnCallback="cbpRefreshFixedDetails_CallBack" />
                      <dxe:ASPxLabel ID="ASPxLabel27" runat="server" />
                      <dxe:ASPxComboBox ID="cboRecordTypes" runat="server" />
                      <dxe:ASPxHyperLink ID="hypAddNewRecType" runat="server" />
                      <dxe:ASPxLabel ID="lblMultiFixedMessage" runat="server" />
                      <dxrp:ASPxRoundPanel ID="fixedMultiGroupBox" runat="server" />
                      <dxwgv:ASPxGridView ID="grdFixedMulti" runat="server" OnRowInserting="grdFixedMulti_RowInserting" OnRowDeleting="grdFixedMulti_RowDeleting" OnRowUpdating="grdFixedMulti_RowUpdating" OnPageIndexChanged="grdFixedMulti_PageIndexChanged" />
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
              </dxw:ContentControl>
            </ContentCollection>
          </dxtc:TabPage>
        </TabPages>
      </dxtc:ASPxPageControl>
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>
<dxwgv:ASPxGridView ID="grdFixed" runat="server" OnCustomCallback="grdFixed_CustomCallback" OnInitNewRow="grdFixed_InitNewRow" />
<dxwgv:ASPxGridView ID="grdFixedGrid" runat="server" OnRowValidating="grdFixedGrid_RowValidating" />

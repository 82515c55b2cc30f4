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
<asp:ObjectDataSource ID="dsFileFormatTypes" runat="server" TypeName="TALLENEX.GalveVo.Service.Import.ImportHelpers.ImportDataFileFormatTypeAdmin" SelectMethod="GetFileFormatTypesForDistribution" />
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
                        <ClientSideEvents SelectionChanged="function(s,e){cbpDistributionTab.PerformCallback('fddselected~1');}" />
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
                      <dxcp:ASPxCallbackPanel ID="cbpDistributionTab" runat="server" ClientInstanceName="cbpDistributionTab" OnCallback="CbpDistributionTabCallback">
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
                                            <dxe:ASPxButton ID="btnFDDCustom" runat="server" Text="Formats..." AutoPostBack="False">
                                              <ClientSideEvents Click="function(s,e){popFileFormats.Show();cbpFileFormat.PerformCallback('initialise~1');}" />
                                            </dxe:ASPxButton>
                                            <dxe:ASPxLabel ID="ASPxLabel20" runat="server" />
                                            <dxe:ASPxComboBox ID="cboTagTypes" runat="server" DataSourceID="TagTypesObjDS" ValueField="TagTypeId" TextField="TagTypeName">
                                              <ClientSideEvents SelectedIndexChanged="function(s,e){cbpRefreshTags.PerformCallback('Id~'+s.GetValue());}" />
                                            </dxe:ASPxComboBox>
                                            <dxe:ASPxLabel ID="ASPxLabel11" runat="server" />
                                            <dxcp:ASPxCallbackPanel ID="cbpRefreshTags" runat="server" ClientInstanceName="cbpRefreshTags" OnCallback="CbpRefreshTagsCallback">
                                              <PanelCollection><dxp:PanelContent runat="server">
                                            <dxe:ASPxComboBox ID="cboTags" runat="server" DataSourceID="TagsObjDS" ValueField="LookUpId" TextField="LookUpValue" />
                                              </dxp:PanelContent></PanelCollection>
                                            </dxcp:ASPxCallbackPanel>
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
                                      <dxcp:ASPxCallbackPanel ID="cbpComposition" runat="server" ClientInstanceName="cbpComposition" OnCallback="CbpCompositionCallback">
                                        <PanelCollection>
                                          <dxp:PanelContent runat="server">
                                      <dxp:ASPxPanel ID="pnlComposition" runat="server">
                                        <PanelCollection>
                                          <dxp:PanelContent ID="PanelContent1" runat="server">
                                            <dxp:ASPxPanel ID="pnlResults" runat="server">
                                              <PanelCollection>
                                                <dxp:PanelContent ID="PanelContent2" runat="server">
                                                  <dxe:ASPxLabel ID="ASPxLabel5" runat="server" />
                                                  <dxe:ASPxTextBox ID="txtCurrentComposition" runat="server" />
                                                  <dxe:ASPxButton ID="ASPxButton1" runat="server" Text="Clear" AutoPostBack="False">
                                                    <ClientSideEvents Click="function(s,e){cbpComposition.PerformCallback('compclear~1');}" />
                                                  </dxe:ASPxButton>
                                                  <dxwgv:ASPxGridView ID="grdCompositions" runat="server" DataSourceID="dsCompositionRules" KeyFieldName="RuleId">
  <Columns>
    <dxwgv:GridViewCommandColumn ShowSelectCheckbox="true" />
    <dxwgv:GridViewDataTextColumn FieldName="RuleName" Caption="Composition" />
  </Columns>
  <SettingsBehavior AllowSelectSingleRowOnly="true" />
  <ClientSideEvents SelectionChanged="function(s,e){cbpComposition.PerformCallback('compselect~1');}" />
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
  <ClientSideEvents SelectedIndexChanged="function(s,e){cbpFileLocation.PerformCallback('loadStorage~1');}" />
</dxe:ASPxComboBox>
                                                <dxcp:ASPxCallbackPanel ID="cbpFileLocation" runat="server" ClientInstanceName="cbpFileLocation" OnCallback="CbpFileLocationCallback">
                                                  <PanelCollection>
                                                    <dxp:PanelContent ID="PanelContent4" runat="server">
                                            <asp:MultiView ID="locationView" runat="server">
                                              <asp:View ID="fileLocationView" runat="server">
                                                      <dxe:ASPxTextBox ID="txtCurrentFileLocation" runat="server" ReadOnly="True" />
                                                      <dxe:ASPxButton ID="cmdClear" runat="server" Text="Clear" AutoPostBack="False">
                                                        <ClientSideEvents Click="function(s,e){cbpFileLocation.PerformCallback('filelocclear~1');}" />
                                                      </dxe:ASPxButton>
                                                      <dxwgv:ASPxGridView ID="grdFileLocs" runat="server" DataSourceID="dsFileLocs" KeyFieldName="LocationId" EnableCallBacks="False" OnHtmlEditFormCreated="GrdFileLocsHtmlEditFormCreated" OnRowInserting="GrdFileLocsRowInserting" OnRowUpdating="GrdFileLocsRowUpdating">
                                                        <Columns>
                                                          <dxwgv:GridViewCommandColumn ShowSelectCheckbox="true" NewButton-Visible="True" EditButton-Visible="True" />
                                                          <dxwgv:GridViewDataTextColumn FieldName="LocationName" Caption="Folder" />
                                                        </Columns>
                                                        <SettingsBehavior AllowSelectSingleRowOnly="true" />
                                                        <ClientSideEvents SelectionChanged="function(s,e){cbpFileLocation.PerformCallback('filelocselect~1');}" />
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
                                                <dxcp:ASPxCallbackPanel ID="cbpFtpLocation" runat="server" ClientInstanceName="cbpFtpLocation" OnCallback="CbpFtpLocationCallback">
                                                  <PanelCollection>
                                                    <dxp:PanelContent runat="server">
                                                <dxe:ASPxTextBox ID="txtCurrentFTPLocation" runat="server" />
                                                <dxe:ASPxButton ID="ASPxButton3" runat="server" Text="Clear" AutoPostBack="False">
                                                  <ClientSideEvents Click="function(s,e){cbpFtpLocation.PerformCallback('ftplocclear~1');}" />
                                                </dxe:ASPxButton>
                                                <dxwgv:ASPxGridView ID="grdFtpLocs" runat="server" DataSourceID="dsFTPLocs" KeyFieldName="LocationId" OnHtmlEditFormCreated="GrdFtpLocsHtmlEditFormCreated" OnRowInserting="GrdFtpLocsRowInserting" OnRowUpdating="GrdFtpLocsRowUpdating">
                                                  <Columns>
                                                    <dxwgv:GridViewCommandColumn NewButton-Visible="True" EditButton-Visible="True" />
                                                    <dxwgv:GridViewDataTextColumn FieldName="Name" PropertiesTextEdit-ConvertEmptyStringToNull="False" />
                                                    <dxwgv:GridViewDataTextColumn FieldName="HostName" Caption="Host" PropertiesTextEdit-ConvertEmptyStringToNull="False" />
                                                    <dxwgv:GridViewDataTextColumn FieldName="Port" PropertiesTextEdit-ConvertEmptyStringToNull="False" />
                                                    <dxwgv:GridViewDataTextColumn FieldName="UserName" Caption="User" PropertiesTextEdit-ConvertEmptyStringToNull="False" />
                                                    <dxwgv:GridViewDataTextColumn FieldName="Password" Visible="False" EditFormSettings-Visible="True" PropertiesTextEdit-ConvertEmptyStringToNull="False" />
                                                    <dxwgv:GridViewDataTextColumn FieldName="FtpFolderName" Caption="Folder" PropertiesTextEdit-ConvertEmptyStringToNull="False" />
                                                    <dxwgv:GridViewDataComboBoxColumn FieldName="Mode" Visible="False" EditFormSettings-Visible="True">
                                                      <PropertiesComboBox>
                                                        <Items>
                                                          <dxe:ListEditItem Text="Passive" Value="Passive" />
                                                          <dxe:ListEditItem Text="Active" Value="Active" />
                                                        </Items>
                                                      </PropertiesComboBox>
                                                    </dxwgv:GridViewDataComboBoxColumn>
                                                    <dxwgv:GridViewDataTextColumn FieldName="EncryptionType" Visible="False" EditFormSettings-Visible="True" PropertiesTextEdit-ConvertEmptyStringToNull="False" />
                                                    <dxwgv:GridViewDataTextColumn FieldName="DecryptionKey" Visible="False" EditFormSettings-Visible="True" PropertiesTextEdit-ConvertEmptyStringToNull="False" />
                                                    <dxwgv:GridViewDataCheckColumn FieldName="Uuencode" Visible="False" EditFormSettings-Visible="True" />
                                                    <dxwgv:GridViewDataCheckColumn FieldName="ZipFlag" Visible="False" EditFormSettings-Visible="True" />
                                                    <dxwgv:GridViewDataCheckColumn FieldName="UnzipFirstFlag" Visible="False" EditFormSettings-Visible="True" />
                                                    <dxwgv:GridViewDataCheckColumn FieldName="Enabled" Visible="False" EditFormSettings-Visible="True" />
                                                  </Columns>
                                                  <SettingsBehavior AllowSelectSingleRowOnly="true" AllowSelectByRowClick="true" />
                                                  <ClientSideEvents SelectionChanged="function(s,e){cbpFtpLocation.PerformCallback('ftplocselect~1');}" />
                                                </dxwgv:ASPxGridView>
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
<dxpc:ASPxPopupControl ID="popFileFormats" runat="server" ClientInstanceName="popFileFormats" HeaderText="File Formats">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
      <dxm:ASPxMenu ID="ASPxMenu1" runat="server">
        <Items>
          <dxm:MenuItem Name="New" Text="New" />
          <dxm:MenuItem Name="Save" Text="Save" />
        </Items>
        <ClientSideEvents ItemClick="function(s,e){cbpFileFormat.PerformCallback(e.item.name=='New'?'formatnew~1':'update~1');}" />
      </dxm:ASPxMenu>
      <dxcp:ASPxCallbackPanel ID="cbpFileFormat" runat="server" ClientInstanceName="cbpFileFormat" OnCallback="CbpFileFormatCallBack">
        <ClientSideEvents EndCallback="function(s,e){cbpDistributionTab.PerformCallback('refreshformatlist~1');}" />
        <PanelCollection><dxp:PanelContent runat="server">
      <dxwgv:ASPxGridView ID="grdFileFormats" runat="server" DataSourceID="dsFileFormats" KeyFieldName="FileFormaId">
        <Columns>
          <dxwgv:GridViewCommandColumn ShowSelectCheckbox="true" />
          <dxwgv:GridViewDataTextColumn FieldName="Description" Caption="File Format" />
        </Columns>
        <SettingsBehavior AllowSelectSingleRowOnly="true" />
        <ClientSideEvents SelectionChanged="function(s,e){cbpFileFormat.PerformCallback('formatselect~1');}" />
      </dxwgv:ASPxGridView>
      <dxcp:ASPxCallbackPanel ID="cbpResetFileFormatFields" runat="server" ClientInstanceName="cbpResetFileFormatFields" OnCallback="CbpResetFileFormatFieldsCallBack">
        <PanelCollection><dxp:PanelContent runat="server">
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
        </dxp:PanelContent></PanelCollection>
      </dxcp:ASPxCallbackPanel>
        </dxp:PanelContent></PanelCollection>
      </dxcp:ASPxCallbackPanel>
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
<dxcp:ASPxCallbackPanel ID="cbpCloseFolderSelection" runat="server" OnCallback="CbpCloseFolderSelectionCallBack" />

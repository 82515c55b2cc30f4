<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popMaintainConnections" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallback" TagPrefix="dxcb" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxHiddenField" TagPrefix="dxhf" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxLoadingPanel" TagPrefix="dxlp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxSplitter" TagPrefix="dxsp" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server" id="Head1"><title>GalveVo</title>
<script type="text/javascript">
  // Use: hands the connection's id to the screen that opened the popup and closes it (cbpMain's cpParentReturnMethod and
  // cpParentPopup); a connection changed and not saved (connectionDirty) is saved first (saveWarnpopup, cbkIsDirtySave).
  function useConnection() {
    if (cbpMain.cpParentReturnMethod) { cbpMain.cpParentReturnMethod(lblPopConnID.GetText()); cbpMain.cpParentPopup.Hide(); }
  }
  document.addEventListener('change', function (e) { if (e.target.closest('[id$=_cbpConnectionFields]')) window.connectionDirty = true; });
</script>
</head>
<body>
<form id="form1" runat="server">
  <asp:ObjectDataSource ID="dsFTPLocs" runat="server" TypeName="TALLENEX.GalveVo.Service.Import.ImportHelpers.ImportDataFileFtpLocationAdmin" SelectMethod="GetAllFileFtpLocations" />
  <dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
  <dxhf:ASPxHiddenField ID="hidControls" runat="server" />
  <dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" ClientInstanceName="cbpMain" OnCallback="cbpMain_CallBack">
    <PanelCollection>
      <dxp:PanelContent runat="server">
        <dxsp:ASPxSplitter ID="PopConnSplitter" runat="server">
          <Panes>
            <dxsp:SplitterPane Name="Pane1">
              <ContentCollection>
                <dxsp:SplitterContentControl ID="LHSPane" runat="server">
                  <dxwgv:ASPxGridView ID="grdConnections" runat="server" ClientInstanceName="grdConnections" DataSourceID="dsFTPLocs" KeyFieldName="LocationId" AutoGenerateColumns="False">
                    <Columns>
                      <dxwgv:GridViewCommandColumn ShowSelectCheckbox="True" />
                      <dxwgv:GridViewDataTextColumn FieldName="Name" />
                      <dxwgv:GridViewDataTextColumn FieldName="HostName" Caption="Host" />
                      <dxwgv:GridViewDataCheckColumn FieldName="Enabled" Caption="Active" />
                    </Columns>
                    <SettingsBehavior AllowSelectSingleRowOnly="True" />
                    <ClientSideEvents SelectionChanged="function(s,e){cbpConnectionFields.PerformCallback('load~1');}" />
                  </dxwgv:ASPxGridView>
                </dxsp:SplitterContentControl>
              </ContentCollection>
            </dxsp:SplitterPane>
            <dxsp:SplitterPane Name="Pane2">
              <ContentCollection>
                <dxsp:SplitterContentControl ID="RHSpane" runat="server">
                  <dxcp:ASPxCallbackPanel ID="cbpConnectionFields" runat="server" ClientInstanceName="cbpConnectionFields" OnCallback="cbpConnectionFields_CallBack">
                    <ClientSideEvents EndCallback="function(s,e){window.connectionDirty=false;}" />
                    <PanelCollection>
                      <dxp:PanelContent runat="server">
                  <dxp:ASPxPanel ID="pnlConnectionDetails" runat="server">
                    <PanelCollection>
                      <dxp:PanelContent ID="PanelContent9" runat="server">
                        <dxe:ASPxLabel ID="ASPxLabel8" runat="server" Text="Id" />
                        <dxe:ASPxLabel ID="lblPopConnID" runat="server" ClientInstanceName="lblPopConnID" />
                        <dxe:ASPxLabel ID="lblPopConnName" runat="server" Text="Name" />
                        <dxe:ASPxTextBox ID="txtPopConnName" runat="server" ClientInstanceName="txtPopConnName">
                          <ValidationSettings><RequiredField IsRequired="True" /></ValidationSettings>
                        </dxe:ASPxTextBox>
                        <dxe:ASPxButton ID="btnPopConnCancel" runat="server" Text="Cancel" AutoPostBack="False">
                          <ClientSideEvents Click="function(s,e){cbpConnectionFields.PerformCallback('clear~1');}" />
                        </dxe:ASPxButton>
                        <dxe:ASPxButton ID="btnPopConnSave" runat="server" Text="Save" AutoPostBack="False">
                          <ClientSideEvents Click="function(s,e){cbkSave.PerformCallback('save');}" />
                        </dxe:ASPxButton>
                        <dxe:ASPxButton ID="btnPopConnSaveAs" runat="server" Text="Save As" AutoPostBack="False">
                          <ClientSideEvents Click="function(s,e){popupSaveAs.Show();}" />
                        </dxe:ASPxButton>
                        <dxe:ASPxButton ID="btnUse" runat="server" Text="Use" AutoPostBack="False">
                          <ClientSideEvents Click="function(s,e){if(window.connectionDirty){saveWarnpopup.Show();cbkIsDirtySave.PerformCallback('save~1');}else useConnection();}" />
                        </dxe:ASPxButton>
                        <dxe:ASPxLabel ID="lblAccount" runat="server" Text="Account" />
                        <dxe:ASPxTextBox ID="txtPopAccount" runat="server">
                          <ValidationSettings><RequiredField IsRequired="True" /></ValidationSettings>
                        </dxe:ASPxTextBox>
                        <dxe:ASPxLabel ID="ASPxLabel1" runat="server" Text="Password" />
                        <dxe:ASPxTextBox ID="txtPopPwd" runat="server" Password="True">
                          <ValidationSettings><RequiredField IsRequired="True" /></ValidationSettings>
                        </dxe:ASPxTextBox>
                        <dxe:ASPxLabel ID="lblHost" runat="server" Text="Host" />
                        <dxe:ASPxTextBox ID="txtPopHost" runat="server">
                          <ValidationSettings><RequiredField IsRequired="True" /></ValidationSettings>
                        </dxe:ASPxTextBox>
                        <dxe:ASPxLabel ID="ASPxLabel3" runat="server" Text="Port" />
                        <dxe:ASPxTextBox ID="txtPopHostPort" runat="server">
                          <ValidationSettings><RequiredField IsRequired="True" /></ValidationSettings>
                        </dxe:ASPxTextBox>
                        <dxe:ASPxLabel ID="ASPxLabel4" runat="server" Text="Folder" />
                        <dxe:ASPxTextBox ID="txtPopDir" runat="server">
                          <ValidationSettings><RequiredField IsRequired="True" /></ValidationSettings>
                        </dxe:ASPxTextBox>
                        <dxe:ASPxLabel ID="ASPxLabel2" runat="server" Text="Encryption" />
                        <dxe:ASPxTextBox ID="txtPopEncryptionType" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel5" runat="server" Text="Key" />
                        <dxe:ASPxTextBox ID="txtPopEncryptionKey" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel6" runat="server" Text="Mode" />
                        <dxe:ASPxComboBox ID="cboMode" runat="server">
                          <Items>
                            <dxe:ListEditItem Text="Passive" Value="Passive" />
                            <dxe:ListEditItem Text="Active" Value="Active" />
                          </Items>
                        </dxe:ASPxComboBox>
                        <dxe:ASPxCheckBox ID="chkPopUuenCode" runat="server" Text="UUEncode" />
                        <dxe:ASPxCheckBox ID="chkPopZipFlag" runat="server" Text="Zip" />
                        <dxe:ASPxCheckBox ID="chkPopUnZipFirst" runat="server" Text="Unzip first" />
                        <dxe:ASPxCheckBox ID="chkPopActive" runat="server" Text="Active" />
                        <dxcb:ASPxCallback ID="cbkSave" runat="server" ClientInstanceName="cbkSave" OnCallback="cbkSave_Callback">
                          <ClientSideEvents CallbackComplete="function(s,e){if(parseInt(e.result)>0){window.connectionDirty=false;cbpMain.PerformCallback('select~'+e.result+'|load~1');}else{alert('Fill in the connection fields.');}}" />
                        </dxcb:ASPxCallback>
                        <dxm:ASPxPopupMenu ID="popConnMenu" runat="server">
                          <Items>
                            <dxm:MenuItem Name="new" Text="New" />
                            <dxm:MenuItem Name="activate" Text="Activate" />
                            <dxm:MenuItem Name="deactivate" Text="Deactivate" />
                          </Items>
                          <ClientSideEvents ItemClick="function(s,e){if(e.item.name=='new'){cbpConnectionFields.PerformCallback('new~1');}else{cbpMain.PerformCallback(e.item.name+'~1');}}" />
                        </dxm:ASPxPopupMenu>
                      </dxp:PanelContent>
                    </PanelCollection>
                  </dxp:ASPxPanel>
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
  <dxpc:ASPxPopupControl ID="popupSaveAs" runat="server" ClientInstanceName="popupSaveAs" HeaderText="Save As">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl4" runat="server">
        <dxe:ASPxLabel ID="ASPxLabel7" runat="server" Text="Name" />
        <dxe:ASPxTextBox ID="txtSaveAsName" runat="server" ClientInstanceName="txtSaveAsName" />
        <dxe:ASPxButton ID="ASPxButton3" runat="server" Text="OK" AutoPostBack="False">
          <ClientSideEvents Click="function(s,e){cbkSaveAs.PerformCallback('saveAs~'+txtSaveAsName.GetText());}" />
        </dxe:ASPxButton>
        <dxe:ASPxButton ID="ASPxButton4" runat="server" Text="Cancel" AutoPostBack="False">
          <ClientSideEvents Click="function(s,e){popupSaveAs.Hide();}" />
        </dxe:ASPxButton>
        <dxcb:ASPxCallback ID="cbkSaveAs" runat="server" ClientInstanceName="cbkSaveAs" OnCallback="cbkSaveAs_Callback">
          <ClientSideEvents CallbackComplete="function(s,e){if(parseInt(e.result)>0){popupSaveAs.Hide();cbpMain.PerformCallback('select~'+e.result+'|load~1');}}" />
        </dxcb:ASPxCallback>
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="saveWarnpopup" runat="server" ClientInstanceName="saveWarnpopup">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl7" runat="server">
        <dxlp:ASPxLoadingPanel ID="lpWarnMessage" runat="server" />
        <dxe:ASPxLabel ID="lblWarnMessage" runat="server" Text="Saving the changes to the connection" />
        <dxcb:ASPxCallback ID="cbkIsDirtySave" runat="server" ClientInstanceName="cbkIsDirtySave" OnCallback="cbkIsDirtySave_Callback">
          <ClientSideEvents CallbackComplete="function(s,e){saveWarnpopup.Hide();if(parseInt(e.result)>0){window.connectionDirty=false;useConnection();}else{alert('Fill in the connection fields.');}}" />
        </dxcb:ASPxCallback>
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="errpopup" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
        <dxe:ASPxLabel ID="errmessage" runat="server" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
</form>
</body>
</html>

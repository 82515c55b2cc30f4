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
<head runat="server" id="Head1"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
  <asp:ObjectDataSource ID="dsFTPLocs" runat="server" />
  <dxhf:ASPxHiddenField ID="hdnControl" runat="server" />
  <dxhf:ASPxHiddenField ID="hidControls" runat="server" />
  <dxcp:ASPxCallbackPanel ID="cbpMain" runat="server" OnCallback="cbpMain_CallBack">
    <PanelCollection>
      <dxp:PanelContent runat="server">
        <dxsp:ASPxSplitter ID="PopConnSplitter" runat="server">
          <Panes>
            <dxsp:SplitterPane Name="Pane1">
              <ContentCollection>
                <dxsp:SplitterContentControl ID="LHSPane" runat="server">
                  <dxwgv:ASPxGridView ID="grdConnections" runat="server" />
                </dxsp:SplitterContentControl>
              </ContentCollection>
            </dxsp:SplitterPane>
            <dxsp:SplitterPane Name="Pane2">
              <ContentCollection>
                <dxsp:SplitterContentControl ID="RHSpane" runat="server">
                  <dxcp:ASPxCallbackPanel ID="cbpConnectionFields" runat="server" OnCallback="cbpConnectionFields_CallBack" />
                  <dxp:ASPxPanel ID="pnlConnectionDetails" runat="server">
                    <PanelCollection>
                      <dxp:PanelContent ID="PanelContent9" runat="server">
                        <dxe:ASPxLabel ID="ASPxLabel8" runat="server" />
                        <dxe:ASPxLabel ID="lblPopConnID" runat="server" />
                        <dxe:ASPxLabel ID="lblPopConnName" runat="server" />
                        <dxe:ASPxTextBox ID="txtPopConnName" runat="server" />
                        <dxe:ASPxButton ID="btnPopConnCancel" runat="server" />
                        <dxe:ASPxButton ID="btnPopConnSave" runat="server" />
                        <dxe:ASPxButton ID="btnPopConnSaveAs" runat="server" />
                        <dxe:ASPxButton ID="btnUse" runat="server" />
                        <dxe:ASPxLabel ID="lblAccount" runat="server" />
                        <dxe:ASPxTextBox ID="txtPopAccount" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
                        <dxe:ASPxTextBox ID="txtPopPwd" runat="server" />
                        <dxe:ASPxLabel ID="lblHost" runat="server" />
                        <dxe:ASPxTextBox ID="txtPopHost" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel3" runat="server" />
                        <dxe:ASPxTextBox ID="txtPopHostPort" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel4" runat="server" />
                        <dxe:ASPxTextBox ID="txtPopDir" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
                        <dxe:ASPxTextBox ID="txtPopEncryptionType" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel5" runat="server" />
                        <dxe:ASPxTextBox ID="txtPopEncryptionKey" runat="server" />
                        <dxe:ASPxLabel ID="ASPxLabel6" runat="server" />
                        <dxe:ASPxComboBox ID="cboMode" runat="server" />
                        <dxe:ASPxCheckBox ID="chkPopUuenCode" runat="server" />
                        <dxe:ASPxCheckBox ID="chkPopZipFlag" runat="server" />
                        <dxe:ASPxCheckBox ID="chkPopUnZipFirst" runat="server" />
                        <dxe:ASPxCheckBox ID="chkPopActive" runat="server" />
                        <dxcb:ASPxCallback ID="cbkSave" runat="server" OnCallback="cbkSave_Callback" />
                        <dxm:ASPxPopupMenu ID="popConnMenu" runat="server" />
                      </dxp:PanelContent>
                    </PanelCollection>
                  </dxp:ASPxPanel>
                </dxsp:SplitterContentControl>
              </ContentCollection>
            </dxsp:SplitterPane>
          </Panes>
        </dxsp:ASPxSplitter>
      </dxp:PanelContent>
    </PanelCollection>
  </dxcp:ASPxCallbackPanel>
  <dxpc:ASPxPopupControl ID="popupSaveAs" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl4" runat="server">
        <dxe:ASPxLabel ID="ASPxLabel7" runat="server" />
        <dxe:ASPxTextBox ID="txtSaveAsName" runat="server" />
        <dxe:ASPxButton ID="ASPxButton3" runat="server" />
        <dxe:ASPxButton ID="ASPxButton4" runat="server" />
        <dxcb:ASPxCallback ID="cbkSaveAs" runat="server" OnCallback="cbkSaveAs_Callback" />
      </dxpc:PopupControlContentControl>
    </ContentCollection>
  </dxpc:ASPxPopupControl>
  <dxpc:ASPxPopupControl ID="saveWarnpopup" runat="server">
    <ContentCollection>
      <dxpc:PopupControlContentControl ID="PopupControlContentControl7" runat="server">
        <dxlp:ASPxLoadingPanel ID="lpWarnMessage" runat="server" />
        <dxe:ASPxLabel ID="lblWarnMessage" runat="server" />
        <dxcb:ASPxCallback ID="cbkIsDirtySave" runat="server" OnCallback="cbkIsDirtySave_Callback" />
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

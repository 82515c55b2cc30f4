<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlUserAdmin" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxCallbackPanel" TagPrefix="dxcp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxClasses" TagPrefix="dxw" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView.Export" TagPrefix="dxwgv2" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxMenu" TagPrefix="dxm" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPanel" TagPrefix="dxp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxPopupControl" TagPrefix="dxpc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxRoundPanel" TagPrefix="dxrp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxSplitter" TagPrefix="dxsp" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTabControl" TagPrefix="dxtc" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeList" TagPrefix="dxwtl" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxTreeView" TagPrefix="dxtv" %>
<dxrp:ASPxRoundPanel ID="userRpl" runat="server">
  <PanelCollection>
    <dxp:PanelContent ID="userPanelContainer" runat="server">
      <dxcp:ASPxCallbackPanel ID="CbpUserAdmin" runat="server" ClientInstanceName="CbpUserAdmin" OnCallback="CbpUserAdminCallBack">
        <PanelCollection>
          <dxp:PanelContent ID="PanelContent6" runat="server">
            <dxtc:ASPxPageControl ID="pgcUserMgmt" runat="server" OnActiveTabChanged="PgcUserMgmtActiveTabChanged">
              <TabPages>
                <dxtc:TabPage Name="Tab1" Text="Tab1">
                  <ContentCollection>
                    <dxw:ContentControl ID="tabUsersContent" runat="server">
                      <dxsp:ASPxSplitter ID="userSplitter" runat="server">
                        <Panes>
                          <dxsp:SplitterPane Name="Pane1">
                            <ContentCollection>
                              <dxsp:SplitterContentControl ID="userMgmtNav" runat="server">
                                <dxcp:ASPxCallbackPanel ID="CbpUserMgmtNav" runat="server" OnCallback="CbpUserMgmtNavCallBack">
                                  <PanelCollection>
                                    <dxp:PanelContent ID="PanelContent7" runat="server">
                                      <dxe:ASPxButton ID="btnAddNewUser" runat="server" />
                                      <dxwtl:ASPxTreeList ID="treeUserMgmt" runat="server" KeyFieldName="UserId" ParentFieldName="ParentId" OnCustomJSProperties="TreeUserMgmtCustomJSProperties" OnCustomCallback="TreeUserMgmtCustomCallback">
                                        <Columns>
                                          <dxwtl:TreeListDataColumn FieldName="UserName" Caption="User" />
                                        </Columns>
                                        <SettingsBehavior AllowFocusedNode="True" />
                                        <ClientSideEvents FocusedNodeChanged="function(s,e){var k=s.GetFocusedNodeKey();if(s.cpKeyData[k]==2)CbpUserMgmtContent.PerformCallback('loadUserDetails~'+k);}" />
                                      </dxwtl:ASPxTreeList>
                                    </dxp:PanelContent>
                                  </PanelCollection>
                                </dxcp:ASPxCallbackPanel>
                              </dxsp:SplitterContentControl>
                            </ContentCollection>
                          </dxsp:SplitterPane>
                          <dxsp:SplitterPane Name="Pane2">
                            <ContentCollection>
                              <dxsp:SplitterContentControl ID="userDetailContent" runat="server">
                                <dxcp:ASPxCallbackPanel ID="CbpUserMgmtContent" runat="server" ClientInstanceName="CbpUserMgmtContent" OnCallback="CbpUserMgmtContentCallBack">
                                  <PanelCollection>
                                    <dxp:PanelContent ID="PanelContent8" runat="server">
                                      <dxpc:ASPxPopupControl ID="popUserActionMessage" runat="server">
                                        <ContentCollection>
                                          <dxpc:PopupControlContentControl ID="PopupControlContentControl5" runat="server">
                                            <dxe:ASPxLabel ID="lblUserActionMessage" runat="server" />
                                            <dxe:ASPxButton ID="btnUserActionMessageClose" runat="server" />
                                          </dxpc:PopupControlContentControl>
                                        </ContentCollection>
                                      </dxpc:ASPxPopupControl>
                                      <dxrp:ASPxRoundPanel ID="rplUserDetails" runat="server">
                                        <PanelCollection>
                                          <dxp:PanelContent ID="PanelContent1" runat="server">
                                            <dxe:ASPxTextBox ID="txtFirstName" runat="server" />
                                            <dxe:ASPxTextBox ID="txtLastName" runat="server" />
                                            <dxe:ASPxTextBox ID="txtEmail" runat="server" />
                                            <dxe:ASPxLabel ID="txtAccountDisabledStatus" runat="server" />
                                            <dxe:ASPxLabel ID="txtAccountLockedStatus" runat="server" />
                                            <dxe:ASPxLabel ID="txtAccountExpiredStatus" runat="server" />
                                            <dxe:ASPxButton ID="btnDisableAccount" runat="server"><ClientSideEvents Click="function(s,e){e.processOnServer=false;CbpUserMgmtContent.PerformCallback('disable~1');}" /></dxe:ASPxButton>
                                            <dxe:ASPxButton ID="btnUnlockUser" runat="server"><ClientSideEvents Click="function(s,e){e.processOnServer=false;CbpUserMgmtContent.PerformCallback('unlock~1');}" /></dxe:ASPxButton>
                                            <dxe:ASPxButton ID="btnResetPassword" runat="server"><ClientSideEvents Click="function(s,e){e.processOnServer=false;CbpUserMgmtContent.PerformCallback('resetPassword~1');}" /></dxe:ASPxButton>
                                            <dxe:ASPxButton ID="btnSaveUserAccount" runat="server"><ClientSideEvents Click="function(s,e){e.processOnServer=false;CbpUserMgmtContent.PerformCallback('updateUserDetails~1');}" /></dxe:ASPxButton>
                                            <dxrp:ASPxRoundPanel ID="rplUserAuditDetails" runat="server">
                                              <PanelCollection>
                                                <dxp:PanelContent ID="PanelContent2" runat="server">
                                                  <dxe:ASPxTextBox ID="txtAccountCreateDate" runat="server" />
                                                  <dxe:ASPxTextBox ID="txtLastLoginDate" runat="server" />
                                                  <dxe:ASPxTextBox ID="txtLastActivityDate" runat="server" />
                                                  <dxe:ASPxTextBox ID="txtLastPasswordChanged" runat="server" />
                                                  <dxe:ASPxTextBox ID="txtExpiryDate" runat="server" />
                                                  <dxe:ASPxTextBox ID="txtLastLockout" runat="server" />
                                                </dxp:PanelContent>
                                              </PanelCollection>
                                            </dxrp:ASPxRoundPanel>
                                          </dxp:PanelContent>
                                        </PanelCollection>
                                      </dxrp:ASPxRoundPanel>
                                    </dxp:PanelContent>
                                  </PanelCollection>
                                </dxcp:ASPxCallbackPanel>
                              </dxsp:SplitterContentControl>
                            </ContentCollection>
                          </dxsp:SplitterPane>
                        </Panes>
                      </dxsp:ASPxSplitter>
                    </dxw:ContentControl>
                  </ContentCollection>
                </dxtc:TabPage>
                <dxtc:TabPage Name="Tab2" Text="Tab2">
                  <ContentCollection>
                    <dxw:ContentControl ID="tabRolesContent" runat="server">
                      <dxsp:ASPxSplitter ID="splitterRolesMgmt" runat="server">
                        <Panes>
                          <dxsp:SplitterPane Name="Pane1">
                            <ContentCollection>
                              <dxsp:SplitterContentControl ID="splitterUserRolesList" runat="server">
                                <dxcp:ASPxCallbackPanel ID="CbpRoleMgmtNav" runat="server">
                                  <PanelCollection>
                                    <dxp:PanelContent ID="PanelContent9" runat="server">
                                      <dxtv:ASPxTreeView ID="treeUserRolesMgmt" runat="server" />
                                      <dxwtl:ASPxTreeList ID="treeUserRolesMgmt2" runat="server" KeyFieldName="UserId" ParentFieldName="ParentId">
                                        <Columns>
                                          <dxwtl:TreeListDataColumn FieldName="UserName" Caption="User" />
                                        </Columns>
                                        <SettingsBehavior AllowFocusedNode="True" />
                                        <ClientSideEvents FocusedNodeChanged="function(s,e){CbpRoleMgmtContent.PerformCallback('loadRoleDetails~'+s.GetFocusedNodeKey());}" />
                                      </dxwtl:ASPxTreeList>
                                    </dxp:PanelContent>
                                  </PanelCollection>
                                </dxcp:ASPxCallbackPanel>
                              </dxsp:SplitterContentControl>
                            </ContentCollection>
                          </dxsp:SplitterPane>
                          <dxsp:SplitterPane Name="Pane2">
                            <ContentCollection>
                              <dxsp:SplitterContentControl ID="splitterUserRolesContent" runat="server">
                                <dxcp:ASPxCallbackPanel ID="CbpRoleMgmtContent" runat="server" ClientInstanceName="CbpRoleMgmtContent" OnCallback="CbpUserMgmtContentCallBack">
                                  <PanelCollection>
                                    <dxp:PanelContent ID="PanelContent10" runat="server">
                                      <dxpc:ASPxPopupControl ID="popUserRolesMessage" runat="server">
                                        <ContentCollection>
                                          <dxpc:PopupControlContentControl ID="PopupControlContentControl1" runat="server">
                                            <dxe:ASPxLabel ID="lblUserRolesMessage" runat="server" />
                                            <dxe:ASPxButton ID="btnCloseUserRolesMessage" runat="server" />
                                          </dxpc:PopupControlContentControl>
                                        </ContentCollection>
                                      </dxpc:ASPxPopupControl>
                                      <dxrp:ASPxRoundPanel ID="rplRoles" runat="server">
                                        <PanelCollection>
                                          <dxp:PanelContent ID="PanelContent3" runat="server">
                                            <dxwgv:ASPxGridView ID="gvwRoles" runat="server" KeyFieldName="roleid" OnClientLayout="GridClientLayout" OnProcessColumnAutoFilter="GridProcessColumnAutoFilter">
                                              <Columns>
                                                <dxwgv:GridViewCommandColumn ShowSelectCheckbox="true" />
                                                <dxwgv:GridViewDataTextColumn FieldName="rolesdesc" Caption="Role" />
                                              </Columns>
                                            </dxwgv:ASPxGridView>
                                            <dxe:ASPxButton ID="ASPxButton3" runat="server"><ClientSideEvents Click="function(s,e){e.processOnServer=false;CbpRoleMgmtContent.PerformCallback('saveRoleDetails~1');}" /></dxe:ASPxButton>
                                            <dxrp:ASPxRoundPanel ID="rplRolesAuditDetails" runat="server">
                                              <PanelCollection>
                                                <dxp:PanelContent ID="PanelContent4" runat="server">
                                                  <dxe:ASPxTextBox ID="txtLastRoleAssigned" runat="server" />
                                                  <dxe:ASPxTextBox ID="txtRoleAssignedBy" runat="server" />
                                                </dxp:PanelContent>
                                              </PanelCollection>
                                            </dxrp:ASPxRoundPanel>
                                          </dxp:PanelContent>
                                        </PanelCollection>
                                      </dxrp:ASPxRoundPanel>
                                    </dxp:PanelContent>
                                  </PanelCollection>
                                </dxcp:ASPxCallbackPanel>
                              </dxsp:SplitterContentControl>
                            </ContentCollection>
                          </dxsp:SplitterPane>
                        </Panes>
                      </dxsp:ASPxSplitter>
                    </dxw:ContentControl>
                  </ContentCollection>
                </dxtc:TabPage>
                <dxtc:TabPage Name="Tab3" Text="Tab3">
                  <ContentCollection>
                    <dxw:ContentControl ID="tabAuditContent" runat="server">
                      <dxsp:ASPxSplitter ID="splitterLoginAudit" runat="server">
                        <Panes>
                          <dxsp:SplitterPane Name="Pane1">
                            <ContentCollection>
                              <dxsp:SplitterContentControl ID="splitterLoginAuditUsers" runat="server">
                                <dxcp:ASPxCallbackPanel ID="CbpLoginAuditNav" runat="server">
                                  <PanelCollection>
                                    <dxp:PanelContent ID="PanelContent11" runat="server">
                                      <dxtv:ASPxTreeView ID="treeLoginAuditMgmt2" runat="server" />
                                      <dxwtl:ASPxTreeList ID="treeLoginAuditMgmt" runat="server" KeyFieldName="UserId" ParentFieldName="ParentId">
                                        <Columns>
                                          <dxwtl:TreeListDataColumn FieldName="UserName" Caption="User" />
                                        </Columns>
                                        <SettingsBehavior AllowFocusedNode="True" />
                                        <ClientSideEvents FocusedNodeChanged="function(s,e){CbpLoginAuditContent.PerformCallback('loadLoginAuditDetails~'+s.GetFocusedNodeKey());}" />
                                      </dxwtl:ASPxTreeList>
                                    </dxp:PanelContent>
                                  </PanelCollection>
                                </dxcp:ASPxCallbackPanel>
                              </dxsp:SplitterContentControl>
                            </ContentCollection>
                          </dxsp:SplitterPane>
                          <dxsp:SplitterPane Name="Pane2">
                            <ContentCollection>
                              <dxsp:SplitterContentControl ID="splitterLoginAuditContent" runat="server">
                                <dxcp:ASPxCallbackPanel ID="CbpLoginAuditContent" runat="server" ClientInstanceName="CbpLoginAuditContent" OnCallback="CbpUserMgmtContentCallBack">
                                  <PanelCollection>
                                    <dxp:PanelContent ID="PanelContent12" runat="server">
                                      <dxrp:ASPxRoundPanel ID="rplLoginAudit" runat="server">
                                        <PanelCollection>
                                          <dxp:PanelContent ID="PanelContent5" runat="server">
                                            <dxwgv2:ASPxGridViewExporter ID="gvwLoginAuditExport" runat="server" />
                                            <dxwgv:ASPxGridView ID="gvwLoginAudit" runat="server" OnClientLayout="GridClientLayout" OnProcessColumnAutoFilter="GridProcessColumnAutoFilter" />
                                            <dxm:ASPxPopupMenu ID="UserMgmtNavMenu" runat="server" OnItemClick="ToolbarItemClick" />
                                          </dxp:PanelContent>
                                        </PanelCollection>
                                      </dxrp:ASPxRoundPanel>
                                    </dxp:PanelContent>
                                  </PanelCollection>
                                </dxcp:ASPxCallbackPanel>
                              </dxsp:SplitterContentControl>
                            </ContentCollection>
                          </dxsp:SplitterPane>
                        </Panes>
                      </dxsp:ASPxSplitter>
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
</dxrp:ASPxRoundPanel>
<dxpc:ASPxPopupControl ID="popUserMgmtNewUser" runat="server">
  <ContentCollection>
    <dxpc:PopupControlContentControl ID="PopupControlContentControl2" runat="server">
      <dxe:ASPxTextBox ID="txtNewUserFirstName" runat="server" />
      <dxe:ASPxTextBox ID="txtNewUserLastName" runat="server" />
      <dxe:ASPxTextBox ID="txtNewUserEmail" runat="server" />
      <dxe:ASPxTextBox ID="txtNewUserLogin" runat="server" />
      <dxe:ASPxTextBox ID="txtNewUserPwd" runat="server" OnValidation="PasswordValidation" />
      <dxe:ASPxTextBox ID="txtNewUserConfirmPwd" runat="server" />
      <dxe:ASPxButton ID="ASPxButton1" runat="server"><ClientSideEvents Click="function(s,e){e.processOnServer=false;CbpUserAdmin.PerformCallback('newUser~1');}" /></dxe:ASPxButton>
      <dxe:ASPxButton ID="ASPxButton5" runat="server" />
    </dxpc:PopupControlContentControl>
  </ContentCollection>
</dxpc:ASPxPopupControl>

<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popOverwriteHistory" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxEditors" TagPrefix="dxe" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxGridView" TagPrefix="dxwgv" %>
<%@ Register Assembly="DevExpress" Namespace="DevExpress.Web.ASPxNavBar" TagPrefix="dxnb" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
  <dxe:ASPxLabel ID="ASPxLabel1" runat="server" />
  <dxe:ASPxLabel ID="lblSelectedField" runat="server" />
  <dxe:ASPxLabel ID="ASPxLabel2" runat="server" />
  <dxe:ASPxLabel ID="lblValue" runat="server" />
  <dxnb:ASPxNavBar ID="navDetails" runat="server">
    <Groups>
      <dxnb:NavBarGroup Name="Group1" Text="Overwrites">
        <ContentTemplate>
          <asp:ObjectDataSource ID="dsOverwriteHistory" runat="server" TypeName="TALLENEX.GalveVo.Presentation.Helpers.CompositionViewAudit" SelectMethod="GetAudits">
            <SelectParameters>
              <asp:QueryStringParameter Name="compositionViewId" QueryStringField="cvid" Type="Int64" />
              <asp:QueryStringParameter Name="sourceRowId" QueryStringField="bucketid" Type="Int64" />
              <asp:QueryStringParameter Name="columnName" QueryStringField="colname1" Type="String" />
            </SelectParameters>
          </asp:ObjectDataSource>
          <dxwgv:ASPxGridView ID="grdOverwriteHistory" runat="server" DataSourceID="dsOverwriteHistory">
            <Columns>
              <dxwgv:GridViewDataTextColumn FieldName="ColumnName" Caption="Column" GroupIndex="0" />
              <dxwgv:GridViewDataTextColumn FieldName="ChangeToValue" Caption="Value" />
              <dxwgv:GridViewDataTextColumn FieldName="UserName" Caption="User" />
              <dxwgv:GridViewDataDateColumn FieldName="DateTime" Caption="Date" />
            </Columns>
          </dxwgv:ASPxGridView>
        </ContentTemplate>
      </dxnb:NavBarGroup>
      <dxnb:NavBarGroup Name="Group2" Text="Overrides">
        <ContentTemplate>
          <dxwgv:ASPxGridView ID="grdOverrideHistory" runat="server">
            <Columns>
              <dxwgv:GridViewDataTextColumn FieldName="TargetAttributeName" Caption="Column" GroupIndex="0" />
              <dxwgv:GridViewDataTextColumn FieldName="OverrideId" Caption="Override" />
              <dxwgv:GridViewDataTextColumn FieldName="OriginalValue" Caption="Original value" />
              <dxwgv:GridViewDataTextColumn FieldName="Description" Caption="Description" />
              <dxwgv:GridViewDataDateColumn FieldName="ActiveDate" Caption="Active" />
              <dxwgv:GridViewDataDateColumn FieldName="ExpireDate" Caption="Expires" />
              <dxwgv:GridViewDataTextColumn FieldName="UserId" Caption="User" />
            </Columns>
          </dxwgv:ASPxGridView>
        </ContentTemplate>
      </dxnb:NavBarGroup>
      <dxnb:NavBarGroup Name="Group3" Text="Rule">
        <ContentTemplate>
          <dxwgv:ASPxGridView ID="grdRuleDetails" runat="server" />
          <dxe:ASPxLabel ID="lblRuleDetails" runat="server" />
          <dxe:ASPxLabel ID="lblRuleType" runat="server" />
        </ContentTemplate>
      </dxnb:NavBarGroup>
    </Groups>
  </dxnb:ASPxNavBar>
</form>
</body>
</html>

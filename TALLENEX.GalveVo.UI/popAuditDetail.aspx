<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popAuditDetail" %>
<%@ Register Src="~/UserControls/ctlAuditSummary.ascx" TagPrefix="uc" TagName="ctlAuditSummary" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server" id="Head1"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
  <uc:ctlAuditSummary ID="AuditControl" runat="server" />
</form>
</body>
</html>

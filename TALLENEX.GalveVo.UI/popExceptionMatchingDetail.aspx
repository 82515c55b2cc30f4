<%@ Page Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.popExceptionMatchingDetail" %>
<%@ Register Src="~/UserControls/ctlExceptionMatchingDetail.ascx" TagPrefix="uc" TagName="ctlExceptionMatchingDetail" %>
<!DOCTYPE html>
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server"><title>GalveVo</title></head>
<body>
<form id="form1" runat="server">
  <uc:ctlExceptionMatchingDetail ID="ExceptionMatchingDetail" runat="server" />
</form>
</body>
</html>

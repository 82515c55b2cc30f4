<%@ Control Language="C#" AutoEventWireup="true" Inherits="TALLENEX.GalveVo.UI.ctlError" %>
<%-- The tab the shell loads when a page fails (pagACInvest.OnError, tab 1000). --%>
<div class="errorView">
  <h3>An error occurred</h3>
  <p>The page could not be shown. The error has been logged; choose a tab from the menu to go on.</p>
</div>

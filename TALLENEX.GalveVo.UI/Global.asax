<%@ Application Language="C#" Inherits="TALLENEX.GalveVo.UI.Global" %>

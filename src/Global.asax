<%@ Application Language="C#" Inherits="SelraNia.Server.WebApp.Global" %>

<%@ WebService Language="C#" Class="SelraNia.Server.WebApp.SearchAPI" %>

<%@ WebService Language="C#" Class="SelraNia.Server.WebApp.GroupAPI" %>

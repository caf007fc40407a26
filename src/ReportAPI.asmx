<%@ WebService Language="C#" Class="SelraNia.Server.WebApp.ReportAPI" %>

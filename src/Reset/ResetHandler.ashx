<%@ WebHandler Language="C#" Class="SelraNia.Server.WebApp.Reset.ResetHandler" %>

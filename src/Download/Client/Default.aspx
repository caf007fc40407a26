<%@ Page Language="C#" Inherits="SelraNia.Server.WebApp.Download_Client_Default" %>

<%@ Page Language="C#" Inherits="SelraNia.Server.WebApp.AttachmentsView" %>

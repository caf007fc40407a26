<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelraNia.Server.WebApp.PasswordChangeSuccess" %>
<!DOCTYPE html>
<html>
<head><title>Password changed</title></head>
<body>
  <form id="form1" runat="server">
    <div id="divPageTitle" runat="server">Your password has been changed.</div>
  </form>
</body>
</html>

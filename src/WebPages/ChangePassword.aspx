<%@ Page Language="C#" AutoEventWireup="true" Inherits="SelraNia.Server.WebApp.ChangePassword" %>
<!DOCTYPE html>
<html>
<head><title>Change password</title></head>
<body>
  <form id="form1" runat="server">
    <div id="divPageTitle" runat="server">Change password</div>
    <p>
      <asp:Label ID="lbOldPassword" runat="server" AssociatedControlID="tbOldPassword" Text="Old password" />
      <asp:TextBox ID="tbOldPassword" runat="server" TextMode="Password" />
      <asp:RequiredFieldValidator ID="rfvPassword" runat="server" ControlToValidate="tbOldPassword" EnableClientScript="false" Text="Required" />
      <span id="custOldPasswordCheck" runat="server"></span>
    </p>
    <p>
      <asp:Label ID="lbNewPassword" runat="server" AssociatedControlID="tbNewPassword" Text="New password" />
      <asp:TextBox ID="tbNewPassword" runat="server" TextMode="Password" />
      <asp:RequiredFieldValidator ID="rtvNewPassword" runat="server" ControlToValidate="tbNewPassword" EnableClientScript="false" Text="Required" />
      <asp:RegularExpressionValidator ID="regexNewPassword" runat="server" ControlToValidate="tbNewPassword" EnableClientScript="false" Text="The password does not follow the password rules." />
    </p>
    <p>
      <asp:Label ID="lbConfirmPassword" runat="server" AssociatedControlID="tbConfirmation" Text="Confirm new password" />
      <asp:TextBox ID="tbConfirmation" runat="server" TextMode="Password" />
      <asp:RequiredFieldValidator ID="rfvConfirmPassword" runat="server" ControlToValidate="tbConfirmation" EnableClientScript="false" Text="Required" />
      <asp:CompareValidator ID="fvCompare" runat="server" ControlToValidate="tbConfirmation" ControlToCompare="tbNewPassword" EnableClientScript="false" Text="The passwords differ." />
    </p>
    <asp:Button ID="bOK" runat="server" Text="OK" OnClick="bOK_Click" />
  </form>
</body>
</html>

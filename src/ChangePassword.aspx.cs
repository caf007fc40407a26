/*
 * Lets a user change the password of the account whose ID is in the query string. On first load it
 * copies the shared password-policy pattern into the new-password validator. On submit it checks
 * the old password, then saves the new one and redirects to a success page, or leaves the user on
 * the form with an error shown.
 */
using SelraNia.Common.Utilities;
using System;

namespace SelraNia.Server.WebApp
{
    public class ChangePassword : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.HtmlControls.HtmlGenericControl divPageTitle;
        protected System.Web.UI.WebControls.Label lbOldPassword;
        protected System.Web.UI.WebControls.TextBox tbOldPassword;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvPassword;
        protected System.Web.UI.HtmlControls.HtmlGenericControl custOldPasswordCheck;
        protected System.Web.UI.WebControls.Label lbNewPassword;
        protected System.Web.UI.WebControls.TextBox tbNewPassword;
        protected System.Web.UI.WebControls.RequiredFieldValidator rtvNewPassword;
        protected System.Web.UI.WebControls.RegularExpressionValidator regexNewPassword;
        protected System.Web.UI.WebControls.Label lbConfirmPassword;
        protected System.Web.UI.WebControls.TextBox tbConfirmation;
        protected System.Web.UI.WebControls.RequiredFieldValidator rfvConfirmPassword;
        protected System.Web.UI.WebControls.CompareValidator fvCompare;
        protected System.Web.UI.WebControls.Button bOK;

        private const string QUERY_STRING_USERID = "UserID";
        private const string RESOURCE_PASSWORD_WAS_RESET = "PasswordWasReset";

        /// <summary>
        /// long.MinValue means the ID has not been read yet, so the query string is parsed at most
        /// once per page instance.
        /// </summary>
        private long m_UserID = long.MinValue;
        private long UserID
        {
            get
            {
                if (m_UserID == long.MinValue)
                {
                    // A missing UserID key yields null, which Convert.ToInt64 turns into 0; a
                    // non-numeric value throws FormatException.
                    m_UserID = Convert.ToInt64(Request.QueryString[QUERY_STRING_USERID]);
                    }
                return m_UserID;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // The pattern is assigned only on the initial GET, not on postbacks.
                regexNewPassword.ValidationExpression = SystemPassword.Instance.GetPattern();
            }
        }

        protected void bOK_Click(object sender, EventArgs e)
        {
            if (Page.IsValid)
            {
                string ErrorMessage = "";
                // Once this message is set it blocks the change below, even when the new password
                // and its confirmation match.
                if (SelraNia.Server.AdminConsole.AdminModal.UsersLogic.IsOldPasswordOk(UserID, tbOldPassword.Text) == false)
                {
                    ErrorMessage = "Old password is incorrect. Letters in password must be typed in correct case.";
                }

                // Both conditions must hold: the confirmation must equal the new password and the
                // old-password check must have passed.
                if ((tbNewPassword.Text == tbConfirmation.Text) && (ErrorMessage == ""))
                {
                    SelraNia.Server.AdminConsole.AdminModal.UsersLogic.ChangePassword(UserID, tbNewPassword.Text);
                    // Response.Redirect with one argument ends the response, so on success the
                    // message assignment below never runs.
                    Response.Redirect("~/WebPages/PasswordChangeSuccess.aspx");
                }
                else
                {
                    // Rerunning the compare validator makes its mismatch message show. It also
                    // runs when only the old password was wrong, and then it passes silently.
                    fvCompare.Validate();
                }

                // An empty string here clears any old-password message left from an earlier
                // submit.
                custOldPasswordCheck.InnerText = ErrorMessage;
            }
        }
    }
}

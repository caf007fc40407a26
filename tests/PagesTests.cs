/*
 * Builds ASP.NET pages directly and runs one handler each without the page pipeline. Load copies
 * the current context, request, response and cache into the page's private fields by reflection,
 * then invokes a non-public handler. Set first plants controls into the page's control fields.
 * Assertions check the response's status, headers, redirect or output for the URL and query string
 * Request set up.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using SelraNia.Server.AdminConsole.AdminModal;
using SelraNia.Server.WebApp;
using Xunit;

namespace SelraNia.Server.Tests
{
    public class PagesTests : TestServer
    {
        private static void Load(Page page, string method = "Page_Load")
        {
            HttpContext context = HttpContext.Current;
            // Pairs of private field name and value, read two at a time below, so the array must
            // keep an even length; without them the page's Request, Response and Cache have
            // nothing to return.
            object[] parts = { "_context", context, "_request", context.Request, "_response", context.Response, "_cache", context.Cache };
            for (int i = 0; i < parts.Length; i += 2)
            {
                typeof(Page).GetField((string)parts[i], BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, parts[i + 1]);
            }
            // Called with a null sender and EventArgs.Empty, as event wiring would; the lookup
            // finds only non-public instance methods.
            page.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new object[] { null, EventArgs.Empty });
        }

        private static T Set<T>(Page page, string field, T control)
        {
            // Returns the control it stores, so it can be planted and added in one expression.
            page.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(page, control);
            return control;
        }

        [Fact]
        public void LegacyViewsRedirectPermanently()
        {
            // A legacy path must answer 301 and point to the new view, keeping the query string.
            HttpContext context = Request("admin", null, "http://host/WebPages/SubItemsView.aspx", "documentID=5");
            Load(new SubItemsView());
            Assert.Equal(301, context.Response.StatusCode);
            Assert.Equal("http://host/Views/SubItemView.aspx?documentID=5", context.Response.Headers["Location"]);

            context = Request("admin", null, "http://host/WebPages/AttachmentsView.aspx", "documentID=5");
            Load(new AttachmentsView());
            Assert.Equal("http://host/Views/AttachmentView.aspx?documentID=5", context.Response.Headers["Location"]);
        }

        [Fact]
        public void ChangePasswordChecksTheOldPassword()
        {
            // A wrong old password puts the message in the check control and leaves the password
            // unchanged.
            Assert.Equal("Old password is incorrect. Letters in password must be typed in correct case.", ChangePassword("wrong").InnerText);
            Assert.True(UsersLogic.IsOldPasswordOk(ADMIN_ID, "Admin123"));

            // The right password clears the message, redirects to the success page and stores the
            // new password.
            Assert.Equal("", ChangePassword("Admin123").InnerText);
            Assert.Equal("/WebPages/PasswordChangeSuccess.aspx", HttpContext.Current.Response.RedirectLocation);
            Assert.True(UsersLogic.IsOldPasswordOk(ADMIN_ID, "NewSecret"));
        }

        private static HtmlGenericControl ChangePassword(string oldPassword)
        {
            Request("admin", null, "http://host/WebPages/ChangePassword.aspx", "UserID=" + ADMIN_ID);
            WebApp.ChangePassword page = new WebApp.ChangePassword();
            // The controls carry IDs so the CompareValidator can find them; confirmation matches,
            // so only the old-password check can fail.
            foreach (Control control in new Control[]
            {
                Set(page, "tbOldPassword", new TextBox { ID = "tbOldPassword", Text = oldPassword }),
                Set(page, "tbNewPassword", new TextBox { ID = "tbNewPassword", Text = "NewSecret" }),
                Set(page, "tbConfirmation", new TextBox { ID = "tbConfirmation", Text = "NewSecret" }),
                Set(page, "fvCompare", new CompareValidator { ControlToValidate = "tbConfirmation", ControlToCompare = "tbNewPassword" })
            })
            {
                page.Controls.Add(control);
            }
            HtmlGenericControl check = Set(page, "custOldPasswordCheck", new HtmlGenericControl());
            // Validate runs before the click handler, as a postback would, so the validators have
            // already run.
            page.Validate();
            Load(page, "bOK_Click");
            return check;
        }

        [Fact]
        public void ClientDownloadSendsTheListedFile()
        {
            string installer = Path.GetTempFileName();
            File.WriteAllText(installer, "installer");
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download/Client"));
            // Lists the temp installer under one version, with prerequisites, in the folder the
            // page reads.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download/Client/Downloads.xml"),
                "<Downloads><Download><Name>Client</Name><Version>9.1.0.0</Version><Path>" + installer + "</Path><Prerequisites>" +
                "<Framework>True</Framework><VstoRuntime>True</VstoRuntime><OfficePia>True</OfficePia></Prerequisites></Download></Downloads>");

            // The whole query string is the version; a listed one sends the file as an attachment.
            HttpContext context = Request("admin", null, "http://host/Download/Client/Default.aspx", "9.1.0.0");
            Load(new Download_Client_Default());
            Assert.Equal("attachment; filename=" + Path.GetFileName(installer), context.Response.Headers["content-disposition"]);

            // An unlisted version writes a message to the response instead.
            context = Request("admin", null, "http://host/Download/Client/Default.aspx", "9.2.0.0");
            Load(new Download_Client_Default());
            Assert.Equal("No downloads found for version 9.2.0.0.", context.Response.Output.ToString());
        }
    }
}

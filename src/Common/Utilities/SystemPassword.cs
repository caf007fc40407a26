using SelraNia.Common.Config;

namespace SelraNia.Common.Utilities
{
    /// <summary>
    /// The rule that new passwords follow: a regular expression, the PasswordPattern setting.
    /// </summary>
    public class SystemPassword
    {
        public static readonly SystemPassword Instance = new SystemPassword();

        public string GetPattern()
        {
            return ConfigReader.GetValue("PasswordPattern", ".{6,}");
        }
    }
}

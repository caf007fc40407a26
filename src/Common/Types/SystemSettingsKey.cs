namespace SelraNia.Common.Types
{
    public class SystemSettingsKey
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }

    public class ClientSettingsDetails
    {
        /// <summary>
        /// Identifies these settings; a client that sends it back gets nothing new while they stay the same.
        /// </summary>
        public string SettingsHash { get; set; }

        public string Settings { get; set; }
    }

    public enum PrincipalTypeEnum
    {
        System = 0,
        User = 1,
        Group = 2
    }
}

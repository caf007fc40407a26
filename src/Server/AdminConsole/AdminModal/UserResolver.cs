namespace SelraNia.Server.AdminConsole.AdminModal
{
    public static class UserResolver
    {
        /// <summary>
        /// A user as the client's user resolver lists it.
        /// </summary>
        public class UserInfo
        {
            public long UserID;
            public string Name;
            public string Email;
            public int SortIndex;
        }
    }
}

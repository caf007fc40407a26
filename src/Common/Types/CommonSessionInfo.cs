using System;

namespace SelraNia.Common.Types
{
    /// <summary>
    /// Who the current thread works for: the account acted on, the user acting and the client's version.
    /// </summary>
    public class CommonSessionInfo
    {
        [ThreadStatic]
        private static CommonSessionInfo threadSession;

        public CommonSessionInfo(long accountID, long userID, bool webAccess, Version clientVersion)
        {
            AccountID = accountID;
            UserID = userID;
            WebAccess = webAccess;
            ClientVersion = clientVersion;
        }

        /// <summary>
        /// The session of a principal acting for itself, as the server does for its own work.
        /// </summary>
        public CommonSessionInfo(long principalID)
            : this(principalID, principalID, false, typeof(CommonSessionInfo).Assembly.GetName().Version)
        {
        }

        public long AccountID { get; private set; }

        public long UserID { get; private set; }

        public bool WebAccess { get; private set; }

        public Version ClientVersion { get; private set; }

        public static CommonSessionInfo GetThreadSession()
        {
            return threadSession;
        }

        public static void SetThreadSession(CommonSessionInfo session)
        {
            threadSession = session;
        }
    }
}

/*
 * Builds, from the authenticated web identity, the user and the account a request acts for, and
 * checks that the user may act for a delegated account. It then takes the culture and client
 * version from the request and publishes the result as the thread's CommonSessionInfo. All the
 * work happens in the constructor, which throws InvalidSessionException when there is no identity
 * or the delegation is refused; the properties are read-only afterwards.
 */
using System;
using System.Globalization;
using System.Web;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Server.Utilities;

namespace SelraNia.Server.Logic
{
    /// <summary>
    /// The session of the authenticated user acting for an account: the user's own (0 meaning
    /// their own) or one that was delegated to them.
    /// </summary>
    public class SessionInfo
    {
        /// <summary>
        /// Flags, so the values combine: WebAccess | BypassCache gives 3, and the constructor tests
        /// each bit separately.
        /// </summary>
        [Flags]
        public enum Options
        {
            None = 0,
            WebAccess = 1,
            BypassCache = 2
        }

        public SessionInfo(HttpRequest request, long accountID, Options options)
        {
            // The identity comes from the context parameters, the request's or, off a request
            // thread, those set for the thread. A missing value or one that is not an
            // ABWebIdentity gives null.
            ABWebIdentity identity = HttpContextUtils.GetParameterFromContextParams<ABWebIdentity>("ABWebIdentity", null);
            if (identity == null)
            {
                throw new InvalidSessionException("The request is not authenticated.");
            }
            AuthUser = identity.Name;
            UserID = PrincipalLogic.GetAccountIDByName(identity.Name);
            // Example: accountID 0 for user 42 gives AccountID 42, so no delegation check runs;
            // accountID 7 gives AccountID 7, and principal 7 must then grant access rights to 42.
            AccountID = accountID == 0 ? UserID : accountID;
            // Runs before the lookups below, so they do not find the entries removed here.
            if ((options & Options.BypassCache) != 0)
            {
                PrincipalCache.Cache.Remove(UserID);
                PrincipalCache.Cache.Remove(AccountID);
            }
            User = PrincipalCache.GetPrincipal(UserID);
            if (AccountID != UserID)
            {
                Principal account = PrincipalCache.GetPrincipal(AccountID);
                if (account == null || !account.HasAccessRights(UserID))
                {
                    throw new InvalidSessionException(string.Format("'{0}' may not act for account {1}.", AuthUser, AccountID));
                }
            }

            Culture = CultureInfo.CurrentUICulture;
            if (request.UserLanguages != null && request.UserLanguages.Length > 0)
            {
                try
                {
                    // Takes the first listed language and cuts off its ;q= weight, so
                    // "de-DE;q=0.8" gives de-DE. An unknown culture name keeps the current UI
                    // culture.
                    Culture = CultureInfo.GetCultureInfo(request.UserLanguages[0].Split(';')[0]);
                }
                catch (CultureNotFoundException)
                {
                }
            }

            Version clientVersion;
            // A missing or malformed ClientVersion header falls back to the version of the
            // assembly holding SessionInfo.
            if (!Version.TryParse(request.Headers["ClientVersion"], out clientVersion))
            {
                clientVersion = typeof(SessionInfo).Assembly.GetName().Version;
            }
            CommonInfo = new CommonSessionInfo(AccountID, UserID, (options & Options.WebAccess) != 0, clientVersion);
            // Set last, after every check that can throw, so a refused request does not set a
            // thread session here.
            CommonSessionInfo.SetThreadSession(CommonInfo);
        }

        public string AuthUser { get; private set; }

        public long UserID { get; private set; }

        public long AccountID { get; private set; }

        public Principal User { get; private set; }

        public CultureInfo Culture { get; private set; }

        public CommonSessionInfo CommonInfo { get; private set; }

        /// <summary>
        /// Lets a SessionInfo be passed where a Principal is wanted; a null session converts to
        /// null instead of throwing.
        /// </summary>
        public static implicit operator Principal(SessionInfo info)
        {
            return info == null ? null : info.User;
        }
    }
}

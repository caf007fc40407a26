/*
 * Base class for ASMX web services that checks each caller's session, loads entities through a
 * cache and turns exceptions into SOAP faults. Derived web methods call ValidateSession or
 * ValidateAdminSession first. Validation reads or rebuilds a SessionInfo kept in the ASP.NET
 * session under SESSION_KEY, sets the thread's session and UI culture, and runs client and token
 * checks. The work then runs inside try blocks whose catch passes the exception to
 * HandleAPIException, which rolls back any open transaction and wraps the error before the SOAP
 * exception is produced.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Web;
using System.Web.Services;
using SelraNia.Common.Cache;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.ServerAvailability;
using SelraNia.Common.Types;
using SelraNia.Server.Data;
using SelraNia.Server.Logic;
using SelraNia.Server.Logic.AccessControl;
using SelraNia.Server.Utilities;

namespace SelraNia.Server.WebApp
{
    [WebService(Namespace = "http://selrania.com/webservices/")]
    [System.ComponentModel.ToolboxItem(false)]
    public class BaseAPI : System.Web.Services.WebService
    {
        /// <summary>
        /// A new key is generated each time the type loads, so after an application restart,
        /// session values stored under the previous key are no longer found.
        /// </summary>
        public static readonly string SESSION_KEY = Guid.NewGuid().ToString();

        /// <summary>
        /// GetEntities fetches timestamps before querying the cache only when more IDs than this
        /// are requested.
        /// </summary>
        private const int MANY_ENTITIES = 10;

        #region Web Methods

        [WebMethod(EnableSession = true)]
        public ServerResponse Handshake()
        {
            return WebLogic.Handshake();
        }

        [WebMethod(EnableSession = true)]
        public void Authenticate(string name, string password)
        {
            // Validates a session for account 0 with the cache bypass option set.
            ValidateSession(0, false, true);
        }

        #endregion Web Methods

        #region Session Validation

        /// <summary>
        /// The overloads fill in defaults: webAccess is false, and then bypassCache is false.
        /// </summary>
        protected SessionInfo ValidateSession(long accountID)
        {
            return this.ValidateSession(accountID, false);
        }

        protected SessionInfo ValidateSession(long accountID, bool webAccess)
        {
            return this.ValidateSession(accountID, webAccess, false);
        }

        /// <summary>
        /// Returns the session for accountID. It reuses the cached session when it belongs to the
        /// same account and the same web identity; otherwise it builds a new one with options taken
        /// from webAccess and bypassCache. An identity mismatch throws InvalidSessionException
        /// before any rebuild.
        /// </summary>
        protected SessionInfo ValidateSession(long accountID, bool webAccess, bool bypassCache)
        {
            // Clear stale HTTP context parameters
            HttpContextUtils.SetHttpContextDataToCurrentThread(null);

            // In session debug mode, logs the first stack trace line that comes from neither
            // Environment nor ValidateSession, which is the frame of the code that asked for
            // validation.
            if (ServerDebug.Debug(DebugFlags.Session))
            {
                string[] lines = Environment.StackTrace.Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string line in lines)
                {
                    if (line.Contains("Environment") || line.Contains("ValidateSession"))
                    {
                        continue;
                    }
                    Log.GetLog().Debug(line);
                    break;
                }
            }

            SessionInfo info = null;
            // The cached session is skipped when the ABSID context parameter equals "False". A
            // missing parameter defaults to an empty string, which still allows reuse.
            if (this.Session != null && (bool.FalseString != HttpContextUtils.GetParameterFromContextParams("ABSID", "")))
            {
                info = this.Session[SESSION_KEY] as SessionInfo;
            }

            if (info != null)
            {
                using (ABWebIdentity identity = HttpContextUtils.GetParameterFromContextParams<ABWebIdentity>("ABWebIdentity", null))
                {
                    // The names are compared case-insensitively, and a session reached under a
                    // different login is rejected rather than handed over.
                    if (String.Compare(identity.Name, info.AuthUser, true) != 0)
                    {
                        string message = string.Format("A session previously owned by '{0}' is now being accessed by '{1}'.", info.AuthUser, identity.Name);
                        Log.GetLog().Warn(message);
                        throw new InvalidSessionException(message);
                    }
                }
            }

            // Rebuilds the session when nothing was cached or the cached session belongs to
            // another account, for example cached account 5 and a request for account 7.
            if (info == null || info.AccountID != accountID)
            {
                try
                {
                    SessionInfo.Options options = SessionInfo.Options.None;
                    if (webAccess)
                    {
                        options |= SessionInfo.Options.WebAccess;
                    }
                    if (bypassCache)
                    {
                        options |= SessionInfo.Options.BypassCache;
                    }
                    info = new SessionInfo(this.Context.Request, accountID, options);
                }
                catch (TypeInitializationException ex)
                {
                    // Type initializer failures are unwrapped so that the real cause reaches
                    // HandleAPIException.
                    this.HandleAPIException(ex.InnerException, "Server.Logic.SessionInfo", null);
                }
                catch (Exception ex)
                {
                    this.HandleAPIException(ex, "BaseAPI.asmx/validateSession", null);
                }

                if (this.Session != null)
                {
                    this.Session[SESSION_KEY] = info;
                }
            }
            else
            {
                // A reused session still needs its common info attached to this request's thread.
                CommonSessionInfo.SetThreadSession(info.CommonInfo);
            }

            if (info != null)
            {
                Thread.CurrentThread.CurrentUICulture = info.Culture;
            }

            // Do not check client compatibility for WebAccess (browser-based) accounts
            if (!webAccess)
            {
                SelraNia.Server.Logic.ClientCompatibility.Instance.ValidateCurrent(true);
            }

            // The client token and request counter checks run on every validation, whether the
            // session was reused or new.
            SelraNia.Server.Data.Dashboard.WebModal.Modal.ValidateClientToken(HttpContext.Current);

            HandleSessionTokenRequestCounter(HttpContext.Current);

            return info;
        }

        private void HandleSessionTokenRequestCounter(HttpContext current)
        {
            this.Disposed += BaseAPI_Disposed;
        }

        void BaseAPI_Disposed(object sender, EventArgs e)
        {
        }

        protected long ValidateAdminSession()
        {
            return this.ValidateAdminSession(false);
        }

        /// <summary>
        /// Validates a session for account 0, then requires any one of four site or unit
        /// administration operations. It returns the UserID, not the AccountID.
        /// </summary>
        protected long ValidateAdminSession(bool webAccess)
        {
            SessionInfo info = ValidateSession(0, webAccess);

            if (
                !AccessController.Instance.CanPerform(info.AccountID, Common.AccessControl.OperationCode.AdministrateDefaultSiteSetup)
                && !AccessController.Instance.CanPerform(info.AccountID, Common.AccessControl.OperationCode.AdministrateUnitSiteSetup)
                && !AccessController.Instance.CanPerform(info.AccountID, Common.AccessControl.OperationCode.ManageAllSecurityForUnit)
                && !AccessController.Instance.CanPerform(info.AccountID, Common.AccessControl.OperationCode.ManageUnitAccountsAndGroups)
            )
            {
                string message = string.Format("Attempt to perform server administration " +
                                           "by non-administrator ({0}).", info.AuthUser);
                throw new InvalidSessionException(message);
            }

            return info.UserID;
        }

        #endregion Session Validation

        #region Server Request Handling

        /// <summary>
        /// Loads the entities for the IDs in idDS through the cache and merges them into one
        /// TDataSet. With 11 or more IDs, the reader first fills in timestamps, using the first
        /// table name and its first column name from an empty TDataSet. With 10 or fewer, the cache
        /// call gets the extra true flag instead.
        /// </summary>
        protected TDataSet GetEntities<TDataSet, TEntity>(EntityIDDataSet idDS, IEntityCache cache)
            where TDataSet : DataSet, new()
            where TEntity : Entity
        {
            List<Entity> entities;

            if (idDS.IDS.Rows.Count > MANY_ENTITIES)
            {
                TDataSet ds = new TDataSet();
                idDS = EntityReader.GetTimestamps(idDS, ds.Tables[0].TableName, ds.Tables[0].Columns[0].ColumnName);
                entities = cache.GetEntities(idDS);
            }
            else
            {
                entities = cache.GetEntities(idDS, true);
            }

            // Each entity is cast to TEntity, so an entity of another type raises
            // InvalidCastException.
            List<TEntity> typedEntities = entities.ConvertAll<TEntity>(delegate(Entity x)
            {
                return (TEntity)x;
            });

            return Entity.MergeList<TDataSet, TEntity>(typedEntities);
        }

        #endregion

        #region Exception handling

        /// <summary>
        /// Rolls back an open transaction on context first, then normalises ex. A LogicException
        /// passes through unchanged, and a SqlTypeException becomes a GeneralError LogicException
        /// without logging. Anything else is logged under actor and wrapped in InternalException.
        /// </summary>
        protected void HandleAPIException(Exception ex, string actor, ConnectionContext context = null)
        {
            if (context != null && context.InTransaction)
            {
                context.Rollback();
            }

            if (!(ex is LogicException))
            {
                if (ex is System.Data.SqlTypes.SqlTypeException)
                {
                    ex = new LogicException(ex.Message, ServerErrorCodes.GeneralError);
                }
                else
                {
                    Log.GetLog().Error("Error in " + actor, ex);
                    ex = new InternalException(ex);

                }
            }

            ((LogicException)ex).GenerateSoapException(actor);
        }

        #endregion Exception handling
    }
}

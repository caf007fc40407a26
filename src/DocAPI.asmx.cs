/*
 * Exposes document operations as ASMX web methods built on StandAloneAPI. Nearly every method
 * first checks the caller with ValidateSession. It then hands the work to the shared DocLogic
 * instance in GlobalSettings.Logic, or reads documents from DocCache. Results come back either as
 * the DataSet types of that logic or as client CDocDataSet arrays built by
 * DataUtil.ConvertToClientDocDataSet. Most methods wrap their work in a try block that passes any
 * exception to HandleAPIException with a method label and then return null or whatever was built
 * so far. The timestamp methods let a client send the IDs and timestamps it holds and learn which
 * documents changed or can no longer be seen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using SelraNia;
using SelraNia.Common;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.DocPreview;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;
using SelraNia.Server.Data;
using SelraNia.Server.Data.Dashboard;
using SelraNia.Shared.Resources;
using SelraNia.Shared.Web.Common.Entities.Templates;

namespace SelraNia.Server.WebApp
{
    /// <summary>
    /// ToolboxItem(false) keeps the class out of the designer toolbox. The WebService attribute
    /// sets the XML namespace that qualifies the SOAP messages of every web method below.
    /// </summary>
    [WebService(Namespace = "http://vendor.example/webservices/")]
    [ToolboxItem(false)]
    public class DocAPI : StandAloneAPI
    {

        [WebMethod(EnableSession = true)]
        public DocDataSet GetDocs(Int64 accountID, EntityIDDataSet ds)
        {
            this.ValidateSession(accountID);
            // DocLogic.GetDocs returns a set of Doc entities. MergeList folds each of their
            // datasets into one DocDataSet, so the client gets a single result for all requested
            // IDs.
            return Entity.MergeList<DocDataSet, Doc>(GlobalSettings.Logic.DocLogic.GetDocs(ds));
        }

        [WebMethod(EnableSession = true)]
        public DocDataSet GetDoc(Int64 accountID, Int64 docID)
        {
            this.ValidateSession(accountID);
            // GetDoc returns an entity; only its DocDataSet (Data) crosses the wire, the same
            // unwrapping used by the other DocDataSet-returning methods here.
            return GlobalSettings.Logic.DocLogic.GetDoc(docID).Data;
        }

        /// <summary>
        /// Obsolete with error set to true turns any compile-time call into a build error, and the
        /// method has no WebMethod attribute, so it is neither callable from code nor published.
        /// </summary>
        [Obsolete("Deprecated method.", true)]
        public DocAssociatedData GetDocWithAssociatedData(Int64 accountID, Int64 docID)
        {
            return null;
        }

        /// <summary>
        /// SOAP needs a distinct message name for each overload, so the single-status and
        /// status-array versions of GetDocsInFolder are told apart by MessageName rather than by
        /// signature.
        /// </summary>
        [WebMethod(MessageName = "GetDocsInFolder_SingleStatus")]
        public EntityIDDataSet GetDocsInFolder(Int64 accountID, Int64 folderID, Boolean showModifyOnly, RoleFlags Role, StatusEnum status)
        {
            ValidateSession(accountID);
            return GlobalSettings.Logic.DocLogic.GetDocsInFolder(accountID, folderID, showModifyOnly, Role, status);
        }

        [WebMethod(MessageName = "GetDocsInFolder_StatusArray")]
        public EntityIDDataSet GetDocsInFolder(Int64 accountID, Int64 folderID, Boolean showModifyOnly, RoleFlags Role, StatusEnum[] statuses)
        {
            ValidateSession(accountID);
            return GlobalSettings.Logic.DocLogic.GetDocsInFolder(accountID, folderID, showModifyOnly, Role, statuses);
        }

        /// <summary>
        /// Unlike most methods here, this WebMethod does not set EnableSession, so ASP.NET session
        /// state is not loaded for the call.
        /// </summary>
        [WebMethod]
        public DocDataSet SetCustomFieldValues(Int64 accountID, Int64 docID, CustomFieldStruct[] customFields)
        {
            this.ValidateSession(accountID);
            return GlobalSettings.Logic.DocLogic.SetCustomFieldValues(docID, customFields, false, true, true, 0L).Data;
        }

        [WebMethod(EnableSession = true)]
        protected DocDataSet AddUsers(Int64 accountID, Int64 docID, Int64[] users, DocRightsEnum role)
        {
            ValidateSession(accountID);
            return GlobalSettings.Logic.DocLogic.AddUsers(docID, users, role, true).Data;
        }

        [WebMethod(EnableSession = true)]
        protected DocDataSet RemoveUsers(Int64 accountID, Int64 docID, Int64[] users, DocRightsEnum role)
        {
            ValidateSession(accountID);
            return GlobalSettings.Logic.DocLogic.RemoveUsers(docID, users, role, true).Data;
        }

        #region ConfigUtil Methods

        [WebMethod(EnableSession = true)]
        public DocDataSet AddToParent(Int64 accountID, Int64 parentID, Int64 childID, bool copyFromParent)
        {
            this.ValidateSession(accountID);
            return GlobalSettings.Logic.DocLogic.AddToParent(parentID, childID, false, copyFromParent).Data;
        }

        [WebMethod(EnableSession = true)]
        public DocDataSet RemoveFromParent(Int64 accountID, Int64 parentID, Int64 childID)
        {
            this.ValidateSession(accountID);
            return GlobalSettings.Logic.DocLogic.RemoveFromParent(parentID, childID).Data;
        }

        [WebMethod(EnableSession = true)]
        public DocDataSet ChangeParent(Int64 accountID, Int64 oldParentID, Int64 newParentID, Int64 childID)
        {
            this.ValidateSession(accountID);
            return GlobalSettings.Logic.DocLogic.ChangeParent(oldParentID, newParentID, childID).Data;
        }

        /// <summary>
        /// The uploaded bytes arrive in the SOAP body and are stored as an attachment of type File,
        /// with the remaining DocLogic arguments fixed by this method.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public void AddAttachment(Int64 accountId, Int64 docId, String fileName, String comment, Byte[] data, String displayText)
        {
            this.ValidateSession(accountId, true);
            GlobalSettings.Logic.DocLogic.AddAttachment(docId, fileName, AttachmentTypeEnum.File, comment, data, displayText, true, "", 0);
        }

        [Obsolete("Deprecated method.", true)]
        public void MoveToFolder(Int64 accountID, Int64 currentFolderID, Int64 targetFolderID, Int64[] docIDs)
        {
            ValidateSession(accountID);
            GlobalSettings.Logic.DocLogic.MoveToFolder(currentFolderID, targetFolderID, docIDs);
        }

        [WebMethod(EnableSession = true)]
        public void MoveToRecycle(Int64 accountID, Int64[] docIDs)
        {
            // Here ValidateSession sits inside the try, so a failed session check is also routed
            // to HandleAPIException, whereas the neighbouring methods let it escape directly.
            try
            {
                ValidateSession(accountID, true);
                GlobalSettings.Logic.DocLogic.MoveToRecycle(docIDs);
            }

            catch (Exception ex)
            {
                HandleAPIException(ex, "DocAPI.asmx/MoveToRecycle");
            }
        }

        [WebMethod(EnableSession = true)]
        public void RestoreFromRecycle(Int64 accountID, Int64[] docIDs)
        {
            this.ValidateSession(accountID);
            GlobalSettings.Logic.DocLogic.RestoreFromRecycle(docIDs);
        }

        [WebMethod(EnableSession = true)]
        public EntityIDDataSet GetSubDocs(Int64 accountID, Int64 docID)
        {
            this.ValidateSession(accountID);
            return GlobalSettings.Logic.DocLogic.GetSubDocs(docID);
        }

        /// <summary>
        /// There is no WebMethod attribute here, so ASMX does not publish this method even though
        /// it is public.
        /// </summary>
        public EntityIDDataSet GetParentDocs(Int64 accountID, Int64 docID)
        {
            this.ValidateSession(accountID);
            return GlobalSettings.Logic.DocLogic.GetParentDocs(docID);
        }

        [WebMethod(EnableSession = true)]
        public void SetDocDirty(Int64 accountID, Int64 docID)
        {
            ValidateSession(accountID);
            GlobalSettings.Logic.DocLogic.SetDocDirty(docID);
        }

        [WebMethod(EnableSession = true)]
        public DocDataSet SetDocProperty(Int64 accountID, Int64 docID, String propertiesSection, String propertiesKey, String propertiesValue)
        {
            ValidateSession(accountID);
            return GlobalSettings.Logic.DocLogic.SetDocProperty(docID, propertiesSection, propertiesKey, propertiesValue).Data;
        }

        [WebMethod(EnableSession = true)]
        public String GetDocProperty(Int64 accountID, Int64 docID, String propertiesSection, String propertiesKey, String defaultValue)
        {
            ValidateSession(accountID);
            return GlobalSettings.Logic.DocLogic.GetDocProperty(docID, propertiesSection, propertiesKey, defaultValue);
        }

        [WebMethod(EnableSession = true)]
        public String GetDocProperties(Int64 accountID, Int64 docID)
        {
            ValidateSession(accountID);
            // The property collection is returned serialized with ToXml, so the client gets one
            // string instead of a structured result.
            return GlobalSettings.Logic.DocLogic.GetDocProperties(docID).ToXml();
        }

        [WebMethod(EnableSession = true)]
        public DocDataSet SetDocProperties(Int64 accountID, Int64 docID, String properties)
        {
            ValidateSession(accountID);
            return GlobalSettings.Logic.DocLogic.SetDocProperties(docID, properties).Data;
        }

        [WebMethod(EnableSession = true)]
        public String GetUserProperty(Int64 accountID, Int64 docID, String propertiesSection, String propertiesKey, String defaultValue)
        {
            this.ValidateSession(accountID);
            // User properties are keyed by both the doc and the calling accountID, so each account
            // keeps its own set of values on the same doc, unlike the doc-wide properties above.
            return GlobalSettings.Logic.DocLogic.GetUserProperty(docID, accountID, propertiesSection, propertiesKey, defaultValue);
        }

        [WebMethod(EnableSession = true)]
        public String GetUserProperties(Int64 accountID, Int64 docID)
        {
            this.ValidateSession(accountID);
            return GlobalSettings.Logic.DocLogic.GetUserProperties(docID, accountID).ToXml();
        }

        [WebMethod(EnableSession = true)]
        public DocDataSet SetUserProperties(Int64 accountID, Int64 docID, String properties)
        {
            this.ValidateSession(accountID);
            return GlobalSettings.Logic.DocLogic.SetUserProperties(docID, accountID, properties).Data;
        }

        [WebMethod(EnableSession = true)]
        public DocDataSet SetUserProperty(Int64 accountID, Int64 docID, String propertiesSection, String propertiesKey, String propertiesValue)
        {
            this.ValidateSession(accountID);
            return GlobalSettings.Logic.DocLogic.SetUserProperty(docID, accountID, propertiesSection, propertiesKey, propertiesValue).Data;
        }

        [WebMethod(EnableSession = true)]
        public DocDataSet PublishDoc(Int64 accountID, Int64 docID)
        {
            ValidateSession(accountID);
            // Publishes with null as the second DocLogic argument; PublishDocs further down
            // publishes client datasets instead.
            return GlobalSettings.Logic.DocLogic.PublishDoc(docID, null).Data;
        }

        #endregion

        /// <summary>
        /// Shorthand for the shared DocLogic used by the later methods. DebuggerNonUserCode makes
        /// the debugger step over the getter.
        /// </summary>
        private SelraNia.Server.Logic.DocLogic ServerLogic { [DebuggerNonUserCode()]get { return GlobalSettings.Logic.DocLogic; } }
        #region server supporting methods

        [WebMethod(EnableSession = true)]
        public byte[] GetAttachmentData(Int64 accountID, Int64 attachID)
        {
            this.ValidateSession(accountID);
            try
            {
                return GlobalSettings.Logic.DocLogic.GetAttachmentData(attachID);
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/GetAttachmentData");
                // If HandleAPIException returns instead of throwing, the client receives null
                // rather than attachment bytes.
                return null;
            }
        }

        [WebMethod(EnableSession = true)]
        public Boolean GetIsUserAdmin(Int64 accountID, Int64 docID)
        {
            this.ValidateSession(accountID);
            try
            {
                // A doc missing from DocCache makes this call throw inside the try, so the method
                // answers false for it, the same as for a user without the Administrator right.
                return DocCache.GetDoc(docID).HasRight(accountID, DocRightsEnum.Administrator);
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/GetIsUserAdmin");
                return false;
            }
        }

        [WebMethod(EnableSession = true)]
        public CDocDataSet[] SetAccountDirtyState(Int64 accountID, Int64[] docIDs, bool dirty)
        {
            this.ValidateSession(accountID);
            try
            {
                GlobalSettings.Logic.DocLogic.SetAccountDirtyState(docIDs, dirty);
                // The flag is written first, then the docs are read back from DocCache, so the
                // returned client datasets reflect the new dirty state.
                return DataUtil.ConvertToClientDocDataSet(DocCache.GetDocs(docIDs, true));
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/SetAccountDirtyState");
                return null;
            }
        }

        /// <summary>
        /// Compares the client's timestamps with the server's for one parent doc and its children
        /// and returns only what the client needs. The first IDS row must describe the parent; the
        /// other rows describe child docs the client already holds.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public CDocDataSet[] GetUpdatedDocs(Int64 accountID, EntityIDDataSet entities)
        {
            this.ValidateSession(accountID);
            if (entities == null)
            {
                // A null request gives null, while an error after this point gives whatever was
                // collected so far, possibly an empty array.
                return null;
            }
            List<CDocDataSet> ds = new List<CDocDataSet>();
            try
            {
                // If IDS is empty, indexing row 0 throws, the exception is handled below, and an
                // empty array is returned.
                Doc parentDoc = DocCache.GetDoc(entities.IDS[0].EntityID, true);
                if (parentDoc == null)
                {
                    return null;
                }
                // The parent is sent only when the server copy is strictly newer; equal timestamps
                // mean the client is current.
                if (parentDoc.Timestamp > entities.IDS[0].TStamp)
                {
                    ds.Add(DataUtil.ConvertToClientDocDataSet(parentDoc));
                }
                foreach (Doc subDoc in parentDoc.ChildDocs)
                {
                    bool getSubDoc = false;
                    // Finds the client's row for this child by EntityID using a DataTable filter
                    // expression; no row means the client has never seen the child.
                    DataRow[] dr = entities.IDS.Select(String.Format("EntityID = {0}", subDoc.EntityID));
                    if (dr.Length == 0)
                    {
                        getSubDoc = true;
                    }
                    else
                    {
                        int timestamp = (int)dr[0][entities.IDS.TStampColumn];
                        // Timestamp 0 forces a send and -1 suppresses it no matter what. Otherwise
                        // the child is sent when the server is newer: a client value of 5 against
                        // a server value of 7 sends it, 7 against 7 does not.
                        if (timestamp == 0 || (timestamp != -1 && subDoc.Timestamp > timestamp))
                        {
                            getSubDoc = true;
                        }
                    }
                    if (getSubDoc)
                    {
                        ds.Add(DataUtil.ConvertToClientDocDataSet(subDoc));
                    }
                }
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/GetUpdatedSubdocs");
            }
            // Parent and children are returned in one flat array, the parent first when it is
            // included.
            return ds.ToArray();
        }

        /// <summary>
        /// Returns a copy of the client's ID list with each TStamp replaced by the server value, or
        /// -1 when the doc is missing, not viewable by the caller, or in the recycle folder.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public EntityIDDataSet UpdateTimestamps(Int64 accountID, EntityIDDataSet entities)
        {
            this.ValidateSession(accountID);
            if (entities == null)
            {
                return null;
            }
            EntityIDDataSet updatedList = null;
            try
            {
                // The copy keeps the rows in the same order, so index i addresses the same doc in
                // both tables. The input is never changed.
                updatedList = (EntityIDDataSet)entities.Copy();
                for (Int32 i = 0, count = entities.IDS.Count; i < count; i++)
                {
                    Doc d = DocCache.GetDoc(entities.IDS[i].EntityID);
                    if (d != null && d.CanViewDoc && !d.IsInRecycleFolder)
                    {
                        updatedList.IDS[i].TStamp = d.Timestamp;
                    }
                    else
                    {
                        updatedList.IDS[i].TStamp = -1;
                    }
                }
            }
            catch (Exception ex)
            {
                // After an error the partly updated copy is returned; if Copy itself failed, the
                // result is null.
                this.HandleAPIException(ex, "DocAPI.asmx/UpdateTimestamps");
            }
            return updatedList;
        }

        /// <summary>
        /// The MessageName gives this overload its own SOAP operation name. Rows may name a doc by
        /// reference instead of by ID, and details selects which server timestamp is reported.
        /// </summary>
        [WebMethod(EnableSession = true, MessageName = "UpdateTimestampsDetails")]
        public EntityNameDataSet UpdateTimestamps(Int64 accountID, EntityNameDataSet entities, bool details)
        {
            this.ValidateSession(accountID);
            if (entities == null)
            {
                return null;
            }
            EntityNameDataSet updatedList = null;
            try
            {
                updatedList = (EntityNameDataSet)entities.Copy();
                for (Int32 i = 0, count = entities.List.Count; i < count; i++)
                {
                    EntityNameDataSet.ListRow l = entities.List[i];
                    Int64 docID = l.EntityID;
                    // A negative ID with a non-empty Name is treated as a reference. It is
                    // resolved only when exactly one doc matches; zero or several matches leave
                    // docID negative.
                    if (docID < 0 && !String.IsNullOrEmpty(l.Name))
                    {
                        EntityIDDataSet resolve = ServerLogic.DocIDsByReferences(new String[] { l.Name });
                        if (resolve.IDS.Count == 1)
                        {
                            docID = resolve.IDS[0].EntityID;
                        }
                    }
                    // Rows whose ID is still not positive are skipped and keep the TStamp copied
                    // from the request.
                    if (docID > 0)
                    {
                        Doc doc = DocCache.GetDoc(docID);
                        if (details)
                        {
                            // In details mode only visibility counts. Docs in the recycle folder
                            // still report their DetailsTimestamp, while the plain mode below
                            // reports -1 for them.
                            if (doc != null && doc.CanViewDoc)
                            {
                                updatedList.List[i].TStamp = doc.DetailsTimestamp;
                            }
                            else
                            {
                                updatedList.List[i].TStamp = -1;
                            }
                        }
                        else
                        {
                            if (doc != null && doc.CanViewDoc && !doc.IsInRecycleFolder)
                            {
                                updatedList.List[i].TStamp = doc.Timestamp;
                            }
                            else
                            {
                                updatedList.List[i].TStamp = -1;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/UpdateDetailsTimestamps");
            }
            return updatedList;
        }

        /// <summary>
        /// Takes no account ID. A null result from DocLogic or an error both yield an empty array
        /// rather than null.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public Int64[] DocIDsByReferences(String[] references)
        {
            List<Int64> docIds = new List<long>();
            try
            {
                EntityIDDataSet ds = ServerLogic.DocIDsByReferences(references);
                if (ds != null)
                {
                    foreach (EntityIDDataSet.IDSRow drw in ds.IDS)
                    {
                        docIds.Add(drw.EntityID);
                    }
                }
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/DocIDsByReferences");
            }
            return docIds.ToArray();
        }

        [WebMethod(EnableSession = true)]
        public ProcessItem[] GetProcessItems(Int64 accountID, Int64 itemID, String source)
        {
            this.ValidateSession(accountID, true);
            return ServerLogic.GetProcessItems(itemID, source);
        }

        [WebMethod(EnableSession = true)]
        public void SetDocDeletedState(Int64 accountID, Int64[] docIDs, Boolean delete)
        {
            this.ValidateSession(accountID, true);
            ServerLogic.SetDocDeletedState(accountID, docIDs, delete);
        }

        [WebMethod]
        public void UpdateReminders(Int64 accountID, UserReminderDetails[] userReminders)
        {
            // A null reminder array returns at once, before any session check or update.
            if (userReminders != null)
            {
                ValidateSession(accountID);
                ServerLogic.UpdateUserReminders(accountID, userReminders);
            }
        }

        [WebMethod(EnableSession = true)]
        public CDocDataSet[] GetClientDoc(Int64 accountID, Int64 docID)
        {
            this.ValidateSession(accountID, true);
            try
            {
                // Delegates to the private array helper with a one-element array, so the client
                // always receives an array even for one doc.
                return GetClientDocs(new Int64[] { docID });
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/GetClientDoc");
                return null;
            }
        }

        /// <summary>
        /// Get multiple doc CDs by doc IDs array.
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="docIDs"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public CDocDataSet[] GetClientDocs(Int64 accountID, Int64[] docIDs)
        {
            this.ValidateSession(accountID, true);
            try
            {
                return GetClientDocs(docIDs);
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/GetClientDoc");
                return null;
            }
        }

        /// <summary>
        /// Get mulitple doc CD's by either references or doc IDs or both.
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="references"></param>
        /// <param name="docIDs"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public CDocDataSet[] GetClientDocsEx(Int64 accountID, String[] references, Int64[] docIDs)
        {
            this.ValidateSession(accountID, true);
            List<CDocDataSet> selectedDocs = new List<CDocDataSet>();
            // When docIDs is null, -1 is passed as both activity arguments; any non-null docIDs,
            // even empty, selects the same MinValue pair the private no-activity helpers use. The
            // pair chosen applies to the reference lookup as well.
            long activityID = docIDs == null ? -1 : long.MinValue;
            int activityCount = docIDs == null ? -1 : int.MinValue;
            try
            {
                // References are resolved first and ID results appended after them. A doc asked
                // for both ways appears twice, since no duplicates are removed.
                if (references != null && references.Length > 0)
                {
                    EntityIDDataSet refIDs = ServerLogic.DocIDsByReferences(references);
                    CDocDataSet[] refDocs = GetClientDocs(refIDs, activityID, activityCount);
                    if (refDocs != null && refDocs.Length > 0)
                    {
                        selectedDocs.AddRange(refDocs);
                    }
                }
                if (docIDs != null && docIDs.Length > 0)
                {
                    CDocDataSet[] docDocs = GetClientDocs(docIDs, activityID, activityCount);
                    if (docDocs != null && docDocs.Length > 0)
                    {
                        selectedDocs.AddRange(docDocs);
                    }
                }
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/GetClientDocsEx");
                return null;
            }
            return selectedDocs.ToArray();
        }

        [WebMethod(EnableSession = true)]
        public CDocDataSet[] CreateDoc(Int64 accountID, CDocDataSet ds)
        {
            ValidateSession(accountID);
            try
            {
                // CreateDoc returns an array because DocLogic may hand back more than the one doc
                // described by the incoming dataset.
                return ServerLogic.CreateDoc(accountID, ds);
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/CreateDoc");
                return null;
            }
        }

        [WebMethod(EnableSession = true)]
        public CDocDataSet[] UpdateDocs(Int64 accountID, CDocDataSet[] cds)
        {
            this.ValidateSession(accountID, true);
            try
            {
                return ServerLogic.UpdateDocs(accountID, cds);
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/UpdateDocs");
                return null;
            }
        }

        [WebMethod(EnableSession = true)]
        public CDocDataSet[] UpdateDocsScheduling(Int64 accountID, CalendarReferenceItem[] data)
        {
            this.ValidateSession(accountID, true);
            try
            {
                return ServerLogic.UpdateDocsScheduling(accountID, data);
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/UpdateDocsScheduling");
                return null;
            }
        }

        [WebMethod(EnableSession = true)]
        public CDocDataSet[] PublishDocs(Int64 accountID, CDocDataSet[] docs)
        {
            ValidateSession(accountID);
            try
            {
                return ServerLogic.PublishDocs(accountID, docs);
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/PublishDocs");
                return null;
            }
        }

        [WebMethod(EnableSession = true)]
        public EntityIDDataSet GetNewestVersionsMTDs(Int64 userID, EntityIDDataSet exisitingItemsAndTimeStamps)
        {
            ValidateSession(userID);
            try
            {
                // The client sends the IDs and timestamps it holds; this variant returns an
                // EntityIDDataSet, while the Thick variant below returns full client datasets from
                // DocumentsSendReceiveThick.
                return ServerLogic.DocumentsSendReceive(userID, exisitingItemsAndTimeStamps);
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/GetNewestVersionsMTDs");
                return null;
            }
        }
        [WebMethod(EnableSession = true)]
        public CDocDataSet[] GetNewestVersionsMTDsThick(Int64 userID, EntityIDDataSet exisitingItemsAndTimeStamps)
        {
            ValidateSession(userID);
            try
            {
                return ServerLogic.DocumentsSendReceiveThick(userID, exisitingItemsAndTimeStamps);
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/GetNewestVersionsMTDsThick");
                return null;
            }
        }

        [WebMethod(EnableSession = true)]
        public String GetDocPreview(Int64 accountID, CDocDataSet ds, String cultureInfo)
        {
            this.ValidateSession(accountID, true);
            // The principal's interface culture is compared by ordinal prefix. With "en" stored, a
            // request for "en-US" keeps the current culture, while "fr-FR" switches the request
            // thread's UI culture before rendering.
            String uiCulture = PrincipalCache.GetPrincipal(accountID).Interface;
            if (!cultureInfo.StartsWith(uiCulture, StringComparison.Ordinal))
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureInfo);
            }
            // The preview is rendered as a string for the ActionWall host from the client dataset
            // as sent, not from DocCache.
            return CDocPreview.HostPreview(ds, PreviewHost.ActionWall);
        }

        [WebMethod(EnableSession = true)]
        public CDocDataSet[] StartItem(Int64 accountID, CDocDataSet cds)
        {
            this.ValidateSession(accountID, true);
            CDocDataSet[] docs = null;
            Int64 id = cds.Docs[0].DocID;
            try
            {
                // DocLogic's StartItem result is wrapped into a Doc list and converted to client
                // datasets. On error docs stays null and null is returned.
                docs = DataUtil.ConvertToClientDocDataSet(Entity.CreateList<Doc>(GlobalSettings.Logic.DocLogic.StartItem(accountID, cds)));
            }
            catch (Exception ex)

            {
                this.HandleAPIException(ex, "DocAPI.asmx/StartItem");
            }
            return docs;
        }

        [WebMethod(EnableSession = true)]
        public CDocDataSet GetItemActivities(Int64 accountID, Int64 docID)
        {
            // Returns activities from every creator of the doc, not limited to responses.
            return GetActivities(accountID, docID, null, -1, false);
        }

        [WebMethod(EnableSession = true)]
        public CDocDataSet GetUserActivities(Int64 accountID, Int64 docID)
        {
            // Passing the caller as createdBy keeps only activities the caller created, and
            // responseOnly restricts them to responses.
            return GetActivities(accountID, docID, accountID, -1, true);
        }

        [WebMethod(EnableSession = true)]
        public CDocDataSet[] SendItemByEmail(Int64 accountID, CDocDataSet[] items, SendEmailOptions[] options)
        {
            // A null or empty item array is returned unchanged, before any session check.
            if (items == null || items.Length == 0)
            {
                return items;
            }
            // Items and options are matched by index, so the lengths are checked before anything
            // is sent.
            if (items.Length != options.Length)
            {
                throw new ArgumentException("Item and option arrays should have the same length.");
            }
            this.ValidateSession(accountID);
            List<CDocDataSet> changedItems = new List<CDocDataSet>(items.Length);
            for (int i = 0; i < items.Length; i++)
            {
                ServerLogic.SendItemByEmail(items[i], options[i]);
                // Only items whose options include SetFolder are read back and returned. With
                // three items where only the second has SetFolder, the result holds one dataset.
                if ((options[i] & SendEmailOptions.SetFolder) != 0)
                {
                    CDocDataSet changedItem = DataUtil.ConvertToClientDocDataSet(DocCache.GetDoc(items[i].PrimaryDoc.DocID));
                    changedItems.Add(changedItem);
                }
            }
            return changedItems.ToArray();

        }

        [WebMethod(EnableSession = true)]
        public CDocDataSet[] UpdateItemsFolder(Int64 accountID, Int64[] itemIDs, String[] fullPaths, UpdateFolderOptions options)
        {
            if (itemIDs == null || itemIDs.Length == 0)
            {
                return null;
            }
            // Each item ID is paired with the folder path at the same index.
            if (itemIDs.Length != fullPaths.Length)
            {
                throw new ArgumentException("Item ID and folder path arrays should have the same length.");
            }
            this.ValidateSession(accountID);
            try
            {
                GlobalSettings.Logic.DocLogic.UpdateItemsFolder(itemIDs, fullPaths, options);
                // With SuppressResult set, or after an error, the method returns null; otherwise
                // the moved docs are re-read from DocCache.
                if ((options & UpdateFolderOptions.SuppressResult) != UpdateFolderOptions.SuppressResult)
                {
                    return DataUtil.ConvertToClientDocDataSet(DocCache.GetDocs(itemIDs));
                }
            }

            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/UpdateItemsFolder");
            }
            return null;
        }

        [WebMethod(EnableSession = true)]
        public CDocDataSet[] MoveFolderItems(Int64 accountID, String sourcePath, String targetPath, UpdateFolderOptions options)
        {
            // Both paths are checked before the session, so a missing path fails with
            // ArgumentException even for an invalid session.
            if (String.IsNullOrEmpty(sourcePath) || String.IsNullOrEmpty(targetPath))
            {
                throw new ArgumentException("Source and target path should be specified.");
            }
            this.ValidateSession(accountID);
            try
            {
                // DocLogic returns the IDs of the docs it moved, which are then loaded as client
                // datasets unless SuppressResult is set.
                Int64[] docIDs = GlobalSettings.Logic.DocLogic.MoveFolderItems(sourcePath, targetPath, options);
                if ((options & UpdateFolderOptions.SuppressResult) != UpdateFolderOptions.SuppressResult)
                {
                    return DataUtil.ConvertToClientDocDataSet(DocCache.GetDocs(docIDs));
                }
            }

            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/MoveFolderItems");
            }
            return null;
        }

        /// <summary>
        /// Finds the docs that share the same key field with the given doc and calculates the specific key
        /// value between the given doc and the docs that are returned.
        /// </summary>
        /// <param name="accountID">The id of the user who is trying to access the asked information.</param>
        /// <param name="docID">The given doc.</param>
        /// <param name="typeId">The template of the given doc and the collection of the docs to return.</param>
        /// <param name="fieldID">The customfield that refers to.</param>
        /// <param name="value">The value that is going to be used to perform the search as well as to calculate the 
        /// level of similarity.</param>
        /// <param name="lastXDays">The range of the last days that the search will impose.</param>
        /// <returns>A list of documents (limited) that have a specific key field value, along with the specific
        /// percentage of how similar they are.</returns>
        [WebMethod(EnableSession = true)]
        public List<LimitedDoc> GetDocsByKeyField(Int64 accountID, Int64 docID, Int64 typeID, Int64 fieldID, String value, Int64 lastXDays)
        {
            this.ValidateSession(accountID);
            try
            {
                // On error the catch falls through to the final return, so the caller receives
                // null instead of a list.
                return GlobalSettings.Logic.DocLogic.GetDocsByKeyField(accountID, docID, typeID, fieldID, value, lastXDays);
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/GetDocsByKeyField");
            }
            return null;
        }

        /// <summary>
        /// Get the documents that refers to a specific calendar name and the users
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="calendarReference"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public List<CalendarReferenceItem> GetDocsByCalendarReference(Int64 accountID, String calendarReference)
        {
            this.ValidateSession(accountID);
            try
            {
                return GlobalSettings.Logic.DocLogic.GetDocsByCalendarReference(accountID, calendarReference);
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/GetDocsByCalendarReference");
            }
            return null;
        }

        /// <summary>
        /// Get the documents that scheduled for the host userID
        /// </summary>
        /// <param name="accountID"></param>
        /// <returns></returns>
        [WebMethod(EnableSession = true)]
        public List<CalendarReferenceItem> GetDocsCalendarReferenceByUserID(Int64 accountID)
        {
            this.ValidateSession(accountID);
            try
            {
                return GlobalSettings.Logic.DocLogic.GetDocsCalendarReferenceByUserID(accountID);
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/GetDocsCalendarReferenceByUserID");
            }
            return null;
        }

        /// <summary>
        /// Receives a list that contains docID, templateID and a list of all the
        /// fields (fieldID + Value) of an item. It returns the values of the influencing fields if any.
        /// </summary>
        /// <param name="accountID">The ID of the user who is currently logged into the system.</param>
        /// <param name="values">The list of documents with their fields values.</param>
        /// <returns>A list with only the docs/fields (influencing fields and templates)
        /// that resulted from the influencing queries.</returns>
        [WebMethod(EnableSession = true)]
        public InfluencingField GetInfluencingValues(Int64 accountID, InfluencingField values)
        {
            ValidateSession(accountID);
            InfluencingField valuesReturn = new InfluencingField();
            try
            {
                // Loads the caller's template field relations once and uses them for every field
                // of every item sent.
                TemplatesFields templates = TemplateModal.Modal.GetTemplates(accountID, false, false);
                values.ItemsFields.ForEach(i => i.Fields.ForEach(f =>
                {
                    FieldsRelation fr = templates.GetFieldsRelation(i.TemplateID, f.FieldID);
                    if (fr != null && fr.IsInfluencing)
                    {
                        // A field's Key takes precedence over its display Value when it is not
                        // null, so lookups use the stored key where one exists.
                        String value = (f.Key != null) ? f.Key : f.Value;
                        List<IDValue> infValues = InfluencingModal.Modal.GetInfluencingValuesByStr(accountID, i.TemplateID, f.FieldID, value);
                        // One ItemFields entry is added per influencing field, so an item with two
                        // influencing fields yields two entries carrying the same DocID.
                        ItemFields iFields = new ItemFields() { DocID = i.DocID, TemplateID = i.TemplateID, Fields = infValues.ConvertAll(iv => new FieldValue() { FieldID = iv.ID, Value = iv.Value }) };
                        valuesReturn.ItemsFields.Add(iFields);
                    }
                }));
                // When no field is influencing, an empty InfluencingField is returned; null
                // appears only after an error.
                return valuesReturn;
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/GetInfluencingValues");
            }
            return null;
        }

        #endregion

        #region Internal helper methods

        private CDocDataSet[] GetClientDocs(Int64[] docIDs)
        {
            // Uses the MinValue pair for the activity arguments, the same defaults the
            // EntityIDDataSet overload uses.
            return GetClientDocs(docIDs, long.MinValue, int.MinValue);
        }

        private CDocDataSet[] GetClientDocs(Int64[] docIDs, Int64 lastActivityID, Int32 activityCount)
        {
            return DataUtil.ConvertToClientDocDataSet(DocCache.GetDocs(docIDs), ClientDataSetOptions.Default, lastActivityID, activityCount);
        }


        private CDocDataSet[] GetClientDocs(EntityIDDataSet ds)
        {
            return GetClientDocs(ds, long.MinValue, int.MinValue);
        }

        private CDocDataSet[] GetClientDocs(EntityIDDataSet ds, Int64 lastActivityID, Int32 activityCount)
        {
            // Same conversion as the array overload, but DocCache resolves the docs from the ID
            // rows of the dataset.
            return DataUtil.ConvertToClientDocDataSet(DocCache.GetDocs(ds), ClientDataSetOptions.Default, lastActivityID, activityCount);
        }
        #endregion

        #region Activities

        /// <summary>
        /// Builds a client dataset holding only activity rows and minimal user rows for one doc. It
        /// is empty when the doc is missing or cannot be viewed.
        /// </summary>
        public CDocDataSet GetActivities(Int64 accountID, Int64 docID, Int64? createdBy, Int32 activityLimit, bool responseOnly)
        {
            ValidateSession(accountID);
            CDocDataSet ds = new CDocDataSet();
            CDocDataSet.ActivitiesDataTable adt = ds.Activities;
            try
            {
                Doc doc = DocCache.GetDoc(docID);
                if (doc != null && doc.CanViewDoc)
                {
                    List<Activity> activities = doc.GetLatestActivities(Int64.MinValue, activityLimit, responseOnly, false);
                    // A null createdBy keeps every activity; otherwise FindAll compares each
                    // creator with the requested account.
                    var qActivities = (createdBy == null) ? activities : activities.FindAll(x => x.CreatedBy == createdBy);
                    // Constraints are switched off while activity and placeholder user rows are
                    // added, then switched back on, which checks the finished tables at once.
                    ds.EnforceConstraints = false;
                    foreach (Activity activity in qActivities)
                    {
                        CDocDataSet.ActivitiesRow ar = adt.NewActivitiesRow();
                        ar.ActivityID = activity.EntityID;
                        ar.TStamp = activity.Timestamp;
                        ar.CreatedOn = activity.CreatedOn;
                        ar.CreatedBy = activity.CreatedBy;
                        ar.CreatedByDelegate = activity.CreatedByDelegate;
                        ar.ActivityType = (Int32)activity.ActivityType;
                        ar.Description = activity.Description;
                        ar.RichDescription = activity.RichDescription;
                        ar.SysText = activity.ActivitySysText;
                        ar.CanEdit = activity.CanEdit;
                        ar.CanDelete = activity.CanDelete;
                        ar.TransactionID = activity.TransactionID;
                        AddUserRow(ds, activity.CreatedBy);
                        // The delegate gets its own user row only when it differs from the
                        // creator; AddUserRow also skips users already present.
                        if (activity.CreatedByDelegate != activity.CreatedBy)
                        {
                            AddUserRow(ds, activity.CreatedByDelegate);
                        }
                        adt.AddActivitiesRow(ar);
                    }
                    ds.EnforceConstraints = true;
                    // AcceptChanges marks every added row as unchanged, so the dataset reaches the
                    // client as plain data rather than pending inserts.
                    ds.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                this.HandleAPIException(ex, "DocAPI.asmx/GetUserActivities");
            }
            return ds;
        }

        /// <summary>
        /// Adds a user row holding only the principal ID, with the other columns left as zero or
        /// null, and at most one row per ID.
        /// </summary>
        private void AddUserRow(CDocDataSet ds, Int64 userID)
        {
            if (ds.Users.FindByPrincipalID(userID) == null)
            {
                ds.Users.AddUsersRow(userID, 0, null, 0, null, null, null);
            }
        }

        #endregion


    }
}

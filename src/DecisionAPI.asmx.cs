/*
 * Exposes decision operations as ASP.NET SOAP web methods, each checking the caller's account
 * session before handing the work to GlobalSettings.Logic.DecisionLogic. Two families exist:
 * ID-based calls take decision IDs and return one DocDataSet, while the client-dataset calls take
 * and return CDocDataSet arrays and also pass accountID on to the logic layer. Overloads carry
 * distinct MessageName values because SOAP operations cannot share a name. Recipient add and
 * remove calls reuse the inherited AddUsers and RemoveUsers helpers and differ only in the
 * DocRightsEnum value they pass.
 */
using System.Web.Services;
using SelraNia.Common;
using SelraNia.Common.Types;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.ClientDataSets;

namespace SelraNia.Server.WebApp
{
    /// <summary>
    /// Inherits from DocAPI, which supplies ValidateSession, AddUsers, RemoveUsers and
    /// HandleAPIException used throughout.
    /// </summary>
    [WebService(Namespace="http://decisions.example/webservices/")]
    [System.ComponentModel.ToolboxItem(false)]
    public class DecisionAPI : DocAPI
    {
        [WebMethod(EnableSession=true,MessageName="CreateDecision_NoCustomFieldValues")]
        public DocDataSet CreateDecision(long accountID, DecisionDetails details)
        {
            // Passing null for customFields routes the plain SOAP operation through the same path
            // as the custom-field variant, so creation logic lives in one place.
            return CreateDecision(accountID, details, null);
        }

        [WebMethod(EnableSession=true,MessageName="CreateDecision_WithCustomFieldValues")]
        public DocDataSet CreateDecision(long accountID, DecisionDetails details, CustomFieldStruct[] customFields)
        {
            // Validation runs before the logic call, so the account check always comes first.
            ValidateSession(accountID);
            // The logic layer returns a wrapper object, and only its Data dataset is sent back to
            // the client.
            return GlobalSettings.Logic.DecisionLogic.CreateDecision(details, customFields).Data;
        }

        [WebMethod(EnableSession=true,MessageName="SetDecisionDetails_NoCustomFieldValues")]
        public DocDataSet SetDecisionDetails(long accountID, long decisionID, DecisionDetails decisionDetails)
        {
            // Like CreateDecision, this forwards null custom fields so both SOAP variants share
            // one implementation.
            return SetDecisionDetails(accountID, decisionID, decisionDetails, null);
        }

        [WebMethod]
        public DocDataSet UpdateUsers(long accountID, long decisionID, long[] toRecipients, long[] ccRecipients)
        {
            ValidateSession(accountID);
            return GlobalSettings.Logic.DecisionLogic.UpdateUsers(decisionID, toRecipients, ccRecipients).Data;
        }

        [WebMethod(EnableSession=true,MessageName="SetDecisionDetails_WithCustomFieldValues")]
        public DocDataSet SetDecisionDetails(long accountID, long decisionID, DecisionDetails decisionDetails, CustomFieldStruct[] customFields)
        {
            ValidateSession(accountID);
            return GlobalSettings.Logic.DecisionLogic.SetDecisionDetails(decisionID, decisionDetails, customFields).Data;
        }

        /// <summary>
        /// Obsolete with error set to true makes any compiled call a compile-time error, and
        /// without a WebMethod attribute it is not published as a SOAP operation.
        /// </summary>
        [System.Obsolete("Deprecated method.",true)]
        public DocDataSet DuplicateDecision(long accountID, long decisionID, bool copyAttachment)
        {
            ValidateSession(accountID);
            return GlobalSettings.Logic.DecisionLogic.DuplicateDecision(decisionID, copyAttachment).Data;
        }

        [WebMethod]
        public DocDataSet AddToRecipients(long accountID, long decisionID, long[] toRecipients)
        {
            // To recipients map to Responder rights, and the inherited helper does the rest.
            return AddUsers(accountID, decisionID, toRecipients, DocRightsEnum.Responder);
        }

        [WebMethod]
        public DocDataSet RemoveToRecipients(long accountID, long decisionID, long[] toRecipients)
        {
            // Removal uses the same Responder rights value as AddToRecipients, so add and remove
            // stay symmetric.
            return RemoveUsers(accountID, decisionID, toRecipients, DocRightsEnum.Responder);
        }

        [WebMethod]
        public DocDataSet AddCCRecipients(long accountID, long decisionID, long[] ccRecipients)
        {
            // CC recipients map to InformationCopy rights rather than Responder.
            return AddUsers(accountID, decisionID, ccRecipients, DocRightsEnum.InformationCopy);
        }

        [WebMethod]
        public DocDataSet RemoveCCRecipients(long accountID, long decisionID, long[] ccRecipients)
        {
            return RemoveUsers(accountID, decisionID, ccRecipients, DocRightsEnum.InformationCopy);
        }

        [WebMethod]
        public DocDataSet DeleteDecision(long accountID, long[] decisionIDs, DecisionDelete[] decisionDelete)
        {
            ValidateSession(accountID);
            // The logic layer returns per-decision results, and MergeList with DocDataSet and Doc
            // type arguments turns them into the single DocDataSet this method returns.
            return Entity.MergeList<DocDataSet, Doc>(GlobalSettings.Logic.DecisionLogic.DeleteDecision(decisionIDs, decisionDelete));
        }

        /// <summary>
        /// Marked obsolete with error set to true and not published as a web method, like
        /// DuplicateDecision.
        /// </summary>
        [System.Obsolete("Deprecated method.",true)]
        public DocDataSet ReopenDecision(long accountID, long[] decisionIDs, DecisionReopen[] reopenParams)
        {
            ValidateSession(accountID);
            return Entity.MergeList<DocDataSet, Doc>(GlobalSettings.Logic.DecisionLogic.ReopenDecision(decisionIDs, reopenParams));
        }

        /// <summary>
        /// This method freezes decisions.
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="decisionIDs"></param>
        /// <param name="freezeParams"></param>
        [WebMethod(EnableSession=true, MessageName="FreezeDecisions1")]
        public DocDataSet FreezeDecisions(long accountID, long[] decisionIDs, DecisionFreeze[] freezeParams)
        {
            // ValidateSession sits outside the try block, so anything it throws bypasses
            // HandleAPIException and reaches the caller directly.
            ValidateSession(accountID);
            try
            {
                return Entity.MergeList<DocDataSet, Doc>(GlobalSettings.Logic.DecisionLogic.FreezeDecision(decisionIDs, freezeParams));
            }
            catch(System.Exception ex)
            {
                // The string passed here labels where the failure came from for the exception
                // handler.
                HandleAPIException(ex, "DecisionAPI.asmx/FreezeDecision", null);
                // The caller receives null only if HandleAPIException returns rather than throws.
                return null;
            }
        }

        /// <summary>
        /// This method unfreezes decisions
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="decisionIDs"></param>
        /// <param name="reopenParams"></param>
        [WebMethod(EnableSession=true, MessageName="UnfreezeDecisions1")]
        public DocDataSet UnfreezeDecisions(long accountID, long[] decisionIDs, DecisionReopen[] reopenParams)
        {
            // Unfreezing takes DecisionReopen parameters, the same type the reopen operations use.
            ValidateSession(accountID);
            try
            {
                // Results are merged into one DocDataSet, as in FreezeDecisions.
                return Entity.MergeList<DocDataSet, Doc>(GlobalSettings.Logic.DecisionLogic.UnfreezeDecision(decisionIDs, reopenParams));
            }
            catch(System.Exception ex)
            {
                HandleAPIException(ex, "DecisionAPI.asmx/UnfreezeDecision", null);
                return null;
            }
        }

        /// <summary>
        /// This method deletes decisions using offline object models of the decision.
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="decisions"></param>
        /// <param name="deleteParams"></param>
        [WebMethod(EnableSession=true)]
        public CDocDataSet[] DeleteDecisions(long accountID, CDocDataSet[] decisions, DecisionDelete[] deleteParams)
        {
            // No MessageName is given because this method name is not overloaded.
            ValidateSession(accountID);
            try
            {
                // The client-dataset variants pass accountID to the logic layer as well as
                // validating it, and return the logic layer's CDocDataSet array unchanged.
                return GlobalSettings.Logic.DecisionLogic.DeleteDecisions(accountID, decisions, deleteParams);
            }
            catch(System.Exception ex)
            {
                HandleAPIException(ex, "DeciionAPI.asmx/DeleteDecisions", null);
                return null;
            }
        }

        /// <summary>
        /// This method freezes decisions using offline object models of the decision.
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="decisions"></param>
        /// <param name="freezeParams"></param>
        [WebMethod(EnableSession=true, MessageName="FreezeDecisions2")]
        public CDocDataSet[] FreezeDecisions(long accountID, CDocDataSet[] decisions, DecisionFreeze[] freezeParams)
        {
            // This overload is told apart from the ID-based FreezeDecisions by its CDocDataSet
            // array parameter and its FreezeDecisions2 message name.
            ValidateSession(accountID);
            try
            {
                // Freeze parameters are passed alongside the decision datasets without any pairing
                // or length check at this layer.
                return GlobalSettings.Logic.DecisionLogic.FreezeDecisions(accountID, decisions, freezeParams);
            }
            catch(System.Exception ex)
            {
                HandleAPIException(ex, "DecisionAPI.asmx/FreezeDecisions", null);
                return null;
            }
        }

        /// <summary>
        /// Unfreeze decision.
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="decisions"></param>
        /// <param name="reopenParams"></param>
        [WebMethod(EnableSession=true, MessageName="UnfreezeDecisions2")]
        public CDocDataSet[] UnfreezeDecisions(long accountID, CDocDataSet[] decisions, DecisionReopen[] reopenParams)
        {
            // Validation again stays outside the try, matching every other wrapped method in this
            // class.
            ValidateSession(accountID);
            try
            {
                // This is the client-dataset counterpart of the ID-based UnfreezeDecisions, using
                // the same DecisionReopen parameter type.
                return GlobalSettings.Logic.DecisionLogic.UnfreezeDecisions(accountID, decisions, reopenParams);
            }
            catch(System.Exception ex)
            {
                HandleAPIException(ex, "DecisionAPI.asmx/UnfreezeDecisions", null);
                return null;
            }
        }

        /// <summary>
        /// Reopen decision.
        /// </summary>
        /// <param name="accountID"></param>
        /// <param name="decisions"></param>
        /// <param name="reopenParams"></param>
        [WebMethod(EnableSession=true)]
        public CDocDataSet[] ReopenDecisions(long accountID, CDocDataSet[] decisions, DecisionReopen[] reopenParams)
        {
            // ReopenDecisions is the only published reopen operation, since the ID-based
            // ReopenDecision is obsolete and not exposed.
            ValidateSession(accountID);
            try
            {
                // On failure the handler is given the ReopenDecisions label, and null is returned
                // if it does not throw.
                return GlobalSettings.Logic.DecisionLogic.ReopenDecisions(accountID, decisions, reopenParams);
            }
            catch(System.Exception ex)
            {
                HandleAPIException(ex, "DecisionAPI.asmx/ReopenDecisions", null);
                return null;
            }
        }
    }
}

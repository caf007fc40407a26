using System;
using System.Collections.Generic;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Server.Data;

namespace SelraNia.Server.Logic
{
    /// <summary>
    /// Decisions: documents whose To recipients have the Responder right and CC recipients the
    /// InformationCopy right. A decision is frozen and unfrozen, deleted (Cancelled) and reopened.
    /// </summary>
    public class DecisionLogic
    {
        private static DocLogic Docs
        {
            get { return GlobalSettings.Logic.DocLogic; }
        }

        /// <summary>
        /// A new decision of the current account, published (New) unless saved as a draft.
        /// </summary>
        public Doc CreateDecision(DecisionDetails details, CustomFieldStruct[] customFields)
        {
            CDocDataSet ds = new CDocDataSet();
            CDocDataSet.DocsRow row = ds.Docs.NewDocsRow();
            row.DocID = 0;
            row.DocType = (int)DocTypeEnum.Decision;
            row.Status = (int)(details.SaveAsDraft ? StatusEnum.Draft : StatusEnum.New);
            ds.Docs.AddDocsRow(row);
            Doc decision = null;
            DocLogic.Transaction(() => decision = SetDetails(Docs.NewDoc(0, ds), details, customFields));
            return decision;
        }

        /// <summary>
        /// The decision's To and CC recipients become those listed; a null list stays as it is.
        /// </summary>
        public Doc UpdateUsers(long decisionID, long[] toRecipients, long[] ccRecipients)
        {
            return SetDecisionDetails(decisionID, new DecisionDetails { ToRecipients = toRecipients, CcRecipients = ccRecipients }, null);
        }

        public Doc SetDecisionDetails(long decisionID, DecisionDetails decisionDetails, CustomFieldStruct[] customFields)
        {
            Doc decision = null;
            DocLogic.Transaction(() => decision = SetDetails(Docs.GetDoc(decisionID), decisionDetails, customFields));
            return decision;
        }

        private static Doc SetDetails(Doc decision, DecisionDetails details, CustomFieldStruct[] customFields)
        {
            DocDataSet.ABDocsRow row = decision.Data.ABDocs[0];
            if (details.Subject != null)
            {
                row.Subject = details.Subject;
            }
            if (details.DescriptionHtml != null)
            {
                row.DescriptionHTML = details.DescriptionHtml;
            }
            Docs.SetUsers(decision.EntityID, details.ToRecipients, DocRightsEnum.Responder, false);
            Docs.SetUsers(decision.EntityID, details.CcRecipients, DocRightsEnum.InformationCopy, false);
            if (customFields != null || details.TemplateID != 0)
            {
                Docs.SetCustomFieldValues(decision.EntityID, customFields ?? new CustomFieldStruct[0], false, true, false, details.TemplateID);
            }
            Docs.SaveDoc(decision);
            return decision;
        }

        /// <summary>
        /// A new decision of the current account with the decision's details, recipients and custom
        /// fields, and with its attachments when asked.
        /// </summary>
        public Doc DuplicateDecision(long decisionID, bool copyAttachment)
        {
            return Docs.NewDoc(0, Docs.CopyOf(decisionID, copyAttachment));
        }

        #region Status: frozen, unfrozen, deleted (Cancelled) and reopened

        public List<Doc> DeleteDecision(long[] decisionIDs, DecisionDelete[] deleteParams)
        {
            return Act(decisionIDs, (i, decision) => Delete(decision, Param(deleteParams, i)));
        }

        public List<Doc> ReopenDecision(long[] decisionIDs, DecisionReopen[] reopenParams)
        {
            return Act(decisionIDs, (i, decision) => Reopen(decision, Param(reopenParams, i)));
        }

        public List<Doc> FreezeDecision(long[] decisionIDs, DecisionFreeze[] freezeParams)
        {
            return Act(decisionIDs, (i, decision) => Freeze(decision, Param(freezeParams, i)));
        }

        public List<Doc> UnfreezeDecision(long[] decisionIDs, DecisionReopen[] reopenParams)
        {
            return Act(decisionIDs, (i, decision) => Unfreeze(decision, Param(reopenParams, i)));
        }

        public CDocDataSet[] DeleteDecisions(long accountID, CDocDataSet[] decisions, DecisionDelete[] deleteParams)
        {
            return Act(decisions, (i, decision) => Delete(decision, Param(deleteParams, i)));
        }

        public CDocDataSet[] FreezeDecisions(long accountID, CDocDataSet[] decisions, DecisionFreeze[] freezeParams)
        {
            return Act(decisions, (i, decision) => Freeze(decision, Param(freezeParams, i)));
        }

        public CDocDataSet[] UnfreezeDecisions(long accountID, CDocDataSet[] decisions, DecisionReopen[] reopenParams)
        {
            return Act(decisions, (i, decision) => Unfreeze(decision, Param(reopenParams, i)));
        }

        public CDocDataSet[] ReopenDecisions(long accountID, CDocDataSet[] decisions, DecisionReopen[] reopenParams)
        {
            return Act(decisions, (i, decision) => Reopen(decision, Param(reopenParams, i)));
        }

        /// <summary>
        /// Any decision but a deleted one is deleted.
        /// </summary>
        private static Doc Delete(Doc decision, DecisionDelete delete)
        {
            return SetStatus(decision, StatusEnum.Cancelled, delete.Comment, delete.RichComment,
                StatusEnum.Draft, StatusEnum.New, StatusEnum.InProgress, StatusEnum.Frozen);
        }

        private static Doc Freeze(Doc decision, DecisionFreeze freeze)
        {
            return SetStatus(decision, StatusEnum.Frozen, freeze.Comment, freeze.RichComment, StatusEnum.New, StatusEnum.InProgress);
        }

        private static Doc Unfreeze(Doc decision, DecisionReopen reopen)
        {
            return SetStatus(decision, StatusEnum.New, reopen.Comment, reopen.RichComment, StatusEnum.Frozen);
        }

        /// <summary>
        /// A deleted or frozen decision is open (New) again.
        /// </summary>
        private static Doc Reopen(Doc decision, DecisionReopen reopen)
        {
            return SetStatus(decision, StatusEnum.New, reopen.Comment, reopen.RichComment, StatusEnum.Cancelled, StatusEnum.Frozen);
        }

        /// <summary>
        /// The decision in one of the statuses from gets the status, and the comment, when there is
        /// one, as an activity.
        /// </summary>
        private static Doc SetStatus(Doc decision, StatusEnum status, string comment, string richComment, params StatusEnum[] from)
        {
            if (Array.IndexOf(from, decision.Status) < 0)
            {
                throw new LogicException(string.Format("Decision {0} is {1} and cannot become {2}.", decision.EntityID, decision.Status, status), ServerErrorCodes.GeneralError);
            }
            decision.Data.ABDocs[0].Status = (int)status;
            if (string.IsNullOrEmpty(comment) && string.IsNullOrEmpty(richComment))
            {
                Docs.SaveDoc(decision);
            }
            else
            {
                GlobalSettings.Logic.StandAloneLogic.AddDocActivity(decision.EntityID, ActivityTypeEnum.Response, comment, richComment, status);
            }
            return decision;
        }

        /// <summary>
        /// The action on each decision that the current user may view, in one transaction.
        /// </summary>
        private static List<Doc> Act(long[] decisionIDs, Func<int, Doc, Doc> action)
        {
            List<Doc> done = new List<Doc>();
            DocLogic.Transaction(() =>
            {
                for (int i = 0; i < decisionIDs.Length; i++)
                {
                    done.Add(action(i, Docs.GetDoc(decisionIDs[i])));
                }
            });
            return done;
        }

        /// <summary>
        /// The action on each decision with the client's changes, in one transaction.
        /// </summary>
        private static CDocDataSet[] Act(CDocDataSet[] decisions, Func<int, Doc, Doc> action)
        {
            return DocLogic.Each(decisions, ds => action(Array.IndexOf(decisions, ds), Docs.Update(ds.PrimaryDoc.DocID, ds)));
        }

        /// <summary>
        /// The parameters of the i-th decision; empty ones when none are given.
        /// </summary>
        private static T Param<T>(T[] parameters, int i)
        {
            return parameters != null && i < parameters.Length ? parameters[i] : default(T);
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Types;

namespace SelraNia.Server.Logic
{
    public class DecisionLogic
    {
        public Doc CreateDecision(DecisionDetails details, CustomFieldStruct[] customFields) => throw new NotImplementedException();

        public Doc UpdateUsers(long decisionID, long[] toRecipients, long[] ccRecipients) => throw new NotImplementedException();

        public Doc SetDecisionDetails(long decisionID, DecisionDetails decisionDetails, CustomFieldStruct[] customFields) => throw new NotImplementedException();

        public Doc DuplicateDecision(long decisionID, bool copyAttachment) => throw new NotImplementedException();

        public List<Doc> DeleteDecision(long[] decisionIDs, DecisionDelete[] deleteParams) => throw new NotImplementedException();

        public List<Doc> ReopenDecision(long[] decisionIDs, DecisionReopen[] reopenParams) => throw new NotImplementedException();

        public List<Doc> FreezeDecision(long[] decisionIDs, DecisionFreeze[] freezeParams) => throw new NotImplementedException();

        public List<Doc> UnfreezeDecision(long[] decisionIDs, DecisionReopen[] reopenParams) => throw new NotImplementedException();

        public CDocDataSet[] DeleteDecisions(long accountID, CDocDataSet[] decisions, DecisionDelete[] deleteParams) => throw new NotImplementedException();

        public CDocDataSet[] FreezeDecisions(long accountID, CDocDataSet[] decisions, DecisionFreeze[] freezeParams) => throw new NotImplementedException();

        public CDocDataSet[] UnfreezeDecisions(long accountID, CDocDataSet[] decisions, DecisionReopen[] reopenParams) => throw new NotImplementedException();

        public CDocDataSet[] ReopenDecisions(long accountID, CDocDataSet[] decisions, DecisionReopen[] reopenParams) => throw new NotImplementedException();
    }
}

/*
 * Tests the decision API end to end through TestServer. Each test starts as admin after adding bob
 * and carol, creates a decision with bob as To and carol as Cc, and then checks rights, visibility
 * and status changes. Request switches the acting user, so the order of calls within a test
 * decides who each API call runs as.
 */
using System;
using System.Web.Services.Protocols;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;
using SelraNia.Server.Data;
using SelraNia.Server.WebApp;
using Xunit;

namespace SelraNia.Server.Tests
{
    public class DecisionTests : TestServer
    {
        private readonly DecisionAPI api = new DecisionAPI();
        private readonly long bob, carol;

        public DecisionTests()
        {
            bob = AddUser("bob");
            carol = AddUser("carol");
            Request("admin");
        }

        private DocDataSet Create(bool draft = false)
        {
            return api.CreateDecision(0, new DecisionDetails { Subject = "Budget", ToRecipients = new[] { bob }, CcRecipients = new[] { carol }, SaveAsDraft = draft });
        }

        private static int[] Rights(DocDataSet ds, long user)
        {
            // Selects one principal's ABRights rows and returns their Right values; a principal
            // with no rows gives an empty array.
            return Array.ConvertAll(ds.ABRights.Select("PrincipalID = " + user), row => (int)row["Right"]);
        }

        [Fact]
        public void CreateAndSetDetails()
        {
            DocDataSet created = Create();
            Assert.Equal((int)DocTypeEnum.Decision, created.ABDocs[0].DocType);
            // To recipients get Responder and Cc recipients get InformationCopy, one right row
            // each.
            Assert.Equal(new[] { (int)DocRightsEnum.Responder }, Rights(created, bob));
            Assert.Equal(new[] { (int)DocRightsEnum.InformationCopy }, Rights(created, carol));

            long draft = Create(true).ABDocs[0].DocID;
            CustomFieldStruct[] fields = { new CustomFieldStruct { FieldID = 7, StringValue = "x" } };
            // Custom fields passed at creation come back on the returned dataset.
            Assert.Equal("x", api.CreateDecision(0, new DecisionDetails(), fields).ABCustomFields[0].StringValue);
            fields[0].StringValue = "y";
            DocDataSet changed = api.SetDecisionDetails(0, draft, new DecisionDetails { Subject = "Budget 2" });
            Assert.Equal("Budget 2", changed.ABDocs[0].Subject);
            // Changing only the subject leaves bob's Responder right in place.
            Assert.Equal(new[] { (int)DocRightsEnum.Responder }, Rights(changed, bob));
            // Passing fields replaces the draft's custom value with "y", from the array changed
            // above.
            Assert.Equal("y", api.SetDecisionDetails(0, draft, new DecisionDetails(), fields).ABCustomFields[0].StringValue);
            Request("bob");
            // Bob may not open the draft, though he is its To recipient, while the sent decision
            // opens for him.
            Assert.Throws<LogicException>(() => api.GetDoc(0, draft));
            Assert.Equal("Budget", api.GetDoc(0, created.ABDocs[0].DocID).ABDocs[0].Subject);
            // Exactly one document reaches bob's root folder as a To recipient in draft, new or
            // in-progress status, though two decisions name him.
            Assert.Single(new DocAPI().GetDocsInFolder(0, ServerSetup.ROOT_FOLDER_ID, false, RoleFlags.To, new[] { StatusEnum.Draft, StatusEnum.New, StatusEnum.InProgress }).IDS);
        }

        [Fact]
        public void EachRecipientListGivesItsRight()
        {
            long id = Create().ABDocs[0].DocID;
            // Carol becomes the only To recipient and holds Responder alone, her Cc right gone;
            // bob loses every right.
            DocDataSet ds = api.UpdateUsers(0, id, new[] { carol }, new long[0]);
            Assert.Empty(Rights(ds, bob));
            Assert.Equal(new[] { (int)DocRightsEnum.Responder }, Rights(ds, carol));
            // Adding bob back as Cc gives him InformationCopy alone.
            Assert.Equal(new[] { (int)DocRightsEnum.InformationCopy }, Rights(api.AddCCRecipients(0, id, new[] { bob }), bob));
            Assert.Empty(Rights(api.RemoveToRecipients(0, id, new[] { carol }), carol));
            Assert.Equal(new[] { (int)DocRightsEnum.Responder }, Rights(api.AddToRecipients(0, id, new[] { carol }), carol));
            // Bob can open the decision while he holds the Cc right; after admin removes it,
            // GetDoc throws.
            Request("bob");
            Assert.Equal(id, api.GetDoc(0, id).ABDocs[0].DocID);
            Request("admin");
            Assert.Empty(Rights(api.RemoveCCRecipients(0, id, new[] { bob }), bob));
            Request("bob");
            Assert.Throws<LogicException>(() => api.GetDoc(0, id));
        }

        [Fact]
        public void FreezeUnfreezeAndDeleteByIDs()
        {
            long id = Create().ABDocs[0].DocID;
            // One freeze entry for the one ID; its comment becomes the description of the first
            // activity.
            DocDataSet frozen = api.FreezeDecisions(0, new[] { id }, new[] { new DecisionFreeze { Comment = "wait" } });
            Assert.Equal((int)StatusEnum.Frozen, frozen.ABDocs[0].Status);
            Assert.Equal("wait", new StandAloneAPI().GetDocActivities(0, id).ABActivities[0].Description);
            // A second freeze with null details is rejected, reported as SoapException rather than
            // LogicException.
            Assert.Throws<SoapException>(() => api.FreezeDecisions(0, new[] { id }, null));
            Assert.Equal((int)StatusEnum.New, api.UnfreezeDecisions(0, new[] { id }, null).ABDocs[0].Status);
            // Deleting sets the status to Cancelled; the returned dataset still holds the
            // document.
            Assert.Equal((int)StatusEnum.Cancelled, api.DeleteDecision(0, new[] { id }, new DecisionDelete[0]).ABDocs[0].Status);
        }

        [Fact]
        public void StatusOnClientDataSets()
        {
            long id = Create().ABDocs[0].DocID;
            CDocDataSet ds = api.GetClientDoc(0, id)[0];
            // AcceptChanges first, so the subject edit below is the only change the dataset
            // carries into FreezeDecisions.
            ds.AcceptChanges();
            ds.PrimaryDoc.Subject = "Budget 3";
            ds = api.FreezeDecisions(0, new[] { ds }, new DecisionFreeze[0])[0];
            // The edited subject comes back together with the frozen status.
            Assert.Equal("Budget 3", ds.PrimaryDoc.Subject);
            Assert.Equal((int)StatusEnum.Frozen, ds.PrimaryDoc.Status);
            Assert.Equal((int)StatusEnum.New, api.UnfreezeDecisions(0, new[] { ds }, null)[0].PrimaryDoc.Status);
            // Reopening fails while the decision is New and succeeds only after DeleteDecisions
            // has cancelled it.
            Assert.Throws<SoapException>(() => api.ReopenDecisions(0, api.GetClientDoc(0, id), null));
            Assert.Equal((int)StatusEnum.Cancelled, api.DeleteDecisions(0, api.GetClientDoc(0, id), null)[0].PrimaryDoc.Status);
            Assert.Equal((int)StatusEnum.New, api.ReopenDecisions(0, api.GetClientDoc(0, id), null)[0].PrimaryDoc.Status);
            // ds still holds the Frozen status returned at the freeze; deleting with it is
            // rejected, and the stored status stays New.
            Assert.Throws<SoapException>(() => api.DeleteDecisions(0, new[] { ds }, null));
            Assert.Equal((int)StatusEnum.New, api.GetDoc(0, id).ABDocs[0].Status);
        }
    }
}

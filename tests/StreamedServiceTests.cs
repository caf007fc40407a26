/*
 * Tests the streamed services, where each request carries a list of parts and one body stream
 * holding them back to back. Stream builds that body by compressing each part separately with gzip
 * and recording its Uid and compressed length, so the server can cut the stream apart again. Parts
 * with Uid 0 hold a CDocDataSet serialized as XML; other parts hold raw attachment bytes. Doc
 * makes a minimal dataset with its changes accepted, so only edits made afterwards count as client
 * changes. Result expects exactly one document in the answer.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml.Serialization;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.Types;
using SelraNia.Server.AdminConsole.AdminModal;
using SelraNia.Server.WebApp;
using Xunit;

namespace SelraNia.Server.Tests
{
    public class StreamedServiceTests : TestServer
    {
        private readonly long bob;

        public StreamedServiceTests()
        {
            bob = UsersLogic.CreateUser("bob@example.com", "Bob12345", "Bob", null, -1).PrincipalID;
            Request("admin");
        }

        /// <summary>The request as the host joins a client's stream: each part compressed.</summary>
        private static T Stream<T>(T request, params (long Uid, object Data)[] parts) where T : DocStream
        {
            MemoryStream body = new MemoryStream();
            request.Parts = new StreamPart[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                // A part's length is the growth of the body while it was compressed. Disposing the
                // GZipStream writes the gzip trailer, and the leaveOpen flag keeps the body usable
                // for the next part.
                long start = body.Length;
                using (GZipStream zip = new GZipStream(body, CompressionMode.Compress, true))
                {
                    if (parts[i].Data is byte[] data)
                    {
                        zip.Write(data, 0, data.Length);
                    }
                    else
                    {
                        // Anything that is not a byte array is serialized as a CDocDataSet.
                        new XmlSerializer(typeof(CDocDataSet)).Serialize(zip, parts[i].Data);
                    }
                }
                request.Parts[i] = new StreamPart { Uid = parts[i].Uid, Length = body.Length - start };
            }
            // Rewinds so the reader starts at the first part.
            body.Position = 0;
            request.Stream = body;
            return request;
        }

        private static CDocDataSet Doc(long id = -1, DocTypeEnum type = DocTypeEnum.Task)
        {
            CDocDataSet ds = new CDocDataSet();
            // The row values are the document ID and its type; the default ID is -1.
            ds.Docs.Rows.Add(id, (int)type);
            ds.AcceptChanges();
            return ds;
        }

        private static CDocDataSet Result(DocResult result)
        {
            return Assert.Single(result.Wrapper.Docs);
        }

        private static byte[] Data(CDocDataSet ds)
        {
            return GlobalSettings.Logic.DocLogic.GetAttachmentData(ds.Attachments[0].AttachID);
        }

        [Fact]
        public void DocServiceCreatesUpdatesStartsAndSends()
        {
            DocService service = new DocService();
            CDocDataSet doc = Doc();
            doc.Attachments.AddAttachmentsRow("a.txt", 0, null, null);
            // The attachment's bytes travel as their own part; the assert reads them back from
            // storage through the attachment's ID.
            doc = Result(service.CreateDoc(Stream(new DocStream(), (0, doc), (-1, new byte[] { 5 }))));
            Assert.Equal(new byte[] { 5 }, Data(doc));

            // Accepting changes first means only the new subject is sent as a modification.
            doc.AcceptChanges();
            doc.PrimaryDoc.Subject = "T";
            doc = Result(service.UpdateDoc(Stream(new DocStream(), (0, doc))));
            Assert.Equal("T", doc.PrimaryDoc.Subject);
            Assert.Equal((int)StatusEnum.InProgress, Result(service.StartItem(Stream(new DocStream(), (0, doc)))).PrimaryDoc.Status);

            // Adds a To right for bob before the item is sent by email with SetFolder.
            doc.Rights.AddRightsRow(doc.Users.AddUsersRow(bob, 0, null, 0, null, null, null), (int)DocRightsEnum.To, 0, 0);
            Result(service.SendItemByEmail(Stream(new DocEmailStream { Options = SendEmailOptions.SetFolder }, (0, doc))));
        }

        [Fact]
        public void TaskServiceActionsSetTheirStatus()
        {
            long id = new TaskAPI().CreateTask(0, new TaskDetails { Subject = "R", ToRecipients = new[] { bob } }).ABDocs[0].DocID;
            TaskService service = new TaskService();
            // Streams a dataset holding only the existing task's ID to one service action and
            // returns the status it leaves. Freeze, Cancel and Complete all take a
            // TaskCompleteStream.
            StatusEnum Status<T>(Func<T, DocResult> action, T request) where T : DocStream
                => (StatusEnum)Result(action(Stream(request, (0, Doc(id))))).PrimaryDoc.Status;
            // The actions run in order on the same task: reject, reopen, freeze, cancel, then
            // complete.
            Assert.Equal(StatusEnum.Rejected, Status(service.Reject, new TaskRejectStream()));
            Assert.Equal(StatusEnum.InProgress, Status(service.Reopen, new TaskReopenStream()));
            Assert.Equal(StatusEnum.Frozen, Status(service.Freeze, new TaskCompleteStream()));
            Assert.Equal(StatusEnum.Cancelled, Status(service.Cancel, new TaskCompleteStream()));
            Assert.Equal(StatusEnum.Completed, Status(service.Complete, new TaskCompleteStream()));
        }

        [Fact]
        public void MeetingServicePublishesTheStreamedDocument()
        {
            MeetingPublishStream request = new MeetingPublishStream { DocSendAction = DocSendActionEnum.Publish, DocSubType = DocSubTypeEnum.Meeting, Link = "/m.docx" };
            // The published file's bytes go in a part with Uid 7 and are read back as the
            // document's first attachment.
            Assert.Equal(new byte[] { 9 }, Data(Result(new MeetingService().Publish(Stream(request, (0, Doc(-1, DocTypeEnum.Meeting)), (7, new byte[] { 9 }))))));
        }

        [Fact]
        public void EmptyRequestsAndBadPartSequences()
        {
            // A request with no parts yields no documents, and ReadClientData returns null.
            Assert.Empty(new DocService().CreateDoc(new DocStream()).Wrapper.Docs);
            Assert.Null(StreamTools.ReadClientData(Stream(new DocStream())));
            byte[] data = { 1 };
            // Expects ReadClientData to throw an exception whose message contains the given text.
            void Refused(string message, params (long, object)[] parts)
                => Assert.Contains(message, Assert.Throws<Exception>(() => StreamTools.ReadClientData(Stream(new DocStream(), parts))).Message);
            // Refused sequences: a data part before any document; two Uid 0 document parts in a
            // row; a data part with no attachment entry to belong to; and a meeting document
            // followed by two data parts.
            Refused("beginning", (1, data), (0, Doc()));
            Refused("zero ID", (0, Doc()), (0, Doc()));
            Refused("no entry", (0, Doc()), (1, data));
            Refused("one meeting", (0, Doc(-1, DocTypeEnum.Meeting)), (1, data), (2, data));
        }
    }
}

/*
 * Receives WCF streamed messages that carry a compressed document dataset and its binary parts,
 * rebuilds the dataset, and hands it to document, meeting or task logic. Each message type derives
 * from DocStream. Its headers give the account and an ordered list of part IDs and lengths, and
 * its body stream holds the parts back to back. Service methods check IsStreamEmpty, read the
 * parts with StreamTools.ReadClientData, call an API method with one dataset, and wrap the
 * returned datasets in a DocResult. A missing header list or body yields an empty DocResult
 * instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Text;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Helpers;
using SelraNia.Common.Meeting;
using SelraNia.Common.Types;
using SelraNia.Common.Utilities.Compressors;

namespace SelraNia.Server.WebApp
{
    [MessageContract]
    public class DocResult
    {
        // Body
        [MessageBodyMember()]
        public DocWrapper Wrapper;

        /// <summary>
        /// Builds a new instance with an empty list on each call, so callers never share one
        /// result.
        /// </summary>
        public static DocResult Empty
        {
            [DebuggerNonUserCode()]
            get { return new DocResult(new List<CDocDataSet>()); }
        }

        public DocResult()
        {
        }

        public DocResult(IEnumerable<CDocDataSet> docs)
        {
            this.Wrapper = new DocWrapper(docs);
        }
    }

    [DataContract()]
    public class DocWrapper
    {
        /// <summary>
        /// A null list is left out of the serialized data, while Empty sends an empty list instead.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public List<CDocDataSet> Docs;

        public DocWrapper()
        {
        }

        public DocWrapper(IEnumerable<CDocDataSet> docs)
        {
            // Enumerates docs once into a new list, and a null docs throws.
            this.Docs = new List<CDocDataSet>(docs);
        }
    }

    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    public class MeetingService : MeetingAPI, IMeetingService
    {
        /// <summary>
        /// Publishes a meeting. The dataset, together with the single unmatched part read as
        /// meeting bytes, is passed to PublishDocument, and the one published dataset is returned.
        /// </summary>
        public DocResult Publish(MeetingPublishStream meeting)
        {
            if (StreamTools.IsStreamEmpty(meeting))
            {
                return DocResult.Empty;
            }

            DocumentPublishData data;
            CDocDataSet ds = CreateData(meeting, out data);
            CDocDataSet doc = PublishDocument(ds, data);
            return StreamTools.CreateResult(new CDocDataSet[] { doc });
        }


        /// <summary>
        /// Reads the stream and copies the meeting headers into the publish data. data.DocumentFile
        /// stays null when no meeting part was present.
        /// </summary>
        private CDocDataSet CreateData(MeetingPublishStream stream, out DocumentPublishData data)
        {
            byte[] meeting;
            CDocDataSet ds = StreamTools.ReadClientData(stream, out meeting);
            data = new DocumentPublishData();
            data.UserID = stream.AccoutID;
            data.DocumentFile = meeting;
            data.CurrentItemsOnDocument = stream.CurrentItemsOnDocument;
            data.DocSendAction = stream.DocSendAction;
            data.DocSubType= stream.DocSubType;
            data.Link = stream.Link;
            return ds;
        }
    }

    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Required)]
    public class DocService : DocAPI, IDocService
    {
        public DocResult CreateDoc(DocStream doc)
        {
            if (StreamTools.IsStreamEmpty(doc))
            {
                return DocResult.Empty;
            }
            CDocDataSet ds = StreamTools.ReadClientData(doc);
            return StreamTools.CreateResult(CreateDoc(doc.AccoutID, ds));
        }

        public DocResult UpdateDoc(DocStream doc)
        {
            if (StreamTools.IsStreamEmpty(doc))
            {
                return DocResult.Empty;
            }
            CDocDataSet ds = StreamTools.ReadClientData(doc);
            // UpdateDocs and SendItemByEmail take arrays, so the one dataset and its options are
            // wrapped in one-element arrays.
            return StreamTools.CreateResult(UpdateDocs(doc.AccoutID, new CDocDataSet[] { ds }));
        }

        public DocResult StartItem(DocStream doc)
        {
            if (StreamTools.IsStreamEmpty(doc))
            {
                return DocResult.Empty;
            }
            CDocDataSet ds = StreamTools.ReadClientData(doc);
            return StreamTools.CreateResult(StartItem(doc.AccoutID, ds));
        }

        public DocResult SendItemByEmail(DocEmailStream doc)
        {
            if (StreamTools.IsStreamEmpty(doc))
            {
                return DocResult.Empty;
            }
            CDocDataSet ds = StreamTools.ReadClientData(doc);
            return StreamTools.CreateResult(SendItemByEmail(doc.AccoutID, new CDocDataSet[] { ds }, new SendEmailOptions[] { doc.Options }));
        }
    }

    [MessageContract()]
    public class DocStream : IDisposable
    {
        // Message Part
        [MessageHeader(MustUnderstand = true)]
        public long AccoutID;

        // Message Part
        [MessageHeader(MustUnderstand = true)]
        public IList<StreamPart> Parts;

        /// <summary>
        /// Parts are read from this body in the order listed in Parts, so their lengths must match
        /// the bytes actually sent.
        /// </summary>
        [MessageBodyMember(Order = 1)]
        public Stream Stream;

        /// <summary>
        /// Closes the body and clears the reference, so a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.Stream != null)
            {
                this.Stream.Close();
                this.Stream = null;
            }
        }
    }

    [MessageContract()]
    public class DocEmailStream : DocStream
    {
        [MessageHeader(MustUnderstand = true)]
        public SendEmailOptions Options;
    }

    [MessageContract()]
    public class MeetingPublishStream : DocStream
    {
        [MessageHeader(MustUnderstand = true)]
        public List<string> CurrentItemsOnDocument;

        [MessageHeader(MustUnderstand = true)]
        public DocSendActionEnum DocSendAction;

        [MessageHeader(MustUnderstand = true)]
        public DocSubTypeEnum DocSubType;

        [MessageHeader(MustUnderstand = true)]
        public string Link;
    }


    [MessageContract()]
    public class TaskRejectStream : DocStream
    {
        // Message Part
        [MessageHeader(MustUnderstand = true)]
        public string Comment;

        [MessageHeader(MustUnderstand = true)]
        public string RichComment;
    }

    [MessageContract()]
    public class TaskCompleteStream : TaskRejectStream
    {
        [MessageHeader(MustUnderstand = true)]
        public DateTime DateComplete;

        [MessageHeader(MustUnderstand = true)]
        public bool MoveToRecycle;
    }

    [MessageContract()]
    public class TaskReopenStream : TaskRejectStream
    {
        [MessageHeader(MustUnderstand = true)]
        public long[] Recipients;
    }

    /// <summary>
    /// Describes one part of the body. Uid 0 marks the dataset, and any other value marks an
    /// attachment ID or the meeting file; Length is its byte count.
    /// </summary>
    [DataContract()]
    public class StreamPart
    {
        [DataMember(IsRequired = true)]
        public long Uid;

        [DataMember(IsRequired = true)]
        public long Length;
    }

    public class StreamTools
    {
        /// <summary>
        /// An empty Parts list does not count as empty here; ReadClientData then returns null.
        /// </summary>
        public static bool IsStreamEmpty(DocStream doc)
        {
            return doc == null || doc.Stream == null || doc.Parts == null;
        }

        /// <summary>
        /// A null result from the logic layer becomes an empty DocResult.
        /// </summary>
        public static DocResult CreateResult(CDocDataSet[] docs)
        {
            if (docs != null)
            {
                return new DocResult(docs);
            }
            return DocResult.Empty;
        }

        public static CDocDataSet ReadClientData(DocStream stream)
        {
            byte[] meeting;
            return ReadClientData(stream, out meeting);
        }

        /// <summary>
        /// Walks Parts in order, reading each part's bytes from the body. The first part must have
        /// Uid 0 and holds the compressed UTF-8 XML of the dataset. Later parts are decompressed
        /// into the attachment row with the matching AttachID. For Parts [0:500, 17:2000], it reads
        /// 500 bytes into the dataset, then 2000 bytes into attachment 17. In a meeting document,
        /// one part without a matching row becomes the meeting output; otherwise an unmatched part
        /// throws.
        /// </summary>
        public static CDocDataSet ReadClientData(DocStream stream, out byte[] meeting)
        {
            CDocDataSet doc = null;
            meeting = null;
            foreach (StreamPart part in stream.Parts)
            {
                if (part.Uid == 0)
                {
                    // A second dataset part is rejected.
                    if (doc != null)
                    {
                        throw new Exception("Uxpected part with zero ID in the middle of stream.");
                    }

                    doc = new CDocDataSet();
                    byte[] buffer = ReadPart(stream.Stream, part.Length);
                    byte[] decompressed = ABCompressor.Instance.Decompress(buffer);
                    string data = Encoding.UTF8.GetString(decompressed);
                    DataSetHelper.ReadXmlWithExtendedProperties(doc, data);
                    continue;
                }

                // An attachment part that comes before the dataset cannot be matched, so it is
                // rejected.
                if (doc == null)
                {
                    throw new Exception("Dataset expected at the beginning of stream not found.");
                }

                {
                    byte[] buffer = ReadPart(stream.Stream, part.Length);
                    CDocDataSet.AttachmentsRow att = doc.Attachments.FindByAttachID(part.Uid);
                    if (att == null)
                    {
                        if (doc.PrimaryDoc.DocType == DocType.atiMeeting)
                        {
                            // A second unmatched part in a meeting throws rather than overwriting
                            // the first.
                            if (meeting != null)
                            {
                                throw new Exception("Only one meeting stream is allowed in multi-stream.");
                            }
                            meeting = ABCompressor.Instance.Decompress(buffer);
                        }
                        else
                        {
                            throw new Exception("Attachment found in stream has no entry in dataset.");
                        }
                    }
                    else
                    {
                        att.BinaryData = ABCompressor.Instance.Decompress(buffer);
                    }
                }
            }
            return doc;
        }

        private static byte[] ReadPart(Stream stream, long length)
        {
            // Lengths beyond int.MaxValue cannot fit in one byte array, so they are rejected
            // before any reading.
            if (length < 0 || length > int.MaxValue)
            {
                throw new InvalidDataException("Stream part length is out of range.");
            }
            using (MemoryStream ms = new MemoryStream())
            {
                // Copies in chunks of at most 81920 bytes. A part of 200000 bytes takes reads of
                // 81920, 81920 and 36160, or more reads if Read returns fewer bytes.
                byte[] chunk = new byte[81920];
                long remaining = length;
                while (remaining > 0)
                {
                    int read = stream.Read(chunk, 0, (int)Math.Min(chunk.Length, remaining));
                    // A stream that ends early throws instead of returning a short part, and a
                    // length of zero returns an empty array.
                    if (read <= 0)
                    {
                        throw new EndOfStreamException("Stream ended before the expected part length was read.");
                    }
                    ms.Write(chunk, 0, read);
                    remaining -= read;
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Fills the whole buffer, looping because Read may return fewer bytes than requested. An
        /// empty buffer returns at once.
        /// </summary>
        public static void ReadStream(Stream stream, byte[] buffer)
        {
            int index = 0;
            int length = buffer.Length;
            while (length > 0)
            {
                int read = stream.Read(buffer, index, length);
                if (read <= 0)
                {
                    throw new EndOfStreamException("Stream ended before the expected part length was read.");
                }
                length -= read;
                index += read;
            }
        }

    }
}

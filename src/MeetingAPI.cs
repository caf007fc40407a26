/*
 * Meeting and document-publishing endpoints built on DocAPI. The Obsolete meeting members forward
 * to GlobalSettings.Logic.MeetingLogic and return the resulting entity's Data. The participant,
 * absent and cc members map onto the inherited AddUsers and RemoveUsers with a DocRightsEnum role.
 * The document endpoints check the session outside their try block, so a rejected session
 * propagates as thrown. They then run the logic inside try and pass any failure to
 * HandleAPIException with an endpoint label, returning null where a value is expected.
 * SynchronizeTemplates compares client template names and hashes against the server's watched
 * template list.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ComponentModel;
using SelraNia.Common.Config;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;
using System.Collections.Generic;
using SelraNia.Server.Logic;
using SelraNia.Common.Meeting;
using System.Security.Cryptography;


namespace SelraNia.Server.WebApp
{
	/// <summary>
	/// Summary description for MeetingAPI
	/// </summary>
	[WebService(Namespace = "http://vendor.example/webservices/")]
	[ToolboxItem(false)]
	public class MeetingAPI : DocAPI
	{
		[Obsolete("Deprecated method.", true)]
		public DocDataSet CreateMeeting(long accountID, MeetingDetails details)
		{
			return null;
		}

		[Obsolete("Deprecated method.", true)]
		public DocDataSet CreateMeeting(long accountID, MeetingDetails details, CustomFieldStruct[] customFields)
		{
			ValidateSession(accountID);
			HashSet<long> failures;
			// The failures set filled by CreateMeeting is not returned; only the created
			// document's Data reaches the caller.
			return GlobalSettings.Logic.MeetingLogic.CreateMeeting(details, customFields, out failures, true, null, true).Data;
		}

		// SetMeetingDetails(details) - replaced with SetMeetingDetails(CustomFields)
		[Obsolete("Deprecated method.", true)]
		public DocDataSet SetMeetingDetails(long accountID, long meetingID, MeetingDetails meetingDetails)
		{
			return null;
		}
		[Obsolete("Deprecated method.", true)]
		public DocDataSet SetMeetingDetails(long accountID, long meetingID, MeetingDetails meetingDetails, CustomFieldStruct[] customFields)
		{
			ValidateSession(accountID);
			return GlobalSettings.Logic.MeetingLogic.SetMeetingDetails(meetingID, meetingDetails, customFields).Data;
		}

		// UpdateUsers(participants, absents, ccRecipients) 
		[Obsolete("Deprecated method.", true)]
		public DocDataSet UpdateUsers(long accountID, long meetingID, long[] participants, long[] absents, long[] ccRecipients)
		{
			ValidateSession(accountID);
			return GlobalSettings.Logic.MeetingLogic.UpdateUsers(meetingID, participants, absents, ccRecipients).Data;
		}

		// DuplicateMeeting(copyOptions) 
		[Obsolete("Deprecated method.", true)]
		public DocDataSet DuplicateMeeting(long accountID, long meetingID, bool copyAttachment, bool copyOpenTasks, bool copyDraftTasks, bool copyPublishDecision, bool copyDraftDecision)
		{
			ValidateSession(accountID);
			return GlobalSettings.Logic.MeetingLogic.DuplicateMeeting(meetingID, copyAttachment, copyOpenTasks, copyDraftTasks, copyPublishDecision, copyDraftDecision).Data;
		}

		[WebMethod(EnableSession = true)]
		public DocDataSet DeleteMeeting(long accountID, long[] meetingIDs)
		{                                     
			ValidateSession(accountID);
			// Entity and Doc are fully qualified because SelraNia.Common.Entities is not imported
			// in this file. The deleted meetings' entities are merged into one DocDataSet.
			return SelraNia.Common.Entities.Entity.MergeList<DocDataSet, SelraNia.Common.Entities.Doc>(GlobalSettings.Logic.MeetingLogic.DeleteMeeting(meetingIDs));
		}
		
		// AddParticipants
		[Obsolete("Deprecated method.", true)]
		public DocDataSet AddParticipants(long accountID, long meetingID, long[] participantRecipients)
		{
			// The six add and remove members differ only in the DocRightsEnum role they pass to
			// the inherited AddUsers or RemoveUsers.
			return AddUsers(accountID, meetingID, participantRecipients, DocRightsEnum.Participant);
		}

		// RemoveParticipants								       
		[Obsolete("Deprecated method.", true)]
		public DocDataSet RemoveParticipants(long accountID, long meetingID, long[] participantRecipients)
		{
			return RemoveUsers(accountID, meetingID, participantRecipients, DocRightsEnum.Participant);
		}

		// AddAbsents                                         		
		[Obsolete("Deprecated method.", true)]
		public DocDataSet AddAbsents(long accountID, long meetingID, long[] absentRecipients)
		{
			return AddUsers(accountID, meetingID, absentRecipients, DocRightsEnum.Absent);
		}

		// RemoveAbsents					       		
		[Obsolete("Deprecated method.", true)]
		public DocDataSet RemoveAbsents(long accountID, long meetingID, long[] absentRecipients)
		{
			return RemoveUsers(accountID, meetingID, absentRecipients, DocRightsEnum.Absent);
		}

		// AddCcRecipients
		[Obsolete("Deprecated method.", true)]
		public DocDataSet AddCcRecipients(long accountID, long meetingID, long[] ccRecipients)
		{
			return AddUsers(accountID, meetingID, ccRecipients, DocRightsEnum.CcRecipient);
		}

		// RemoveCcRecipients 					       
		[Obsolete("Deprecated method.", true)]
		public DocDataSet RemoveCcRecipients(long accountID, long meetingID, long[] ccRecipients)
		{
			return RemoveUsers(accountID, meetingID, ccRecipients, DocRightsEnum.CcRecipient);
		}

		[WebMethod]
		public void DetachFromDocument(long accountID, string documentGuid, List<string> guids)
		{
			ValidateSession(accountID);
			try
			{
				GlobalSettings.Logic.MeetingLogic.DetachFromDocument(documentGuid, guids);
			}
			catch (Exception exc)
			{
				// Any exception from the logic goes to HandleAPIException, tagged with this
				// endpoint name.
				HandleAPIException(exc, "MeetingAPI.asmx/DetachFromDocument", null);
			}
		}

		[WebMethod]
		public void AddDocumentAttachment(long accountID, string documentGuid, string fullFileName, bool isDocumentEmbeddedattachment, byte[] bytes)
		{
			ValidateSession(accountID);
			try
			{
				GlobalSettings.Logic.MeetingLogic.AddDocumentAttachment(documentGuid, fullFileName, isDocumentEmbeddedattachment, bytes);
			}
			catch (Exception exc)
			{
				HandleAPIException(exc, "MeetingAPI.asmx/AddDocumentAttachment", null);
			}
		}

		[WebMethod]
		public PublushPermissionsReturnData HasPermissionsToPublish(long accountID, string docGuid, long docTemplate)
		{
			ValidateSession(accountID);
			try
			{
				// accountID is passed on to the logic as well as being used for the session check.
				return GlobalSettings.Logic.MeetingLogic.HasPermissionsToPublish(accountID, docGuid, docTemplate);
			}
			catch (Exception exc)
			{
				HandleAPIException(exc, "MeetingAPI.asmx/HasPermissionsToPublish", null);
				// Reached only if HandleAPIException returns instead of throwing, in which case
				// the caller receives null.
				return null;
			}
		}

		[WebMethod]
		public SelraNia.Common.ClientDataSets.CDocDataSet PublishDocument(long accountID, SelraNia.Common.ClientDataSets.CDocDataSet doc, List<string> currentDocumentItems, string fullFileName, bool isDocumentEmbeddedattachment, byte[] bytes, SelraNia.Common.Types.DocSubTypeEnum docSubType)
		{
			ValidateSession(accountID);
			try
			{
				// GetMeetingLogic picks the logic by docSubType, and this older overload always
				// uses DocSendActionEnum.Publish.
				return GlobalSettings.Logic.GetMeetingLogic(docSubType).PublishDocument(accountID, doc, currentDocumentItems, fullFileName, isDocumentEmbeddedattachment, bytes, DocSendActionEnum.Publish);

			}
			catch (Exception exc)
			{
				HandleAPIException(exc, "MeetingAPI.asmx/PublishDocument", null);
				return null;
			}
		}

		/// <summary>
		/// MessageName gives this overload its own SOAP operation name, since ASMX cannot publish
		/// two web methods under the same name.
		/// </summary>
		[WebMethod(MessageName = "PublishDocumentNew")]
		public SelraNia.Common.ClientDataSets.CDocDataSet PublishDocument(CDocDataSet doc, SelraNia.Common.Meeting.DocumentPublishData publishData)
		{
			// The session is checked for publishData.UserID before the try block, so publishData
			// must not be null.
			ValidateSession(publishData.UserID);

			try
			{
				// Maps publishData onto the older parameter list: Link fills fullFileName, and the
				// embedded-attachment flag is true exactly when DocumentFile is not null. For
				// example, a supplied file gives true with its bytes, and no file gives false with
				// null bytes.
				return GlobalSettings.Logic.GetMeetingLogic(publishData.DocSubType).PublishDocument(publishData.UserID, doc, publishData.CurrentItemsOnDocument, publishData.Link, publishData.DocumentFile != null, publishData.DocumentFile, publishData.DocSendAction);
			}
			catch (Exception exc)
			{
				HandleAPIException(exc, "MeetingAPI.asmx/PublishDocument", null);
				return null;
			}
		} // public SelraNia.Common.ClientDataSets.CDocDataSet PublishDocument(...)

		[WebMethod]
		public DocumentTemplateInfo[] SynchronizeTemplates(long accountID, DocumentTemplateInfo[] infos, DocumentTemplateInfoLevel level)
		{
			// A null client list returns null before any session check runs.
			if (infos == null)
				return null;

			ValidateSession(accountID);
			var missing = new List<DocumentTemplateInfo>();
			// For each server template, Array.Find takes the first client entry whose name matches
			// ignoring case. The server entry is returned if no entry matches or the hashes
			// differ. For example, server Agenda with hash B and client agenda with hash A is
			// returned, while a template that only the client has is never reported.
			foreach (var serverInfo in BaseMeetingLogic.TemplateWatcher.List)
			{
				var info = Array.Find(infos, x => String.Compare(serverInfo.Name, x.Name, true) == 0);
				if (info == null || !serverInfo.Hash.Equals(info.Hash))
					missing.Add(serverInfo);
			}
			return missing.ToArray();
		} // public DocumentTemplateInfo[] SynchronizeTemplates(long accountID, DocumentTemplateInfo[] infos, DocumentTemplateInfoLevel level)
	} // public class MeetingAPI : DocAPI
} // namespace SelraNia.Server.WebApp

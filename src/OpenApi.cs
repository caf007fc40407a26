/*
 * Exposes task ("action item") operations, user lookups and saved searches as SOAP web methods.
 * Nearly every public method first calls openApiValidateSession, which checks the caller for a
 * given account and leaves a CommonSessionInfo on the current thread; AccountId reads that session
 * later. Create methods build a TaskDetails from the client's ItemDetails, add custom fields,
 * template defaults and attachments, and run inside a ConnectionContext transaction that is rolled
 * back and rethrown on any exception. Update methods load the cached Doc, convert it to a client
 * CDocDataSet, accept its changes, merge in only the values that differ and save through
 * DocLogic.UpdateDocs. Read methods map cached Docs back to ItemDetailsEx2, keeping only tasks the
 * caller may view.
 */
using System;
using System.Data;
using System.Text;
using System.Web.Services;
using System.ComponentModel;
using System.Collections.Generic;
using SelraNia.Server.Logic;
using SelraNia.Common.DataSets;
using SelraNia.Common.Config;
using SelraNia.Common.Entities;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Types;
using SelraNia.Common.Utilities;
using SelraNia.Common.Helpers;
using SelraNia.Server.Data;
using SelraNia.Server.AdminConsole.AdminModal;
using SelraNia.Common.Logging;

namespace SelraNia.Server.WebApp
{
	/// <summary>
	/// One class serves the user, item, search and system interfaces. The caller's identity is
	/// never passed between these methods as a parameter; it is read from the thread session that
	/// validation installs.
	/// </summary>
	[WebService( Namespace = "http://selrania.example/webservices/" )]
	[WebServiceBinding( ConformsTo = WsiProfiles.BasicProfile1_1 )]
	[ToolboxItem( false )]
	public class OpenApi : BaseAPI, IOpenApiUser, IOpenItemApi, IOpenApiSearch, IOpenApiSystem
	{
		/// <summary>
		/// The account ID of the user
		/// </summary>
		private long AccountId
		{
			// The thread session is read on every access and not cached, so the value reflects
			// whichever session is current on the thread, including the temporary swap made inside
			// ResolveUserIDs.
			get { return CommonSessionInfo.GetThreadSession().AccountID; }
		}

		/// <summary>
		/// The User ID of the user
		/// </summary>
		private long UserId
		{
			// Same lookup as AccountId, but for the user ID. According to the note in
			// openApiValidateSession, a user can differ from the account whose seat is logged on.
			get { return CommonSessionInfo.GetThreadSession().UserID; }
		}

		/// <summary>
		/// This requires the client to send the encrypted ticket back to the server. otherwise the server has no idea who the user is
		/// because this webservice is stateless. The database id of the current user is returned 
		/// </summary>
		[WebMethod( EnableSession = true )]
		public long GetCurrentUserID()
		{
			// Account 0 validates the caller without naming an account. A null result, meaning no
			// valid session outside anonymous mode, is turned into an exception instead of being
			// returned as ID 0.
			CommonSessionInfo session = openApiValidateSession( 0 );
			if (session == null)
				throw new Exception( "Failed to validate session." );
			// The ID comes from the validated session object itself, not from the thread session.
			return session.UserID;
		}

		#region User methods

		/// <summary>
		/// Retrieves the user ids for the given email addresses on behalf of a user name.
		/// </summary>
		[WebMethod( EnableSession = true )]
		public long[] ResolveUserIDsByName( string userName, string[] emails )
		{
			// The name is resolved first so the session check runs against that account.
			// ResolveUserIDs then validates again with account 0 before resolving.
			long accountId = PrincipalLogic.GetAccountIDByName( userName );
			openApiValidateSession( accountId );
			return ResolveUserIDs( emails );
		}

		/// <summary>
		/// Retrieves the user id for a given email address.
		/// </summary>
		[WebMethod( EnableSession = true )]
		public long[] ResolveUserIDs( string[] emails )
		{
			// The list starts with room for one ID per email, but unresolved emails are skipped,
			// so the result can be shorter and its positions need not match the input. For
			// example, ["a","b","c"] with "b" unknown returns [idA, idC].
			var IDs = new List<long>( emails.Length );
			// This captures the session on the thread before validation runs, and that same
			// session is put back after the loop. Inside the loop the thread carries a system
			// session instead.
			CommonSessionInfo session = CommonSessionInfo.GetThreadSession(); // given back once resolved
			openApiValidateSession( 0 );
			for (int i = 0; i < emails.Length; i++)
			{
				try
				{
					long id = 0;
					// The system session is set again on each pass, before the lookup. The catch
					// block does not restore it, so the thread stays on the system session until
					// the loop ends.
					CommonSessionInfo.SetThreadSession( new CommonSessionInfo( ServerSetup.SYSTEM_PRINCIPAL_ID ) ); // System is needed to call auxiliary methods.
					Principal principal = GlobalSettings.Logic.PrincipalLogic.PrincipalByEmail( emails[i], true );
					// A null principal means the address matched nobody. That email is logged as a
					// warning and left out of the result, rather than adding a 0.
					if (principal != null)
					{
						id = principal.EntityID;
						IDs.Add( id );
					}
					else
					{
						Log.GetLog().Warn( string.Format( "Failed to resolve '{0}'.", emails[i] ) );
					}
				}
				catch (Exception exc)
				{
					// A failure on one address is logged and swallowed, so the rest of the batch
					// is still resolved.
					Log.GetLog().Error( string.Format( "Failed to resolve '{0}'.", emails[i] ), exc );
				}
			}

			// Every exception inside the loop is caught, so this restore runs whenever the loop
			// was entered. Callers such as CreateCustomFieldStruct therefore get their own session
			// back.
			CommonSessionInfo.SetThreadSession( session );
			return IDs.ToArray();
		}

		/// <summary>
		/// Retrieves the email details for the given user ids.
		/// </summary>
		[WebMethod( EnableSession = true )]
		public EmailDetails[] ResolveUserEmails( long[] ids )
		{
			// Account 0 validates the caller without naming an account.
			openApiValidateSession( 0 );
			var details = new List<EmailDetails>( ids.Length );

			// Prepare a list that holds all user IDs that should be resolved
			// and remove each ID, that was resolved. In the end we have a list with all unresolved IDs...
			var unresolvedIDs = new List<long>( ids );
			// Each principal returned from the cache becomes one EmailDetails. The output follows
			// the order the cache returns them in, not the order of ids, and has no entry for IDs
			// it cannot find.
			foreach (Principal principal in PrincipalCache.GetPrincipals( ids ))
			{
				var email = new EmailDetails();
				email.DisplayName = principal.PrincipalName;
				email.Address = principal.EmailPrimary;
				details.Add( email );
				// List.Remove drops only the first matching entry. An ID sent twice is cleared
				// completely only if two returned principals carry it.
				unresolvedIDs.Remove( principal.EntityID );
			}

			// ...and notify that this was not possible.
			if (unresolvedIDs.Count > 0)
			{
				foreach (long id in unresolvedIDs)
				{
					// Each unresolved ID is only logged. The caller sees the shorter array and
					// gets no error.
					Log.GetLog().Warn( string.Format( "Failed to resolve '{0}'.", id ) );
				}
			}

			return details.ToArray();
		}

		#endregion

		#region IOpenItemApi Members

		/// <summary>
		/// Call this to create and action item in the SelraNia software
		/// </summary>
		/// <returns>The ID of the newly created Action Item</returns>
		[WebMethod( EnableSession = true )]
		public long CreateItem( long accountID, ItemDetails details )
		{
			// The connection is opened and the transaction begun before validation, so validation,
			// task creation and commit all share this one transaction.
			using (ConnectionContext connection = ConnectionContext.Current)
			{
				connection.Open();
				connection.BeginTransaction( "CreateItem" );
				try
				{
					// Validation sits inside the try block so that a failed check also rolls back
					// the transaction just begun.
					openApiValidateSession( accountID );

					// set default values if not set
					HandleNullDetailsProperties( ref details );

					// CreateTaskDetails reads AccountId from the thread session as the sender. It
					// must run after validation, which installs that session.
					TaskDetails taskDetails = CreateTaskDetails( details );

					// The client cannot choose flags. Every task created here gets the fixed
					// default set.
					taskDetails.Flags = GetDefaultTaskFlags();
					Doc doc = GlobalSettings.Logic.TaskLogic.CreateTask( taskDetails );

					// The commit happens before the ID is returned. An exception thrown after this
					// point would find InTransaction false and skip the rollback.
					connection.Commit();
					return doc.EntityID;
				}
				catch
				{
					// Rollback is attempted only while a transaction is still open. The bare throw
					// keeps the original exception and its stack for the caller.
					if (connection.InTransaction)
					{
						connection.Rollback();
					}

					throw;
				}
				finally
				{
					// The connection is closed on every path. The using block then disposes the
					// same ConnectionContext.
					connection.Close();
				}
			}
		}

		/// <summary>
		/// Call this to create and action item in the SelraNia software
		/// </summary>
		/// <returns>The ID of the newly created Action Item</returns>
		[WebMethod( EnableSession = true )]
		public long CreateItemByName( string userName, ItemDetails details )
		{
			// The account is looked up by user name and everything else is delegated, including
			// the transaction and validation.
			return CreateItem( PrincipalLogic.GetAccountIDByName( userName ), details );
		}

		/// <summary>
		/// Call this to create and action item in the SelraNia software
		/// </summary>
		/// <returns>The ID of the newly created Action Item</returns>
		[WebMethod( EnableSession = true )]
		public long CreateItemEx( long accountID, ItemDetailsEx details )
		{
			using (ConnectionContext connection = ConnectionContext.Current)
			{
				connection.Open();
				connection.BeginTransaction( "CreateItemEx" );
				try
				{
					// Validation runs inside the transaction, as in CreateItem, so a rejected
					// caller leaves nothing behind.
					openApiValidateSession( accountID );

					// set default values if not set
					HandleNullDetailsProperties( ref details );

					// The same base fields as CreateItem. HandleNullDetailsProperties has already
					// replaced null To, CC, Fields, ParentIDs and Attachments with empty arrays.
					TaskDetails taskDetails = CreateTaskDetails( details.Details );
					// Custom fields are built before template defaults are applied. User-type
					// fields call ResolveUserIDs, which validates again and briefly swaps the
					// thread session.
					CustomFieldStruct[] customFields = CreateCustomFieldStruct( details );

					taskDetails.Flags = GetDefaultTaskFlags();
					// TypeID selects the template. ParentIDs replaces the empty parent list that
					// CreateTaskDetails set.
					taskDetails.TemplateID = details.TypeID;
					taskDetails.DocParentIDs = details.ParentIDs;

					// An unknown template ID skips the defaults, and the task is still created.
					Template template = TemplateCache.GetTemplate( taskDetails.TemplateID );
					if (template != null)
					{
						TypeDefaults<TaskDetails> templateBasedDefaultsSetter = new TypeDefaults<TaskDetails>( template, DocTypeEnum.Task );

						// ApplyDefaults takes taskDetails by ref and may change it. It therefore
						// runs after all client values are set and before CreateTask reads them.
						templateBasedDefaultsSetter.ApplyDefaults( ref taskDetails );
					}

					HashSet<long> errors;
					Doc doc = GlobalSettings.Logic.TaskLogic.CreateTask( taskDetails, customFields, false, out errors, false, null, true, false );

					//Attachment Processing
					AddAttachments( doc.EntityID, details.Attachments );

					// Template attachments are added after the client's own attachments. Both
					// happen inside the same transaction, so a failure in either undoes the whole
					// task.
					AddDefaultAttachments( doc.EntityID, taskDetails.TemplateID );

					// The commit happens only after the task and all its attachments exist. The
					// returned ID then refers to a fully stored item.
					connection.Commit();
					return doc.EntityID;
				}
				catch
				{
					if (connection.InTransaction)
					{
						connection.Rollback();
					}

					throw;
				}
				finally
				{
					connection.Close();
				}
			}
		}

		/// <summary>
		/// Call this to create and action item in the SelraNia software
		/// </summary>
		/// <returns>The ID of the newly created Action Item</returns>
		[WebMethod( EnableSession = true )]
		public long CreateItemExByName( string userName, ItemDetailsEx details )
		{
			// The account is resolved by user name, then the call is delegated to CreateItemEx.
			return CreateItemEx( PrincipalLogic.GetAccountIDByName( userName ), details );
		}

		/// <summary>
		/// Call this to add a response to an action item.
		/// </summary>
		[WebMethod( EnableSession = true )]
		public void AddResponse( long accountID, long itemID, string text )
		{
			openApiValidateSession( accountID );
			// The response is stored as a Response activity on the item. This runs without an
			// explicit transaction.
			GlobalSettings.Logic.StandAloneLogic.AddDocActivity( itemID, ActivityTypeEnum.Response, text, null );
		}

		/// <summary>
		/// Call this to update the information for an existing action item.
		/// </summary>
		/// <param name="itemid">The ID of the Action Item you want to update</param>
		/// <param name="details">This contains all the formation that you want to be updated in the SelraNia database</param>
		[WebMethod( EnableSession = true )]
		public void UpdateItem( long accountID, long itemID, ItemDetails details )
		{
			// Validation installs the thread session that the later update relies on.
			openApiValidateSession( accountID );
			// set default values if not set
			HandleNullDetailsProperties( ref details );
			Doc doc = DocCache.GetDoc( itemID );
			// The client data set is rebuilt from the cached Doc. It holds the item's current
			// stored state.
			CDocDataSet ds = DataUtil.ConvertToClientDocDataSet( doc );
			// Accepting changes marks every row Unchanged. Only the edits MergeItemDetails makes
			// afterwards then register as modified, added or deleted rows for UpdateDocs.
			ds.AcceptChanges();

			// MergeItemDetails casts the Doc to Task, so itemID must name a task or the cast
			// throws.
			MergeItemDetails( ref ds, doc, details );

			GlobalSettings.Logic.DocLogic.UpdateDocs( accountID, new CDocDataSet[] { ds } );
		}

		[WebMethod( EnableSession = true )]
		public void UpdateItemEx( long accountID, long itemID, ItemDetailsEx details )
		{
			// Validation installs the thread session. That session also covers the later field
			// lookups that use AccountId.
			openApiValidateSession( accountID );

			// set default values if not set
			HandleNullDetailsProperties( ref details );

			DocLogic docLogic = GlobalSettings.Logic.DocLogic;
			Doc doc = DocCache.GetDoc( itemID );
			CDocDataSet ds = DataUtil.ConvertToClientDocDataSet( doc );
			// headers wraps the same ds instance, so the merges below change the data set that is
			// saved.
			CDocDataSet[] headers = new CDocDataSet[] { ds };
			// Accepting changes makes the merges below the only pending changes.
			ds.AcceptChanges();

			// Base fields go first, then custom fields, then attachments. All three edit the same
			// data set before the single save that follows.
			MergeItemDetails( ref ds, doc, details.Details );
			MergeItemDetailsEx( ref ds, doc, details, accountID );
			MergeAttachmentDetails( ref ds, doc, details, accountID );

			// The first save stores fields and attachments.
			docLogic.UpdateDocs( accountID, headers );

			// The Doc is read again after the save, so any parent update starts from the stored
			// state.
			doc = DocCache.GetDoc( itemID );
			headers[0] = DataUtil.ConvertToClientDocDataSet( doc );
			ds.AcceptChanges();

			// Parents are touched only when the client sends at least one. An empty array leaves
			// the existing parents as they are.
			if (details.ParentIDs != null && details.ParentIDs.Length > 0)
			{
				// Each parent is linked by its own AddToParent call. Parents are only added here,
				// never removed.
				UpdateParentsIds( itemID, details.ParentIDs, docLogic );

				// A fresh data set is built after the parents are linked. Its attachments are
				// cleared and its changes accepted, so this second save does not carry attachment
				// rows again.
				headers[0] = DataUtil.ConvertToClientDocDataSet( DocCache.GetDoc( itemID ) );
				headers[0].Attachments.Clear();
				headers[0].AcceptChanges();

				docLogic.UpdateDocs( accountID, headers );
			}
		}

		/// <summary>
		/// Publishes the document at the path for the user, or only validates it.
		/// </summary>
		/// <remarks>The meeting document is the one of this path (its reference); its file is stored embedded.</remarks>
		[WebMethod( EnableSession = true )]
		public void PublishDocument( string userName, string path, byte[] document, bool onlyValidate )
		{
			// The account comes from the user name. The document is published or validated on that
			// account's behalf.
			long accountID = PrincipalLogic.GetAccountIDByName( userName );
			openApiValidateSession( accountID );

			// A one-row data set describes a meeting document. For path C:\docs\Plan.docx the
			// subject becomes "Plan" and Reference keeps the full path.
			CDocDataSet ds = new CDocDataSet();
			CDocDataSet.DocsRow row = ds.Docs.NewDocsRow();
			row.DocID = -1;
			row.DocType = DocType.atiMeeting;
			row.Subject = System.IO.Path.GetFileNameWithoutExtension( path );
			row.Reference = path;
			ds.Docs.AddDocsRow( row );

			// The onlyValidate flag picks the action: Validate when true, Publish otherwise. The
			// same bytes and path are passed in both cases.
			GlobalSettings.Logic.GetMeetingLogic( DocSubTypeEnum.Meeting ).PublishDocument( accountID, ds, null, path, true, document,
				onlyValidate ? DocSendActionEnum.Validate : DocSendActionEnum.Publish );
		}

		/// <summary>
		/// This stops and archives an item.
		/// </summary>
		/// <param name="accountID">The ID of the user</param>
		/// <param name="itemID">The ID of the action item</param>
		[WebMethod( EnableSession = true )]
		public void CompleteItem( long accountID, long itemID, bool archive )
		{
			openApiValidateSession( accountID );

			// One completion entry is built for the single item, stamped with the server's local
			// time. The archive flag decides whether the item also moves to the recycle folder.
			TaskComplete[] completes =
				new TaskComplete[]
					{
						new TaskComplete { DateComplete = DateTime.Now, CompleteAction = CompleteActionEnum.Completed, MoveToRecycle = archive }
					};

			// Completion, cancel and freeze all share this CompleteTask call. Only the
			// CompleteAction in the entry differs.
			GlobalSettings.Logic.TaskLogic.CompleteTask( new long[] { itemID }, completes, false );
		}

		/// <summary>
		/// This stops and archives an action item.
		/// </summary>
		/// <param name="accountID">The ID of the user</param>
		/// <param name="itemID">The ID of the action item</param>
		[WebMethod( EnableSession = true )]
		public void CancelItem( long accountID, long itemID, bool archive )
		{
			openApiValidateSession( accountID );

			// Same as CompleteItem, except the action is Cancel.
			TaskComplete[] completes =
				new TaskComplete[]
					{
						new TaskComplete { DateComplete = DateTime.Now, CompleteAction = CompleteActionEnum.Cancel, MoveToRecycle = archive }
					};

			GlobalSettings.Logic.TaskLogic.CompleteTask( new long[] { itemID }, completes, false );
		}

		/// <summary>
		/// This freezes an action item.
		/// </summary>
		/// <param name="accountID">The ID of the user</param>
		/// <param name="itemID">The ID of the action item</param>
		[WebMethod( EnableSession = true )]
		public void FreezeItem( long accountID, long itemID )
		{
			openApiValidateSession( accountID );

			// Freezing sets no completion date and never moves the item to the recycle folder.
			TaskComplete[] completes =
				new TaskComplete[]
					{
						new TaskComplete { CompleteAction = CompleteActionEnum.Freeze, MoveToRecycle = false }
					};

			GlobalSettings.Logic.TaskLogic.CompleteTask( new long[] { itemID }, completes, false );
		}

		[WebMethod( EnableSession = true )]
		public void ReopenItem( long accountID, long itemID, long[] userIDs )
		{
			openApiValidateSession( accountID );

			// The task is reopened for the given users, and no mail is sent.
			GlobalSettings.Logic.TaskLogic.ReopenTask( itemID, null, null, SendMailEnum.DontSend, userIDs, false );
		}

		[WebMethod( EnableSession = true )]
		public void RejectItem( long accountID, long itemID )
		{
			openApiValidateSession( accountID );

			// The rejection is recorded without sending mail.
			GlobalSettings.Logic.TaskLogic.RejectTask( itemID, null, null, SendMailEnum.DontSend );
		}

		[WebMethod( EnableSession = true )]
		public void ForwardItem( long accountID, long itemID, long[] recipientIDs, bool keepUpdated )
		{
			openApiValidateSession( accountID );

			// The task is forwarded to the recipients without mail. keepUpdated is passed through
			// unchanged.
			GlobalSettings.Logic.TaskLogic.ForwardTask( itemID, null, null, recipientIDs, SendMailEnum.DontSend, keepUpdated );
		}

		[WebMethod( EnableSession = true )]
		public void ArchiveItem( long accountID, long itemID )
		{
			openApiValidateSession( accountID );

			// This has the same effect as the archive flag on CompleteItem, but without changing
			// the task's completion state.
			GlobalSettings.Logic.DocLogic.MoveToRecycle( new long[] { itemID } );
		}

		/// <summary>
		/// Get current state of the action item
		/// </summary>
		/// <param name="itemIDs">The ID of the action items</param>
		[WebMethod( EnableSession = true )]
		public ItemDetailsEx2[] GetItems( long accountID, long[] itemIDs )
		{
			openApiValidateSession( accountID );

			// Docs come from the cache. DocsToItemDetails then drops anything the caller cannot
			// view and anything that is not a task, so the result may be shorter than itemIDs.
			List<Doc> list = DocCache.GetDocs( itemIDs );

			return DocsToItemDetails( list );
		}

		[WebMethod( EnableSession = true )]
		public void StartItem( long accountID, long itemID, ItemDetailsEx details )
		{
			// Here validation runs before the transaction opens, so a rejected caller never starts
			// one.
			openApiValidateSession( accountID );

			using (ConnectionContext connection = ConnectionContext.Current)
			{
				connection.Open();
				connection.BeginTransaction( "StartItem" );

				try
				{
					// UpdateItemEx opens no transaction of its own. Its saves happen inside this
					// one, and a failure in StartItem below also undoes them.
					UpdateItemEx( accountID, itemID, details );

					// The Doc is read again after the update, so StartItem receives the merged
					// state.
					CDocDataSet ds = DataUtil.ConvertToClientDocDataSet( DocCache.GetDoc( itemID ) );
					GlobalSettings.Logic.DocLogic.StartItem( accountID, ds );

					connection.Commit();
				}
				catch
				{
					if (connection.InTransaction)
					{
						connection.Rollback();
					}

					throw;
				}
				finally
				{
					connection.Close();
				}
			}
		}

		#endregion

		#region IOpenApiSearch Members
		/// <summary>
		/// This function allows you to retrieve results for a previously defined filter.
		/// </summary>
		/// <param name="searchID"> This is the search ID of a previous defined filter. You define a filter at the UI and this webservice will run the filter on the server side and returns the results</param>
		[WebMethod( EnableSession = true )]
		public ItemDetailsEx2[] PerformExistingSearch( long accountID, long searchID )
		{
			openApiValidateSession( accountID );
			CDocDataSet[] cDocDataSets;
			// The saved search returns the IDs passed to DocCache. The data sets it also returns
			// are not used. The results pass through the same view and task filter as GetItems.
			List<Doc> list = DocCache.GetDocs( GlobalSettings.Logic.SearchLogic.PerformSearchHeavyFast( accountID, searchID, out cDocDataSets ) );
			return DocsToItemDetails( list );
		}

		#endregion

		#region Create Items Methods

		private TaskDetails CreateTaskDetails( ItemDetails details )
		{
			// Items created through this API are never drafts.
			return CreateTaskDetails( details, false );
		}

		private TaskDetails CreateTaskDetails( ItemDetails details, bool asDraft )
		{
			// The sender is always the validated account, never a value from the client. Every
			// task gets a new reference and lands in the root folder.
			return new TaskDetails
				{
					Subject = details.Subject,
					DescriptionHtml = details.Description,
					From = AccountId,
					ToRecipients = details.To,
					CcRecipients = details.CC,
					DateStart = details.StartDate,
					DatePlannedComplete = details.PlannedCompleteDate,
					Priority = details.Priority,
					SaveAsDraft = asDraft,
					Reference = GuidHelper.CreateReference( ),
					FolderID = ServerSetup.ROOT_FOLDER_ID, //default folder
					DocParentIDs = new long[0],		// Need to set these two, because otherwise after Client saves the task 
					ParentReferences = new string[0]// they will cause problems when reading back the task.
				};
		}

		private CustomFieldStruct[] CreateCustomFieldStruct( ItemDetailsEx details )
		{
			// The output has one entry per incoming field, in the same order. A data type not
			// listed in the switch leaves an entry with only FieldID set.
			CustomFieldStruct[] customFields = new CustomFieldStruct[details.Fields.Length];

			for (int i = 0; i < details.Fields.Length; i++)
			{
				CustomFieldStruct field = new CustomFieldStruct();

				field.FieldID = details.Fields[i].FieldID;
				FieldType fieldType = details.Fields[i].DataType;
				switch (fieldType)
				{
					case FieldType.Date:
						field.DateValue = details.Fields[i].DateValue;
						break;
					case FieldType.Float:
						field.FloatValue = details.Fields[i].FloatValue;
						break;
					case FieldType.Text:
						field.StringValue = details.Fields[i].TextValue;
						field.DisplayStringValue = details.Fields[i].TextValue;
						break;
					case FieldType.Bool:
						field.IntValue = details.Fields[i].IntValue;
						break;
					case FieldType.User:
						// User values are resolved like email addresses, and only the first
						// resolved user is kept. For example, ["a@x","b@x"] resolving to [7,9]
						// stores "7" plus the display name of principal 7.
						long[] userIDs = ResolveUserIDs( details.Fields[i].UserValues );
						if ( userIDs.Length == 0 )
						{
							break; // none resolved: the field stays empty
						}
						long userID = userIDs[0];
						string principalName = PrincipalCache.GetPrincipal( userID ).PrincipalName;
						field.StringValue = userID.ToString();
						field.DisplayStringValue = principalName;
						break;
					case FieldType.Lookup:
						// For lookups, IntValue holds the lookup value ID and the display text
						// comes from the lookup cache. StringValue is cleared on purpose.
						field.DisplayStringValue = LookupValueCache.GetLookupValue( details.Fields[i].IntValue ).Value;
						field.StringValue = null;
						field.IntValue = details.Fields[i].IntValue;
						break;
					case FieldType.MultiLookup:
						field.StringValue = details.Fields[i].TextValue;
						// TextValue holds comma-separated lookup IDs, which are stored as sent.
						// The display string is built from the matching lookup values.
						field.DisplayStringValue = GetMultiLookupDisplayString( details.Fields[i].TextValue );
						break;
				}

				customFields[i] = field;
			}

			return customFields;
		}

		private void AddAttachments( long itemID, AttachmentDetails[] attachments )
		{
			// A null array means there is nothing to attach. An empty array does nothing either.
			if (attachments == null)
				return;

			for (int i = 0; i < attachments.Length; i++)
			{
				// The wire AttachmentType is cast directly to the server enum, so the two must
				// share numeric values.
				GlobalSettings.Logic.DocLogic.AddAttachment( itemID, attachments[i].Name, (AttachmentTypeEnum)attachments[i].Type,
													attachments[i].Comments, attachments[i].Data,
													attachments[i].DisplayText, true, "", 0 );
			}
		}
		#endregion


		#region Start Items Methods

		private ItemDetailsEx2[] DocsToItemDetails( List<Doc> docs )
		{
			var list = new List<ItemDetailsEx2>( docs.Count );
			foreach (Doc item in docs)
			{
				// Only tasks the caller may view are converted. This filter also keeps
				// DocToItemDetails from throwing on non-task documents.
				if (item.CanViewDoc && item.DocType == DocTypeEnum.Task)
				{
					list.Add( DocToItemDetails( item ) );
				}
			}

			return list.ToArray();
		}

		private ItemDetailsEx2 DocToItemDetails( Doc doc )
		{
			ItemDetailsEx2 detailsEx = new ItemDetailsEx2();
			// The Doc is cast with as, so a non-task gives null. That case is rejected below with
			// an ArgumentException.
			Task task = doc as Task;
			detailsEx.DetailsEx = new ItemDetailsEx();
			detailsEx.DetailsEx.Details = new ItemDetails();

			if (task == null)
			{
				throw new ArgumentException( "Doc is not an action item." );
			}

			// Populate Details
			detailsEx.DetailsEx.Details.Subject = task.Subject;
			detailsEx.DetailsEx.Details.Description = task.DescriptionHtml;
			detailsEx.DetailsEx.Details.To = task.Recipients;
			detailsEx.DetailsEx.Details.CC = task.Viewers;
			detailsEx.DetailsEx.Details.StartDate = task.StartDate;
			detailsEx.DetailsEx.Details.PlannedCompleteDate = task.DueDate;
			detailsEx.DetailsEx.Details.Priority = task.Priority;

			// Populate DetailsEx
			detailsEx.DetailsEx.ParentIDs = ( task.ParentDocs == null ) ? new long[0] : task.ParentDocs.ConvertAll(
				x => x.EntityID )
				.ToArray();
			detailsEx.DetailsEx.TypeID = task.CustomTemplateID;
			// CreateFieldDetails returns null when the Doc has no template or the template is
			// missing. Fields can therefore still be null here.
			detailsEx.DetailsEx.Fields = ( ( task.DocCustomFields == null ) ? new FieldDetails[0] : CreateFieldDetails( doc ) );
			// Only Normal and Embedded attachments are returned; see CreateAttachmentDetails.
			detailsEx.DetailsEx.Attachments = ( task.Attachments == null ) ? new AttachmentDetails[0] : CreateAttachmentDetails( doc );

			// Populate the rest of ItemDetailsEx2
			detailsEx.ItemID = task.EntityID;
			detailsEx.From = task.From;
			detailsEx.Status = task.Status;
			// "Archived" means the item sits in the recycle folder, which is where CompleteItem
			// and ArchiveItem with archive set put it.
			detailsEx.Archived = task.IsInRecycleFolder;

			return detailsEx;
		}

		private FieldDetails[] CreateFieldDetails( Doc doc )
		{
			// A template ID of 0 means the item has no custom fields to report.
			if (doc.CustomTemplateID == 0)
				return null;

			List<FieldDetails> customfields = new List<FieldDetails>();

			Template template = TemplateCache.GetTemplate( doc.CustomTemplateID );

			if (template == null)
				return null;

			DocDataSet ds = doc.Data;


			foreach (TemplateField tField in template.Fields)
			{
				// Fields used for recipients or viewers are stored under principal 0, meaning
				// shared. All other fields are stored per account, under the current AccountId.
				long principalId = ( tField.Usage == FieldUsageEnum.Recipients || tField.Usage == FieldUsageEnum.Viewers ) ? 0 : AccountId;
				DocDataSet.ABCustomFieldsRow row = ds.ABCustomFields.FindByDocIDFieldIDPrincipalID( doc.EntityID, tField.FieldID, principalId );

				bool isEnabled = tField.Enabled;
				bool hasValue = row != null;
				Field field = FieldCache.GetField( tField.FieldID );

				// A row alone does not count as a value. Each type has its own empty marker: a
				// null date, float.MinValue, a Bool IntValue of 0, or an empty string. For
				// example, a Bool field stored as 0 is left out.
				if (hasValue)
				{
					switch (field.DataType)
					{
						case FieldDataTypeEnum.Lookup:
							hasValue = !row.IsIntValueNull();
							break;

						case FieldDataTypeEnum.Date:
							hasValue = !row.IsDateValueNull() && !Entity.IsNullDate( row.DateValue );
							break;

						case FieldDataTypeEnum.Float:
							hasValue = !row.IsFloatValueNull() && row.FloatValue != float.MinValue;
							break;

						case FieldDataTypeEnum.Bool:
							hasValue = !row.IsIntValueNull() && row.IntValue != 0;
							break;

						case FieldDataTypeEnum.MultiLookup:
						case FieldDataTypeEnum.Text:
						case FieldDataTypeEnum.User:
							hasValue = !row.IsStringValueNull() && !row.StringValue.Equals( string.Empty );
							break;
					}
				}

				// we only send back this field to the API client if it is NOT disabled and it is NOT empty
				if (isEnabled && hasValue)
				{
					FieldDetails newCustomField = new FieldDetails();
					newCustomField.FieldID = tField.FieldID;
					// The server data type is cast straight to the wire FieldType, so the two
					// enums must share numeric values.
					newCustomField.DataType = (FieldType)field.DataType;
					switch (field.DataType)
					{
						case FieldDataTypeEnum.Lookup:
							newCustomField.IntValue = row.IntValue;
							break;

						case FieldDataTypeEnum.Date:
							newCustomField.DateValue = row.DateValue;
							break;

						case FieldDataTypeEnum.Float:
							newCustomField.FloatValue = row.FloatValue;
							break;

						case FieldDataTypeEnum.Bool:
							newCustomField.LookupValues = new FieldDetails[1];
							newCustomField.LookupValues[0].FieldID = row.FieldID;
							newCustomField.LookupValues[0].DataType = FieldType.Text;
							newCustomField.TextValue = DocHelper.TranslateLookupValue( field, row.IntValue );
							break;

						case FieldDataTypeEnum.MultiLookup:
							// Multi-lookup rows store lookup IDs as comma-separated text, for
							// example "3,8".
							string[] multipleLookups = row.StringValue.Split( ',' );
							newCustomField.LookupValues = new FieldDetails[multipleLookups.Length];
							for (int k = 0; k < multipleLookups.Length; k++)
							{
								newCustomField.LookupValues[k].FieldID = long.Parse( multipleLookups[k] );
								newCustomField.LookupValues[k].DataType = FieldType.Float;
								newCustomField.LookupValues[k].TextValue = DocHelper.TranslateLookupValue( field, newCustomField.LookupValues[k].FieldID );
							}
							break;

						case FieldDataTypeEnum.Text:
							newCustomField.TextValue = row.StringValue;
							break;

						case FieldDataTypeEnum.User:
							// User rows store principal IDs as comma-separated text. Each ID is
							// parsed and mapped to its principal's name.
							string[] users = row.StringValue.Split( ',' );
							newCustomField.UserValues = new string[users.Length];
							newCustomField.LookupValues = new FieldDetails[users.Length];
							for (int k = 0; k < users.Length; k++)
							{
								Principal principal = PrincipalCache.GetPrincipal( long.Parse( users[k] ) );
								newCustomField.LookupValues[k].DataType = FieldType.Text;
								newCustomField.UserValues[k] = principal.PrincipalName;
							}
							break;
					}
					customfields.Add( newCustomField );
				}
			}
			return customfields.ToArray();
		}

		private AttachmentDetails[] CreateAttachmentDetails( Doc doc )
		{
			if (doc.Attachments == null)
				return null;

			List<AttachmentDetails> attachments = new List<AttachmentDetails>();
			foreach (Attachment attach in doc.Attachments)
			{
				// The SelraNia WebClient does not support attached tasks or emails.
				// So, their ID shall not be retrieved to avoid problems due to mismatching schema versions.
				if (attach.AttachType == AttachmentTypeEnum.Normal || attach.AttachType == AttachmentTypeEnum.Embedded)
				{
					AttachmentDetails t = new AttachmentDetails();
					t.Name = attach.Name;
					t.Type = (AttachmentType)attach.AttachType;
					// Each attachment's bytes are fetched separately, so an item with many
					// attachments makes one data call per attachment.
					t.Data = GlobalSettings.Logic.DocLogic.GetAttachmentData( attach.EntityID );
					attachments.Add( t );
				}
			}
			return attachments.ToArray();
		}
		#endregion

		#region Update Items Methods
		private string[] LongArrayToStringArray( long[] values )
		{
			// Each long is converted to its invariant digit string, for example 42 becomes "42".
			return Array.ConvertAll<long, string>( values, LongToString );
		}

		private string LongToString( long value )
		{
			return value.ToString();
		}

		private long[] CsvToLongArray( string value )
		{
			// Splitting on commas keeps empty segments. Input like "1,,2" therefore reaches
			// long.Parse with an empty string and throws FormatException.
			return StringArrayToLongArray( value.Split( new char[] { ',' } ) );
		}

		private long[] StringArrayToLongArray( string[] values )
		{
			return Array.ConvertAll<string, long>( values, StringToLong );
		}

		private long StringToLong( string value )
		{
			return long.Parse( value );
		}

		private long ReadItemID( DocDataSet ds )
		{
			// A null data set or one with no document rows gives 0 instead of throwing.
			if (ds != null && ds.ABDocs.Count > 0)
			{
				return ds.ABDocs[0].DocID;
			}
			return 0;
		}

		private bool ArrayCompare( long[] array1, long[] array2 )
		{
			bool result = false;

			if ( ( array1 == null && array2 == null ) || ( ( array1.Length == 0 && array2.Length == 0 ) ) )
			{
				return true;
			}

			if ( ( array1 == null || array2 == null ) || ( array1.Length == 0 || array2.Length == 0 ) )
			{
				return false;
			}

			// Arrays of different lengths stay false. Otherwise each element of array1 must appear
			// somewhere in array2, so order is ignored and duplicates are not counted: [1,1,2]
			// against [1,2,2] is true.
			if (array1.Length == array2.Length)
			{
				foreach (long i in array1)
				{
					result = false;
					foreach (long j in array2)
					{
						if (i == j)
						{
							result = true;
							break;
						}
					}

					if (!result)
					{
						break;
					}
				}
			}

			return result;
		}

		private OptionsFlags GetDefaultTaskFlags()
		{
			// New tasks send mail and add their recipients as viewers.
			return OptionsFlags.SendMail | OptionsFlags.SetRecipientsAsViewers;
		}

		private void MergeItemDetails( ref CDocDataSet ds, Doc doc, ItemDetails details )
		{
			// The cast requires the Doc to be a task; a non-task throws InvalidCastException.
			Task task = (Task)doc;
			// Each scalar is written only when it differs from the stored task. Unchanged columns
			// keep their accepted state and are not sent as edits.
			if ( string.Compare( details.Description, task.DescriptionHtml ) != 0 )
			{
				// set new ItemDescription
				ds.Docs[0].DescriptionHTML = details.Description;
			}

			if ( details.PlannedCompleteDate != task.DueDate )
			{
				// set new date
				ds.Docs[0].DueDate = details.PlannedCompleteDate;
			}

			if ( !details.Priority.Equals( task.Priority ) )
			{
				// The data set stores priority as an int, so the enum is cast.
				ds.Docs[0].Priority = (int)details.Priority;
			}

			if ( details.StartDate != task.StartDate )
			{
				// set new date
				ds.Docs[0].StartDate = details.StartDate;
			}

			if ( string.Compare( details.Subject, task.Subject ) != 0 )
			{
				// set new subject
				ds.Docs[0].Subject = details.Subject;
			}

			//Check To Principals
			if ( !ArrayCompare( details.To, task.Recipients ) )
			{
				// The recipient lists are compared as sets. The first pass removes rights for
				// dropped principals; the second adds rights for new ones.
				bool found = false;
				//deleted rows
				foreach ( long recipient in task.Recipients )
				{
					found = false;
					foreach ( long detailTo in details.To )
					{
						if ( recipient == detailTo )
						{
							found = true;
							break;
						}
					}
					if ( !found )
					{
						//delete from rights
						CDocDataSet.RightsRow right = ds.Rights.FindByPrincipalIDRight( recipient, (int)RightsEnum.Recipients );
						if ( right != null && right.RowState != DataRowState.Deleted )
						{
							right.Delete();
						}
					}
				}

				//added rows
				foreach ( long detailTo in details.To )
				{
					found = false;
					foreach ( long recipient in task.Recipients )
					{
						if ( detailTo == recipient )
						{
							found = true;
							break;
						}
					}
					if ( !found )
					{
						//Add
						CDocDataSet.UsersRow row = ds.Users.NewUsersRow();
						// The new user row carries only the principal ID and placeholder text. The
						// server is expected to fill in the real user data.
						row.PrincipalID = detailTo;
						row.PrincipalName = "";
						row.TStamp = 1;
						row.PrincipalName = "";
						row.PrincipalType = (int)PrincipalType.User;
						row.JobTitle = "";
						row.Department = "";

						// A freshly created row is never in the Added state, so the real test is
						// whether the data set already holds a user row for this principal. This
						// prevents a duplicate-key error on Users.
						if (row.RowState != DataRowState.Added && ds.Users.FindByPrincipalID( detailTo ) == null)
						{
							ds.Users.AddUsersRow( row );
						}

						// Each new recipient also gets a Recipients right linked to its user row,
						// with status Awake.
						CDocDataSet.RightsRow right = ds.Rights.NewRightsRow();
						right.UsersRow = row;
						right.Right = (int)RightsEnum.Recipients;
						right.UserStatus = (int)UserStatusEnum.Awake;
						right.SortIndex = 0;
						// The right row was just created, so it is always added.
						if (right.RowState != DataRowState.Added)
						{
							ds.Rights.AddRightsRow( right );
						}
					}
				}
			}

			//Check CC Recipients
			if ( !ArrayCompare( details.CC, task.Viewers ) )
			{
				// Same two-pass sync as for To, but against Viewers rights. New viewers get status
				// IamViewer.
				bool found = false;
				//deleted rows
				foreach ( long viewer in task.Viewers )
				{
					found = false;
					foreach ( long detailCC in details.CC )
					{
						if ( viewer == detailCC )
						{
							found = true;
						}
					}
					if ( !found )
					{
						//delete from rights
						CDocDataSet.RightsRow right = ds.Rights.FindByPrincipalIDRight( viewer, (int)RightsEnum.Viewers );
						if ( right.RowState != DataRowState.Deleted )
						{
							right.Delete();
						}
					}
				}

				//added rows
				foreach ( long detailCC in details.CC )
				{
					found = false;
					foreach ( long viewer in task.Viewers )
					{
						if ( detailCC == viewer )
						{
							found = true;
							break;
						}
					}
					if ( !found )
					{
						//Add
						CDocDataSet.UsersRow row = ds.Users.NewUsersRow();
						row.PrincipalID = detailCC;
						row.PrincipalName = "";
						row.TStamp = 1;
						row.PrincipalName = "";
						row.PrincipalType = (int)PrincipalType.User;
						row.JobTitle = "";
						row.Department = "";

						// Adds the user row only if none exists for this principal. A principal
						// that is both recipient and viewer may already have one.
						if (row.RowState != DataRowState.Added && ds.Users.FindByPrincipalID( detailCC ) == null)
						{
							ds.Users.AddUsersRow( row );
						}

						CDocDataSet.RightsRow right = ds.Rights.NewRightsRow();
						right.UsersRow = row;
						right.Right = (int)RightsEnum.Viewers;
						right.UserStatus = (int)UserStatusEnum.IamViewer;
						right.SortIndex = 0;
						if (right.RowState != DataRowState.Added)
						{
							ds.Rights.AddRightsRow( right );
						}
					}
				}
			}
		}

		private void MergeItemDetailsEx( ref CDocDataSet ds, Doc doc, ItemDetailsEx details, long accountId )
		{
			// The cast requires a task. custom fields are read from the stored Task, while edits
			// go into the data set.
			Task task = (Task)doc;

			//Check Fields
			if ( details.Fields.Length != 0 || task.DocCustomFields.Count != 0 )
			{
				bool updated = false;
				List<long> oldFieldsIDs = GetFieldsIDs( task.DocCustomFields );

				//Search and copy/add custom fields
				foreach ( long newFieldId in GetFieldsIDs( details.Fields ) )
				{
					foreach ( long oldFieldId in oldFieldsIDs )
					{
						if ( newFieldId == oldFieldId )
						{
							//Update
							FieldDetails field = GetFieldDetails( newFieldId, details.Fields );

							// The row is looked up under principal 0 first, then under the current
							// AccountId. This matches how CreateFieldDetails stores shared and
							// per-account fields.
							CDocDataSet.CustomFieldsRow row = ds.CustomFields.FindByDocIDFieldIDPrincipalID( ds.Docs[0].DocID, oldFieldId, 0 )
								?? ds.CustomFields.FindByDocIDFieldIDPrincipalID( ds.Docs[0].DocID, oldFieldId, AccountId );
							// The comparison uses the data type stored in the row, not the type
							// the client sent.
							switch ( (FieldType)row.FieldDataType )
							{
								case FieldType.Bool:
									if ( !row.IsIntValueNull() && row.IntValue != field.IntValue )
									{
										updated = true;
									}
									break;
								case FieldType.Date:
									if ( !row.IsDateValueNull() && row.DateValue != field.DateValue )
									{
										updated = true;
									}
									break;
								case FieldType.Float:
									if ( !row.IsFloatValueNull() && row.FloatValue != field.FloatValue )
									{
										updated = true;
									}
									break;
								case FieldType.Text:
									if ( row.IsStringValueNull() || !row.StringValue.Equals( field.TextValue ) )
									{
										updated = true;
									}
									break;
								case FieldType.MultiLookup:
									if ( row.IsStringValueNull() || !row.StringValue.Equals( field.TextValue ) )
									{
										updated = true;
									}
									break;
								case FieldType.User:
									if ( row.IsStringValueNull() || !row.StringValue.Equals( field.TextValue ) )
									{
										updated = true;
									}
									break;
							}

							if ( updated )
							{
								// Once a difference is found, the row takes its key, type and
								// value from the client's field.
								row.DocID = ds.Docs[0].DocID;
								row.FieldID = field.FieldID;
								row.FieldDataType = (int)field.DataType;
								switch ( field.DataType )
								{
									case FieldType.Bool:
										row.IntValue = field.IntValue;
										break;
									case FieldType.Date:
										row.DateValue = field.DateValue;
										break;
									case FieldType.Float:
										row.FloatValue = field.FloatValue;
										break;
									case FieldType.Text:
										row.StringValue = field.TextValue;
										break;
									case FieldType.MultiLookup:
										// Multi-lookup rows are rebuilt as comma-joined IDs from
										// LookupValues. For example, IDs 3 and 8 give "3,8".
										StringBuilder builder = new StringBuilder();
										for ( int i = 0; i < field.LookupValues.Length; i++ )
										{
											if ( i != ( field.LookupValues.Length - 1 ) )
											{
												builder.Append( field.LookupValues[i].FieldID + "," );
											}
											else
											{
												builder.Append( field.LookupValues[i].FieldID );
											}
										}
										row.StringValue = builder.ToString();
										break;
									case FieldType.User:
										// User rows are rebuilt by joining UserValues with commas,
										// with no trailing comma.
										builder = new StringBuilder();
										for ( int i = 0; i < field.UserValues.Length; i++ )
										{
											if ( i != ( field.UserValues.Length - 1 ) )
											{
												builder.Append( field.UserValues[i] + "," );
											}
											else
											{
												builder.Append( field.UserValues[i] );
											}
										}
										row.StringValue = builder.ToString();
										break;
								}
							}
						} // end if
					} // end foreach
				} // end foreach
			} // end if
		}

		private void MergeAttachmentDetails( ref CDocDataSet cDocds, Doc itemDoc, ItemDetailsEx details, long accountId )
		{
			DocLogic docLogic = GlobalSettings.Logic.DocLogic;
			// Stored attachments are matched to sent ones by byte length alone. Each stored
			// attachment's data is loaded once to learn its length.
			long[] attachmentLengths = new long[cDocds.Attachments.Rows.Count];

			//retrive attachments in DocDataset and get their lengths, In order to know if there has been a change in lentgh
			for (int i = 0; i < cDocds.Attachments.Rows.Count; i++)
			{
				long attachID = ( (CDocDataSet.AttachmentsRow)cDocds.Attachments.Rows[i] ).AttachID;
				attachmentLengths[i] = docLogic.GetAttachmentData( attachID ).Length;
			}

			AttachmentDetails[] attachmentsToUpdate = details.Attachments;
			// This takes all current attachment rows, so they can be deleted by position.
			DataRow[] deletedOnes = cDocds.Attachments.Select( );
			bool found = false;

			// Sending no attachments deletes every stored attachment.
			if ( details.Attachments == null || details.Attachments.Length == 0 )
			{
				for ( int i = 0; i < deletedOnes.Length; i++ )
				{
					deletedOnes[i].Delete( );
				}
				return;
			}

			//look in Cdocds for attachments that are not in details and delete them
			for ( int i = 0; i < attachmentLengths.Length; i++ )
			{
				// A stored attachment is kept if any sent attachment has the same length. For
				// example, stored lengths [100,250] and sent [250,40] delete the 100-byte row and
				// add the 40-byte attachment.
				found = false;
				for ( int j = 0; j < attachmentsToUpdate.Length; j++ )
				{
					if ( attachmentLengths[i] == attachmentsToUpdate[j].Data.Length )
					{
						found = true;
						break;
					}
				}
				if ( !found ) { deletedOnes[i].Delete( ); }
			}

			// look in details for same attachments, if not add it to cDocds 
			for ( int i = 0; i < attachmentsToUpdate.Length; i++ )
			{
				found = false;
				for ( int j = 0; j < attachmentLengths.Length; j++ )
				{
					if (attachmentsToUpdate[i].Data.Length == attachmentLengths[j])
					{
						found = true;
						break;
					}
				}

				if ( !found )
				{
					// A sent attachment with no stored match of equal length becomes a new row
					// with name, type, data and notes.
					CDocDataSet.AttachmentsRow newRow = cDocds.Attachments.NewAttachmentsRow( );

					newRow.Name = attachmentsToUpdate[i].Name;
					newRow.AttachType = (int)attachmentsToUpdate[i].Type;
					newRow.BinaryData = attachmentsToUpdate[i].Data;
					newRow.Notes = attachmentsToUpdate[i].Comments;

					cDocds.Attachments.AddAttachmentsRow( newRow );
				}
			}

		}

		private bool FieldsCompare( FieldDetails[] newFields, DocCustomFieldCollection oldFields, CDocDataSet ds )
		{
			if ( ( newFields == null && oldFields == null ) || ( ( newFields.Length == 0 && oldFields.Count == 0 ) ) )
			{
				return true;
			}

			if ( ( newFields == null || oldFields == null ) || ( ( newFields.Length == 0 || oldFields.Count == 0 ) ) )
			{
				return false;
			}
			bool result = false;
			// The sets must have equal size. Each new field must then match some old field in
			// type, date, ID, float, int and text, and user or multi-lookup values are also
			// compared as lists.
			if ( newFields.Length == oldFields.Count )
			{
				//search in new
				foreach ( FieldDetails newfield in newFields )
				{
					result = false;
					//search in old
					foreach ( DocCustomField oldField in oldFields )
					{
						Field field = FieldCache.GetField( oldField.FieldID );

						if ( ( (int)newfield.DataType == (int)field.DataType ) &&
							 ( newfield.DateValue == oldField.DateValue ) &&
							 ( newfield.FieldID == oldField.FieldID ) &&
							 ( newfield.FloatValue == oldField.FloatValue ) &&
							 ( newfield.IntValue == oldField.IntValue ) &&
							 ( newfield.TextValue == oldField.StringValue ) )
						{
							if ( field.DataType != FieldDataTypeEnum.MultiLookup && field.DataType != FieldDataTypeEnum.User )
							{
								result = true;
								break;
							}
							else
							{
								if ( field.DataType == FieldDataTypeEnum.User )
								{
									string[] strtmp = oldField.StringValue.Split( ',' );
									if ( ArrayStringCompare( strtmp, newfield.UserValues ) )
									{
										result = true;
										break;
									}
								}
								else
								{
									if ( field.DataType == FieldDataTypeEnum.MultiLookup )
									{
										string[] strtmp = oldField.StringValue.Split( ',' );
										if ( ArrayStringCompare( strtmp, newfield.UserValues ) )
										{
											result = true;
											break;
										}
									}
								}
							}
						}
					}
					//one value is false
					if ( !result )
					{
						break;
					}
				}
			}

			return result;
		}

		private bool FieldsCompare( FieldDetails[] newFields, FieldDetails[] oldFields )
		{
			if ( ( newFields == null && oldFields == null ) || ( ( newFields.Length == 0 && oldFields.Length == 0 ) ) )
			{
				return true;
			}

			if ( ( newFields == null || oldFields == null ) || ( ( newFields.Length == 0 || oldFields.Length == 0 ) ) )
			{
				return false;
			}
			bool result = false;
			// Each new field must find an old field with equal scalars, equal user lists and,
			// recursively, equal lookup lists. Order between fields is ignored.
			if ( newFields.Length == oldFields.Length )
			{
				//search in new
				foreach ( FieldDetails newField in newFields )
				{
					result = false;
					//search in old
					foreach ( FieldDetails oldField in oldFields )
					{
						if ( ( newField.DataType == oldField.DataType ) &&
							 ( newField.DateValue == oldField.DateValue ) &&
							 ( newField.FieldID == oldField.FieldID ) &&
							 ( newField.FloatValue == oldField.FloatValue ) &&
							 ( newField.IntValue == oldField.IntValue ) &&
							 ( newField.TextValue == oldField.TextValue ) &&
							 ( ArrayStringCompare( newField.UserValues, oldField.UserValues ) ) &&
							 ( FieldsCompare( newField.LookupValues, oldField.LookupValues ) ) )
						{
							result = true;
							break;
						}
					}
					//one value is false
					if ( !result )
					{
						break;
					}
				}
			}

			return result;
		}

		private bool ArrayStringCompare( string[] strings1, string[] strings2 )
		{
			// Two nulls are equal, and exactly one null is unequal.
			if ( strings1 == null && strings2 == null )
			{
				return true;
			}

			if ( ( strings1 == null && strings2 != null ) || ( strings1 != null && strings2 == null ) )
			{
				return false;
			}

			bool result = false;

			// Equal length plus every string of strings1 appearing in strings2 gives true. Order
			// is ignored: ["a","b"] equals ["b","a"].
			if ( strings1.Length == strings2.Length )
			{
				foreach ( string s in strings1 )
				{
					result = false;
					foreach ( string s1 in strings2 )
					{
						if ( s == s1 )
						{
							result = true;
							break;
						}
					}

					if ( !result )
					{
						break;
					}
				}
			}

			return result;
		}

		private List<long> GetFieldsIDs( DocCustomFieldCollection fieldScollection )
		{
			List<long> IDs = new List<long>();

			// Field IDs are collected in collection order, and duplicates are kept.
			foreach ( DocCustomField field in fieldScollection )
			{
				IDs.Add( field.FieldID );
			}

			return IDs;
		}

		private List<long> GetFieldsIDs( FieldDetails[] fieldScollection )
		{
			List<long> IDs = new List<long>();

			// Same as the overload above, for client field arrays.
			foreach ( FieldDetails field in fieldScollection )
			{
				IDs.Add( field.FieldID );
			}

			return IDs;
		}

		private DocDataSet UpdateParentsIds( long childId, long[] parentIds, DocLogic docLogic )
		{
			DocDataSet ds = new DocDataSet();

			// Each parent is linked in turn. The returned data set is the one from the last call,
			// or an empty DocDataSet when parentIds is empty.
			foreach ( long parentId in parentIds )
			{
				ds = docLogic.AddToParent( parentId, childId, false, false ).Data;
			}

			return ds;
		}

		private FieldDetails GetFieldDetails( long fieldId, FieldDetails[] fieldDetails )
		{
			FieldDetails ret = new FieldDetails();

			// The loop does not stop at the first match, so the last field with that ID wins. With
			// no match, a default FieldDetails is returned.
			foreach ( FieldDetails fd in fieldDetails )
			{
				if ( fd.FieldID == fieldId )
				{
					ret = fd;
				}
			}

			return ret;
		}
		#endregion
		private void AddDefaultAttachments( long itemID, long templateID )
		{
			Template template = TemplateCache.GetTemplate( templateID );

			// A missing template, or one without attachments, adds nothing.
			if ( template == null || template.Attachments == null || template.Attachments.Count == 0 )
			{
				return;
			}

			List<AttachmentDetails> attachments = new List<AttachmentDetails>();

			foreach ( Attachment item in template.Attachments )
			{
				AttachmentDetails att = new AttachmentDetails();

				att.Name = item.Name;
				att.Comments = item.Notes;
				att.Type = (AttachmentType)item.AttachType;
				// Only embedded attachments carry their bytes. Other types are passed on with null
				// data.
				att.Data = ( att.Type == AttachmentType.Embedded ) ? GlobalSettings.Logic.DocLogic.GetAttachmentData( item.EntityID ) : null;

				attachments.Add( att );
			}

			AttachmentDetails[] realattachments = attachments.ToArray(); 
			if ( realattachments != null && realattachments.Length > 0 )
			{
				AddAttachments( itemID, realattachments );
			}
		}

		private void HandleNullDetailsProperties( ref ItemDetailsEx details )
		{
			// The base details are normalised first. Afterwards every array on the request is
			// non-null, so later Length checks and loops need no null guards.
			HandleNullDetailsProperties( ref details.Details );

			if ( details.Fields == null )
			{
				details.Fields = new FieldDetails[0];
			}

			if ( details.ParentIDs == null )
			{
				details.ParentIDs = new long[0];
			}

			if ( details.Attachments == null )
			{
				details.Attachments = new AttachmentDetails[0];
			}
		}

		private void HandleNullDetailsProperties( ref ItemDetails details )
		{
			// Null To or CC becomes an empty array, so recipient comparisons and loops can iterate
			// safely.
			if ( details.CC == null )
			{
				details.CC = new long[0];
			}

			if ( details.To == null )
			{
				details.To = new long[0];
			}
		}

		private string GetMultiLookupDisplayString( string textValue )
		{
			// The text is taken as comma-separated lookup IDs, each parsed with int.Parse. For
			// example, "3,8" becomes the values of lookups 3 and 8 joined with a comma.
			// Non-numeric parts throw FormatException.
			string[] lookupIDs = textValue.Split( ',' );
			string[] newValues = new string[lookupIDs.Length];
			string value = string.Empty;

			for ( int i = 0; i < lookupIDs.Length; i++ )
			{
				newValues[i] = LookupValueCache.GetLookupValue( int.Parse( lookupIDs[i] ) ).Value;
			}

			for ( int i = 0; i < newValues.Length; i++ )
			{
				if ( i != newValues.Length - 1 )
				{
					value += newValues[i] + ",";
				}
				else
				{
					value += newValues[i];
				}
			}

			return value;
		}

		[WebMethod( EnableSession = true )]
		public long GetAccountID( string userName )
		{
			// The name is resolved only after the caller's session has been validated for no
			// particular account.
			openApiValidateSession( 0 );
			return PrincipalLogic.GetAccountIDByName( userName );
		}

		private CommonSessionInfo openApiValidateSession( long accountID )
		{
			CommonSessionInfo commonSession = null;
			// In anonymous mode no credentials are checked. A session is built directly from the
			// given account ID and placed on the thread.
			if (ConfigReader.GetValue( "AnonymousMode", false ))
			{
				commonSession = new CommonSessionInfo( accountID, accountID, false, new Version("6.8.0.0"));
				CommonSessionInfo.SetThreadSession( commonSession);
			}
			else
			{
				// Outside anonymous mode, the inherited ValidateSession decides. Only a non-null
				// result supplies the returned CommonSessionInfo.
				SessionInfo session = ValidateSession( accountID, true );
				// the client can provide UserID from account UserDeps. This user still
				// uses the seat of the Account PrincipalID that is actually logged on. That's
				// why we provide the AccountID for the ValidateSession method

				if (session != null)
				{
					commonSession = session.CommonInfo;
				}
			}
			return commonSession;
		}

		[WebMethod( EnableSession = true )]
		public string SynchronizeWithActiveDirectory()
		{
			// Unlike the other methods, this one requires an admin session.
			ValidateAdminSession( true );
			UsersLogic.SyncAllUsersAndGroupsWithActiveDirectory( true );
			return "ok";
		}

		[WebMethod( EnableSession = true )]
		public string SynchronizeOrganizationalStructure()
		{
			// This runs the same admin check and the same user and group synchronisation as
			// SynchronizeWithActiveDirectory.
			ValidateAdminSession( true );
			UsersLogic.SyncAllUsersAndGroupsWithActiveDirectory( true );
			return "ok";
		}
	}
}

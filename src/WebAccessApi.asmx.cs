/*
 * Serves web clients with item lists and grid cells drawn from searches. Item lists come from
 * running a stored search by ID, a supplied CSearchDataSet, or a default from
 * CreateMultiDocSearch, then mapping each found entity ID to a GridItemDetails. Grid cells come
 * from loading the docs for a set of IDs and letting a ReportBuilder lay out the requested fields,
 * ordered by ID or in the given order. Attachment, sub-item and HTML preview calls pass through to
 * the web logic. Each operation checks the session outside its try; later failures go to
 * HandleAPIException, and the operation then returns null or what it has built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Web.Services;
using SelraNia.Common;
using SelraNia.Common.API;
using SelraNia.Common.ClientDataSets;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.ReportService;
using SelraNia.Common.Search;
using SelraNia.Common.Types;
using SelraNia.Server.Data;

namespace SelraNia.Server.WebApp
{
	/// <summary>
	/// Provides a Web access user API for all kind of web client applications (WebUI folder outlook plug-in, etc).
	/// </summary>
	[WebService(Namespace = "http://selrania.com/webservices/")]
	[ToolboxItem(false)]
	public class WebAccessApi : BaseAPI, IGridService
	{
		#region Constructors

		//ID of the search that returns items for the core applications user tab
		private const long userItemsSearchID = 1;
		#endregion


		#region Public methods - search
		

		/// <summary>
		/// Returns an array of all the account items that are meetings or tasks.
		/// </summary>
		/// <param name="accountID">ID of the account which search and must have rights on displayed tasks/meetings.</param>
		/// <returns></returns>
		[WebMethod(EnableSession = true)]
		public GridItemDetails[] GetUserItems(long accountID)
		{
			// ValidateSession runs outside the try, so anything it throws reaches the caller
			// instead of HandleAPIException.
			ValidateSession(accountID);

			try
			{
				// Builds the default search for items the account may view under the root folder.
				// It then hands that search to the CSearchDataSet overload, which validates the
				// session a second time.
				CSearchDataSet search = CreateMultiDocSearch(accountID);

				return GetUserItems(accountID, search);
			}
			catch (Exception ex)
			{
				HandleAPIException(ex, "WebAccessApi/GetUserItems");
			}

			// Reached only when an exception was passed to HandleAPIException and that call
			// returned.
			return null;
		}

		/// <summary>
		/// Returns an array of all the account items that are meetings or tasks.
		/// </summary>
		/// <param name="accountID">ID of the account which search and must have rights on displayed tasks/meetings.</param>
		/// <param name="deleted">True - return deleted items,false - return not deleted items</param>
		/// <returns></returns>
		[WebMethod(EnableSession = true, MessageName = "GetUserItemsByDeletedState")]
		public GridItemDetails[] GetUserItems(long accountID, bool deleted)
		{
			ValidateSession(accountID);

			try
			{
				CSearchDataSet search = CreateMultiDocSearch(accountID);
				// The search is changed in place to carry the deleted-state criterion before it
				// runs.
				AddDeletedDocsCriteria(ref search, deleted);

				return GetUserItems(accountID, search);
			}
			catch (Exception ex)
			{
				HandleAPIException(ex, "WebAccessApi/GetUserItems");
			}

			return null;
		}

		/// <summary>
		/// Returns an array of all the items that are associated with the given searchID
		/// </summary>
		/// <param name="accountID">ID of the account which search and must have rights on displayed tasks/meetings.</param>
		/// <param name="searchID">ID of user's search.</param>
		/// <returns></returns>
		[WebMethod(EnableSession = true, MessageName = "GetUserItemsBySearchID")]
		public GridItemDetails[] GetUserItems(long accountID, long searchID)
		{
			ValidateSession(accountID);

			// The list is created before the try for two reasons. A failure part way through still
			// returns the items gathered so far, and a search with no results returns an empty
			// array rather than null.
			var gridItems = new List<GridItemDetails>();

			try
			{
				EntityIDDataSet ids = GlobalSettings.Logic.SearchLogic.PerformSearch(accountID, searchID);

				// A null result and an empty ID table both skip the loop.
				if (ids != null) if (ids.IDS.Count > 0)
				{
					foreach (EntityIDDataSet.IDSRow id in ids.IDS)
					{
						// One details lookup is made per found ID for the requesting account, and
						// results keep the search's row order.
						GridItemDetails grid = WebAccessCommands.GetGridItemDetails(id.EntityID, accountID);
						gridItems.Add(grid);
					}
				}
			}
			catch (Exception ex)
			{
				HandleAPIException(ex, "WebAccessApi/GetUserItems");
			}

			return gridItems.ToArray();
		}

		/// <summary>
		/// Returns an array of all the items based on the given search dataset parameter
		/// </summary>
		/// <param name="accountID">ID of the account which search and must have rights on displayed tasks/meetings.</param>
		/// <param name="search">Search parameters.</param>
		/// <returns></returns>
		[WebMethod(EnableSession = true, MessageName = "GetUserItemsBySearch")]
		public GridItemDetails[] GetUserItems(long accountID, CSearchDataSet search)
		{
			ValidateSession(accountID);

			var gridItems = new List<GridItemDetails>();

			try
			{
				// Follows the same flow as the search-ID overload, except that the search
				// definition comes from the caller instead of being loaded by ID.
				EntityIDDataSet ids = GlobalSettings.Logic.SearchLogic.PerformSearch(accountID, search);

				if (ids != null) if (ids.IDS.Count > 0)
				{
					foreach (EntityIDDataSet.IDSRow id in ids.IDS)
					{
						GridItemDetails grid = WebAccessCommands.GetGridItemDetails(id.EntityID, accountID);
						gridItems.Add(grid);
					}
				}
			}
			catch (Exception ex)
			{
				HandleAPIException(ex, "WebAccessApi/GetUserItems");
			}

			return gridItems.ToArray();
		}
		#endregion

		#region Public methods - grid

		/// <summary>
		/// GetGridCells returns an array of the specified fields for the given array of itemIDs
		/// </summary>
		/// <param name="accountID">ID of the account for which we ask informations.</param>
		/// <param name="itemIDs">Array of IDs of items for which we ask cells.</param>
		/// <param name="fields">Fields asked.</param>
		/// <returns>Fields asked for itemIDs.</returns>
		[WebMethod(EnableSession = true)]
		public ReportCell[][] GetGridCells(long accountID, long[] itemIDs, ReportDataSet fields)
		{
			ValidateSession(accountID);

			ReportCell[][] cells = null;

			// Missing or empty IDs or fields return null without building a report.
			if ((itemIDs == null) || (itemIDs.Length == 0) || (fields == null) || (fields.ReportFields.Count == 0))
			{
				return cells;
			}


			try
			{
				// The three-argument form orders the rows by ascending item ID.
				cells = CreateReportCells(accountID, itemIDs, fields);
			}
			catch (Exception ex)
			{
				HandleAPIException(ex, "WebAccessApi/GetGridCells");
			}

			return cells;
		}

		/// <summary>
		/// GetGridCellsUnSorted returns an array of the specified fields for the given array of itemIDs in the order supplied
		/// </summary>
		/// <param name="accountID">ID of the account for which we ask informations.</param>
		/// <param name="itemIDs">Array of IDs of items for which we ask cells.</param>
		/// <param name="fields">Fields asked.</param>
		/// <returns>Fields asked for itemIDs.</returns>
		[WebMethod(EnableSession = true)]
		public ReportCell[][] GetGridCellsUnSorted(long accountID, long[] itemIDs, ReportDataSet fields)
		{
			ValidateSession(accountID);

			ReportCell[][] cells = null;

			if ((itemIDs == null) || (itemIDs.Length == 0) || (fields == null) || (fields.ReportFields.Count == 0))
			{
				return cells;
			}


			try
			{
				// Passing false keeps the rows in the order the itemIDs were supplied.
				cells = CreateReportCells(accountID, itemIDs, fields, false);
			}
			catch (Exception ex)
			{
				HandleAPIException(ex, "WebAccessApi/GetGridCells");
			}

			return cells;
		}

		/// <summary>
		/// GetGridCells returns an array of the specified fields for the given searchID
		/// </summary>
		/// <param name="accountID">ID of the account for which we ask informations.</param>
		/// <param name="searchID">ID of the search to preper.</param>
		/// <param name="fields">Fields asked.</param>
		/// <returns>Fields asked for search result.</returns>
		[WebMethod(EnableSession = true, MessageName = "GetGridCellsBySearchID")]
		public ReportCell[][] GetGridCells(long accountID, long searchID, ReportDataSet fields)
		{
			ValidateSession(accountID);

			ReportCell[][] cells = null;

			// Only the fields are checked up front, since the IDs come from the search.
			if ((fields == null) || (fields.ReportFields.Count == 0))
			{
				return cells;
			}

			try
			{
				EntityIDDataSet ids = GlobalSettings.Logic.SearchLogic.PerformSearch(accountID, searchID);

				// When the search finds nothing, cells stays null.
				if (ids != null) if (ids.IDS.Count > 0)
				{
					// The entity IDs are copied in row order, and CreateReportCells then reorders
					// them by ID.
					var itemIDs = GetItemsIDs(ids);

					cells = CreateReportCells(accountID, itemIDs, fields);
				}
			}
			catch (Exception ex)
			{
				HandleAPIException(ex, "WebAccessApi/GetGridCells");
			}

			return cells;
		}

		/// <summary>
		/// GetGridCells returns an array of the specified fields for the given searchID
		/// </summary>
		/// <param name="accountID">ID of the account for which we ask informations.</param>
		/// <param name="search">Search data supplied.</param>
		/// <param name="fields">Fields asked.</param>
		/// <returns>Fields asked for search result.</returns>
		[WebMethod(EnableSession = true, MessageName = "GetGridCellsBySearch")]
		public ReportCell[][] GetGridCells(long accountID, CSearchDataSet search, ReportDataSet fields)
		{
			ValidateSession(accountID);

			ReportCell[][] cells = null;

			if ((fields == null) || (fields.ReportFields.Count == 0))
			{
				return cells;
			}

			try
			{
				// Same flow as the search-ID overload, but it runs the search dataset the caller
				// supplied.
				EntityIDDataSet ids = GlobalSettings.Logic.SearchLogic.PerformSearch(accountID, search);

				if (ids != null) if (ids.IDS.Count > 0)
				{
					var itemIDs = GetItemsIDs(ids);

					cells = CreateReportCells(accountID, itemIDs, fields);
				}
			}
			catch (Exception ex)
			{
				HandleAPIException(ex, "WebAccessApi/GetGridCells");
			}

			return cells;
		}
		#endregion

		#region Public methods - core client usage

		/// <summary>
		/// Gets doc attachments
		/// </summary>
		/// <param name="accountID">doc and attachment security id </param>
		/// <param name="docID">doc id </param>
		/// <returns>dataset</returns>
		[WebMethod(EnableSession = true)]
		public DataSet GetDocAttachments(long accountID, long docID)
		{
			ValidateSession(accountID);

			try
			{
				return GlobalSettings.Logic.WebLogic.GetDocAttachments(accountID, docID);
			}
			catch (Exception ex)
			{
				HandleAPIException(ex, "WebAccessApi/GetDocAttachments");
			}

			return null;
		}

		/// <summary>
		/// Get sub items of Item (Item is folder item ,conversation item, search objectand etc ..)
		/// </summary>
		/// <param name="accountID">Account ID for security.</param>
		/// <param name="docID">Main docID.</param>
		/// <param name="columns">Columns to display on report by their names and order.</param>
		/// <param name="flatMode">If The sub items must be displayed o one level or by tree.</param>
		/// <param name="hiddenColumns">Return columns that not allow sort by them.</param>
		/// <param name="columnWidths">Return old user defined Gid's column widths.</param>
		/// <returns>Report dataTable.</returns>
		[WebMethod(EnableSession = true)]
		public DataTable GetDocSubItems(long accountID, long docID, List<SelectedField> columns,out List<string> hiddenColumns,out List<ColumnWidth> columnWidths, bool flatMode)
		{
			ValidateSession(accountID);
			// The out lists are assigned before the try because C# requires out parameters to be
			// set on every path. That includes the path where an exception is handled and null is
			// returned.
			hiddenColumns = new List<string>();
			columnWidths = new List<ColumnWidth>();
			Dictionary<string, int> colWidths = null;
			try
			{
				// The logic layer replaces hiddenColumns and supplies the widths as a
				// name-to-width dictionary. The loop below copies that dictionary into ColumnWidth
				// entries.
				DataTable ret = GlobalSettings.Logic.WebLogic.GetDocSubItems(accountID, docID, columns, out hiddenColumns, out colWidths, flatMode);
				foreach (var item in colWidths)
				{
					columnWidths.Add(new ColumnWidth(item.Key, item.Value));
				}
				return ret;
			}
			catch (Exception ex)
			{
				HandleAPIException(ex, "WebAccessApi/GetDocAttachments");
			}

			return null;
		}

		/// <summary>
		/// get the default columns of user's depended product
		/// </summary>
		/// <param name="accountID">current user id.</param>
		/// <returns>List of SelectedField.</returns>
		[WebMethod(EnableSession = true)]
		public List<SelectedField> GetDefaultColumns(long accountID)
		{
			ValidateSession(accountID);

			try
			{
				return GlobalSettings.Logic.WebLogic.GetDefaultColumns();
			}
			catch (Exception ex)
			{
				HandleAPIException(ex, "WebAccessApi/GetDefaultColumns");
			}

			return null;
		}

		/// <summary>
		/// Gets doc preview.
		/// </summary>
		/// <param name="accountID">The ID of the user requesting this information.</param>
		/// <param name="docID">Doc id.</param>
		/// <param name="lastActivityID">ID of the last activity viewed by the user.</param>
		/// <param name="activityCount">Ammount of activity to get.</param>
		/// <param name="docSubject">The subject of the doc.</param>
		/// <returns>doc info</returns>
		[WebMethod(EnableSession = true)]
		public string GetDocHTMLPreview(long accountID, long docID, long lastActivityID, int activityCount, out string docSubject)
		{
			ValidateSession(accountID);

			// docSubject is set first so that the out parameter is assigned even when the call
			// below throws.
			docSubject = null;

			try
			{
				return GlobalSettings.Logic.WebLogic.GetDocHTMLPreview(accountID, docID, lastActivityID, activityCount, out docSubject);
			}
			catch (Exception ex)
			{
				HandleAPIException(ex, "WebAccessApi/GetDocAttachments");
			}

			return null;
		}

		/// <summary>
		/// Gets doc preview.
		/// </summary>
		/// <param name="accountID">The ID of the user requesting this information.</param>
		/// <param name="docID">Doc id.</param>
		/// <param name="lastActivityID">ID of the last activity viewed by the user.</param>
		/// <param name="activityCount">Ammount of activity to get.</param>
		/// <param name="docSubject">The subject of the doc.</param>
		/// <returns>doc info</returns>
		[WebMethod(EnableSession = true)]
		public string GetDocWebUIHTMLPreview(long accountID, long docID, long lastActivityID, int activityCount, out string docSubject)
		{
			ValidateSession(accountID);

			// Same as in GetDocHTMLPreview: the out value must be set before a possible failure.
			docSubject = null;

			try
			{
				return GlobalSettings.Logic.WebLogic.GetDocWebUIHTMLPreview(accountID, docID, lastActivityID, activityCount, out docSubject);
			}
			catch (Exception ex)
			{
				HandleAPIException(ex, "WebAccessApi/GetDocAttachments");
			}

			return null;
		}

		/// <summary>
		/// Gets Full doc preview used to print
		/// </summary>
		/// <param name="accountID">The ID of the user requesting this information.</param>
		/// <param name="docID">Doc id.</param>
		/// <param name="lastActivityID">ID of the last activity viewed by the user.</param>
		/// <param name="activityCount">Ammount of activity to get.</param>
		/// <param name="docSubject">The subject of the doc.</param>
		/// <returns>doc info</returns>
		[WebMethod(EnableSession = true)]
		public string GetDocFullWebUIHTMLPreview(long accountID, long docID, long lastActivityID, int activityCount, out string docSubject)
		{
			ValidateSession(accountID);

			docSubject = null;

			try
			{
				return GlobalSettings.Logic.WebLogic.GetFullDocWebUIHTMLPreview(accountID, docID, lastActivityID, activityCount, out docSubject);
			}
			catch (Exception ex)
			{
				HandleAPIException(ex, "WebAccessApi/GetFullDocWebUIHTMLPreview");
			}

			return null;
		}

		/// <summary>
		/// Gets attachment preview page URL.
		/// </summary>
		/// <param name="accountID">The ID of the user requesting this information.</param>
		/// <returns>attachment url</returns>
		[WebMethod(EnableSession = true)]
		public string GetAttachmentPageURL(long accountID)
		{
			ValidateSession(accountID);

			// Joins the WebUrl and AttachmentHandler settings from the SelraNia.Server section
			// with a slash; for example, WebUrl "A" and AttachmentHandler "B" give "A/B".
			return GlobalSettings.ServerSettings["SelraNia.Server"]["WebUrl"] + "/" + GlobalSettings.ServerSettings["SelraNia.Server"]["AttachmentHandler"];
		}
		#endregion

		#region Interface implementation

		#region Private methods
		/// <summary>
		/// Gets user rights.
		/// </summary>
		/// <param name="doc">Doc instance.</param>
		/// <param name="accountID">ID of the doc security account to get right for.</param>
		/// <returns>Rights for given doc.</returns>
		private DocRightsEnum GetDocAccessRight(Doc doc, long accountID)
		{
			// default(DocRightsEnum) is the enum's zero value. It is returned when the doc is null
			// or has no right entry for the account.
			DocRightsEnum right = default(DocRightsEnum);

			if(doc != null)
			{
				DocRight dr = doc.GetAccessRight(accountID);

				if(dr != null)
				{
					right = dr.AccessRight;
				}
			}

			return right;
		}

		/// <summary>
		/// Gets the doc due date or null date.
		/// </summary>
		/// <param name="doc">The doc instance to get 'DueDate' from.</param>
		/// <returns>Doc due date.</returns>
		private DateTime GetDocDueDate(Doc doc)
		{
			// Only tasks and meetings carry a due date. Any other doc type, or a null doc, gives
			// Entity.NULL_DATE.
			DateTime dueDate = Entity.NULL_DATE;

			if(doc != null)
			{
				switch(doc.DocType)
				{
					case DocTypeEnum.Task:
						dueDate = ((Task) doc).DueDate;
						break;
					case DocTypeEnum.Meeting:
						dueDate = ((Meeting) doc).DueDate;
						break;
				}
			}

			return dueDate;
		}

		/// <summary>
		/// Get item IDs combine from search dataset. 
		/// </summary>
		/// <param name="ids">Ids combine dataset.</param>
		/// <returns>Array with items IDs.</returns>
		private long[] GetItemsIDs(EntityIDDataSet ids)
		{
			// A null dataset gives an empty array; otherwise the entity IDs are copied in row
			// order.
			var ret = new long[ids == null ? 0 : ids.IDS.Count];

			for(int i = 0; i < ret.Length; i++)
			{
				ret[i] = ids.IDS[i].EntityID;
			}

			return ret;
		}

		#endregion

		#endregion

		/// <summary>
		/// Create reported cells for given array of docs IDs sorted by items IDs
		/// </summary>
		/// <param name="accountID">The ID of the account for which we ask informations.</param>
		/// <param name="itemIDs">Array of IDs of items for which we ask cells.</param>
		/// <param name="fields">Fields asked.</param>
		/// <returns>Fields asked for itemIDs.</returns>
		private ReportCell[][] CreateReportCells(long accountID, long[] itemIDs, ReportDataSet fields)
		{
			// Defaults to ordering the docs by item ID.
			return CreateReportCells(accountID, itemIDs, fields, true);

		}

		/// <summary>
		/// Create reported cells for given array of docs IDs,optional sorted by items IDs
		/// </summary>
		/// <param name="accountID">The ID of the account for which we ask informations.</param>
		/// <param name="itemIDs">Array of IDs of items for which we ask cells.</param>
		/// <param name="fields">Fields asked.</param>
		/// <param name="sortedById">IDs must be sorted.</param>
		/// <returns>Fields asked for itemIDs.</returns>
		private ReportCell[][] CreateReportCells(long accountID, long[] itemIDs, ReportDataSet fields, bool sortedById)
		{
			//Cache docs
			var docs = DocCache.GetDocs(itemIDs);
			// The requesting user's principal name is passed to the report builder below.
			var user = PrincipalCache.GetPrincipal(accountID);

			//Add doc including header cells
			var report = ReportService.ReportBuilder.GetInstance(LayoutType.GridView, accountID, user.PrincipalName, ReportOptions.GenerateHeader);
			report.IncludeHeaderCells = true;
			// The SortedList keys decide the order in which docs reach the report. With sortedById
			// the key is the item ID, so IDs {42, 7, 19} produce docs 7, 19, 42. Otherwise the key
			// is a running counter 0, 1, 2, which keeps the supplied order.
			var sortedMap = new SortedList<long, Doc>();

			/*
			** sort items by IDs or by load order - to show attachments
			**
			*/

			int proxyId = 0;

			foreach (var id in itemIDs)
			{
				if (sortedById)
				{
					// SortedList.Add throws ArgumentException on a duplicate key, so in this mode
					// a repeated item ID fails the whole call. The counter keys of the other mode
					// accept repeats.
					sortedMap.Add(id, docs.Find(x => x.EntityID == id));
				}
				else
				{
					sortedMap.Add(proxyId++, docs.Find(x => x.EntityID == id));

				}
			}

			var sortedDocs = new Doc[sortedMap.Count];

			// CopyTo writes the values in key order, which fixes the row order of the generated
			// cells.
			sortedMap.Values.CopyTo(sortedDocs, 0);
			// A false result from Generate becomes a LogicException, which the calling web methods
			// hand to HandleAPIException.
			if (!report.Generate(fields, sortedDocs ))
			{
				throw new LogicException("Failed to create cells.", ServerErrorCodes.None);
			}


			return report.Cells;
		}

		/// <summary>
		/// Creates a search dataset that retrieves all the users meetings and tasks
		/// </summary>
		/// <param name="accountID">The ID of the account that is performing the search.</param>
		/// <returns>A 'CSearchDataSet' containing the search information</returns>
		private CSearchDataSet CreateMultiDocSearch(long accountID)
		{
			var search = new CSearchDataSet();

			// The search is built around a single user-type principal row for the account. That
			// same row is reused for the View right and in the search row.
			search.Principals.AddPrincipalsRow(accountID, 0, String.Empty, (int)PrincipalTypeEnum.User, String.Empty, String.Empty, String.Empty);
			search.Rights.AddRightsRow(search.Principals[0], (int)DocRightsEnum.View);
			// Limits the search to the root folder given by ServerSetup.ROOT_FOLDER_ID.
			search.FolderFilter.AddFolderFilterRow(ServerSetup.ROOT_FOLDER_ID);
			// The search row starts with the XML of an empty CSearchCriteriasDataSet as its
			// criteria and is tagged with the AB product type.
			search.Search.AddSearchRow(-1, String.Empty, new CSearchCriteriasDataSet().GetXml(), (int)SearchLogic.ProductTypeEnum.AB, search.Principals[0], search.Principals[0], DateTime.Now, search.Principals[0], 0, 0, true, true, true);

			return search;
		}

		/// <summary>
		/// Adds search criteria to the input search dataset if delete state of docs(visible/hidden) not added by caller
		/// </summary>
		/// <param name="search">Search parameter</param>
		/// <param name="deleted">True - return deleted items,false - return not deleted items</param>
		private void AddDeletedDocsCriteria(ref CSearchDataSet search, bool deleted)
		{
			var searchCriterias = new CSearchCriteriasDataSet();

			// The first search row's existing criteria XML is parsed so that the new criterion is
			// appended to it rather than replacing it.
			searchCriterias.ReadXml(new StringReader(search.Search[0].Criterias));

			// The Searches[0] lookup below needs at least one Searches row. When the criteria XML
			// has none, one is added with 0 and written back before SearchInformation reads the
			// search.
			if (searchCriterias.Searches.Rows.Count == 0)
			{
				searchCriterias.Searches.AddSearchesRow(0);

				search.Search[0].Criterias = searchCriterias.GetXml();
			}


			var info = new SearchInformation(search);

			var searchRow = info.SimpleSearchInfo.DataSource.Searches[0];

			// The criterion names the full type name of SearchDeletedDocsStateFieldEnum as its
			// field and compares with "=".
			var criteria = info.SimpleSearchInfo.DataSource.Criterias.AddCriteriasRow(
							  searchRow,
							  String.Empty,
							  typeof(SearchDeletedDocsStateFieldEnum).ToString(),
							  false,
							  false, false, false,
							  -1,
							  "=",
							  false);


			// The compared value is "0" when deleted is true and "1" when it is false.
			info.SimpleSearchInfo.DataSource.Values.AddValuesRow(criteria, (deleted? 0 : 1).ToString(), false, String.Empty, false);
			// The XML from AdvancedSearchInfo's data source replaces the first search row's
			// criteria in the caller's dataset.
			search.Search[0].Criterias = info.AdvancedSearchInfo.DataSource.GetXml();
		}

	}
}

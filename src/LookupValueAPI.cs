/*
 * Lookup-value endpoints that each check the session for accountID, call
 * GlobalSettings.Logic.LookupValueLogic and turn the result into a LookupValueDataSet. Methods
 * that return several entities merge them with Entity.MergeList, while GetLookupValue casts the
 * single entity's Data. The single-item add and enable methods wrap their argument in a
 * one-element array and delegate to the Multi variant. That variant holds the only session check
 * on that path.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ComponentModel;
using SelraNia.Common.Config;
using SelraNia.Common.Entities;
using SelraNia.Common.DataSets;
using SelraNia.Common.Types;

namespace SelraNia.Server.WebApp
{
	/// <summary>
	/// Summary description for LookupValueAPI
	/// </summary>
	[WebService(Namespace = "http://vendor.example/webservices/")]
	[ToolboxItem(false)]
	public class LookupValueAPI : BaseAPI
	{
		// Template functions - use them as a template for other API functions.
		[WebMethod(EnableSession = true)]
		public LookupValueDataSet GetLookupValuesByParent(long accountID, long fieldID, long parentLookupID)
		{
			ValidateSession(accountID); // never remove this line! (otherwise no Authentification)
			return Entity.MergeList<LookupValueDataSet, LookupValue>(GlobalSettings.Logic.LookupValueLogic.GetLookupValuesByParent(fieldID, parentLookupID));
		}

		[WebMethod(EnableSession = true)]
		public LookupValueDataSet GetLookupValuesByString(long accountID, long fieldID, long parentLookupID, string like, LookupValueSearchEnum searchType)
		{
			ValidateSession(accountID); 
			// The like text and searchType go straight to the logic, which decides how matching is
			// done. The search is scoped by fieldID and parentLookupID.
			return Entity.MergeList<LookupValueDataSet, LookupValue>(GlobalSettings.Logic.LookupValueLogic.GetLookupValuesByString(fieldID, parentLookupID, like, searchType));
		}

		[WebMethod(EnableSession = true)]
		public int CountLookupValues(long accountID, long fieldID, long parentLookupID)
		{
			ValidateSession(accountID);
			return GlobalSettings.Logic.LookupValueLogic.CountLookupValues(fieldID, parentLookupID);
		}

		[WebMethod(EnableSession = true)]
		public LookupValueDataSet AddLookupValue(long accountID, long fieldID, long parentLookupID, string lookupValue)
		{
			// No session check here because AddLookupValueMulti performs it. A call with the value
			// x becomes the one-element array {x}.
			return AddLookupValueMulti(accountID, fieldID,  parentLookupID,  new String[] {lookupValue}); 
		} // public LookupValueDataSet AddLookupValue(...)



		[WebMethod(EnableSession = true)]
		public LookupValueDataSet AddLookupValueMulti(long accountID, long fieldID, long parentLookupID, string[] lookupValues)
		{
			ValidateSession(accountID);
			return Entity.MergeList<LookupValueDataSet, LookupValue>(GlobalSettings.Logic.LookupValueLogic.AddLookupValueMulti(fieldID, parentLookupID, lookupValues));
		} // public LookupValueDataSet AddLookupValueMulti(...)

		[WebMethod(EnableSession = true)]
		public LookupValueDataSet SetEnabledState(long accountID, long lookupID, bool on)
		{
			// Delegates to the Multi version with a one-element id array, and the session check
			// happens there.
			return SetEnabledStateMulti(accountID, new long[] {lookupID}, on);
		} 


		[WebMethod(EnableSession = true)]
		public LookupValueDataSet SetEnabledStateMulti(long accountID, long[] lookupIDs, bool on)
		{

			ValidateSession(accountID);
			// on and the whole lookupIDs array go to the logic in a single call, and the returned
			// values are merged into one dataset.
			return Entity.MergeList<LookupValueDataSet, LookupValue>(GlobalSettings.Logic.LookupValueLogic.SetEnabledStateMulti(lookupIDs, on));
		}


		[WebMethod(EnableSession = true)]
		public LookupValueDataSet GetLookupValue(long accountID, long lookupID)
		{
			ValidateSession(accountID);
			// Returns one entity's Data cast directly, unlike the list methods that go through
			// MergeList.
			return (LookupValueDataSet) GlobalSettings.Logic.LookupValueLogic.GetLookupValue(lookupID).Data;
		}

		[WebMethod(EnableSession = true)]
		public LookupValueDataSet GetLookupValuesByIDs(long accountID, long[] lookupIDs)
		{
			ValidateSession(accountID);
			return Entity.MergeList<LookupValueDataSet, LookupValue>(GlobalSettings.Logic.LookupValueLogic.GetLookupValuesByIDs(lookupIDs));
		}

		[WebMethod(EnableSession = true)]
		public LookupValueDataSet GetLookupValues(long accountID, EntityIDDataSet idDS)
		{
			ValidateSession(accountID);
			// Same merge as GetLookupValuesByIDs, but the ids arrive inside an EntityIDDataSet
			// instead of an array.
			return Entity.MergeList<LookupValueDataSet, LookupValue>(GlobalSettings.Logic.LookupValueLogic.GetLookupValues(idDS));
		}

	}
}

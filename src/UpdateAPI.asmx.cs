/*
 * Exposes update management as SOAP operations that all forward to one UpdateHelper kept in
 * application state. The operations add updates from an XML file or a dataset, query them by ID,
 * version, code name or as pending after a version, modify and remove them, list versions, and
 * record and read the update log. Every operation wraps its helper call the same way. An
 * UpdateDataException is logged as "Data failure." and any other exception is logged with a
 * message naming the operation. Both are then rethrown to the caller. Versions arrive as four
 * integers and become a Version before the helper sees them.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using SelraNia.Common.API;
using SelraNia.Common.DataSets;
using SelraNia.Common.Logging;
using SelraNia.Server.AdminConsole.AdminModal;
using SelraNia.Server.Utilities;

namespace SelraNia.Server.WebApp
{
	/// <summary>
	/// Provides Web API for updates management.
	/// </summary>
	[WebService(Namespace = "http://selrania.com/webservices/")]
	[ToolboxItem(false)]
	public class UpdateAPI : System.Web.Services.WebService
	{
		#region Internal axillary properties

		/// <summary>
		/// Gets update helper object.
		/// </summary>
		private UpdateHelper Helper
		{
			// Creates the shared helper lazily. The first request that finds no entry under this
			// key builds an UpdateHelper with false and stores it. Every later request in the
			// application reuses that same instance, so any state it keeps is shared by all
			// callers.
			get
			{
				// The key is the type's simple name, "UpdateHelper", so any code that reads
				// Application["UpdateHelper"] gets this same object.
				string key = typeof(UpdateHelper).Name;

				if (Application[key] == null)
					Application[key] = new UpdateHelper(false);

				return (UpdateHelper)Application[key];
			}
		}
		#endregion

		#region Web methods

		/// <summary>
		/// Provides Web API method for add(modify) updates from xml file with given path (updates added from core clients).
		/// </summary>
		/// <param name="xmlPath">Path to xml file.</param>
		[WebMethod(MessageName = "AddUpdatesFromXml")]
		public void AddUpdates(string xmlPath)
		{
			try
			{
				UpdatesDataSet updatesDS = new UpdatesDataSet();
				// ReadXml loads the file at the given path into the typed dataset. A missing or
				// malformed file throws here and is reported through the general catch as
				// "AddUpdates failed."
				updatesDS.ReadXml(xmlPath);
				Helper.AddUpdates(updatesDS, Path.GetDirectoryName(xmlPath));
			}
			catch (UpdateDataException dataEx)
			{
				// Data-layer failures get the shared "Data failure." message. This catch must stay
				// ahead of the Exception catch, because C# rejects a specific catch that follows a
				// general one.
				HandleException("Data failure.", dataEx);
				// A bare throw rethrows the same exception with its original stack trace, so the
				// client still receives the failure after it has been logged.
				throw;
			}
			catch(Exception ex)
			{
				HandleException("AddUpdates failed.", ex);
				throw;
			}
		}

		/// <summary>
		/// Provides Web API method for add updates - dataset + files from here (updates uploaded from admin console or core agent).
		/// </summary>
		/// <param name="updates">Updates dataset with appropriate resolved paths.</param>
		[WebMethod(MessageName = "AddUpdatesFromDataset")]
		public void AddUpdates(UpdatesDataSet updates)
		{
			try
			{
				// The dataset is passed as received. Unlike the XML overload, no base directory
				// goes to the helper alongside it.
				Helper.AddUpdates(updates);
			}
			catch (UpdateDataException dataEx)
			{
				HandleException("Data failure.", dataEx);
				throw;
			}
			catch (Exception ex)
			{
				HandleException("AddUpdates failed.", ex);
				throw;
			}
		}

		/// <summary>
		/// Returns updates dataset with updates specified by wanted id.
		/// </summary>
		/// <param name="updateID">Identifier of wanted update.</param>
		/// <param name="enabledOnly">Boolean value which indicates if we want to get only enabled updates (false => all updates, true => only enabled updates).</param>
		/// <returns>Updates dataset with wanted update.</returns>
		[WebMethod(MessageName = "GetUpdatesByID")]
		public UpdatesDataSet GetUpdates(long updateID, bool enabledOnly)
		{
			try
			{
				// The enabledOnly flag is forwarded unchanged, so any filtering on it happens
				// inside the helper.
				return Helper.GetUpdates(updateID, enabledOnly);
			}
			catch (UpdateDataException dataEx)
			{
				HandleException("Data failure.", dataEx);
				throw;
			}
			catch (Exception ex)
			{
				HandleException("GetUpdates failed.", ex);
				throw;
			}
		}

		/// <summary>
		/// Returns updates dataset with updates specified by wanted version.
		/// </summary>
		/// <param name="major">Major element of wanted version.</param>
		/// <param name="minor">Minor element of wanted version.</param>
		/// <param name="build">Build element of wanted version.</param>
		/// <param name="revision">Revision element of wanted version.</param>
		/// <param name="enabledOnly">Boolean value which indicates if we want to get only enabled updates (false => all updates, true => only enabled updates).</param>
		/// <returns>Updates dataset with wanted update.</returns>
		[WebMethod(MessageName = "GetUpdatesByVersion")]
		public UpdatesDataSet GetUpdates(int major, int minor, int build, int revision, bool enabledOnly)
		{
			try
			{
				// new Version throws ArgumentOutOfRangeException when any part is negative, for
				// example (1, 0, -1, 0). That exception is logged as "GetUpdates failed." and
				// rethrown.
				return Helper.GetUpdates(new Version(major, minor, build, revision), enabledOnly);
			}
			catch (UpdateDataException dataEx)
			{
				HandleException("Data failure.", dataEx);
				throw;
			}
			catch (Exception ex)
			{
				HandleException("GetUpdates failed.", ex);
				throw;
			}
		}

		/// <summary>
		/// Returns updates dataset with all updates which contains wanted code name.
		/// </summary>
		/// <param name="codeName">Code name of wanted updates.</param>
		/// <param name="enabledOnly">Boolean value which indicates if we want to get only enabled updates (false => all updates, true => only enabled updates).</param>
		/// <returns>Updates dataset with updates which contains wanted code name.</returns>
		[WebMethod(MessageName = "GetUpdatesByCodeName")]
		public UpdatesDataSet GetUpdates(string codeName, bool enabledOnly)
		{
			try
			{
				return Helper.GetUpdates(codeName, enabledOnly);
			}
			catch (UpdateDataException dataEx)
			{
				HandleException("Data failure.", dataEx);
				throw;
			}
			catch (Exception ex)
			{
				HandleException("GetUpdates failed.", ex);
				throw;
			}
		}

		/// <summary>
		/// Returns updates dataset with updates newer than given version.
		/// </summary>
		/// <param name="major">Major element of specified version.</param>
		/// <param name="minor">Minor element of specified version.</param>
		/// <param name="build">Build element of specified version.</param>
		/// <param name="revision">Revision element of specified version.</param>
		/// <param name="enabledOnly">Boolean value which indicates if we want to get only enabled updates (false => all updates, true => only enabled updates).</param>
		/// <returns>Updates dataset with all updates newer than specified version.</returns>
		[WebMethod]
		public UpdatesDataSet GetPending(int major, int minor, int build, int revision, bool enabledOnly)
		{
			// Behaves as GetPending2 with selfUpdate fixed to false, so callers of this operation
			// cannot set the self-update filter. Logging and rethrowing happen inside GetPending2.
			return GetPending2(major, minor, build, revision, false, enabledOnly);
		}

		/// <summary>
		/// Returns updates dataset with updates newer than given version.
		/// </summary>
		/// <param name="major">Major element of specified version.</param>
		/// <param name="minor">Minor element of specified version.</param>
		/// <param name="build">Build element of specified version.</param>
		/// <param name="revision">Revision element of specified version.</param>
		/// <param name="selfUpdate">SelfUpdate bits filter</param>
		/// <param name="enabledOnly">Boolean value which indicates if we want to get only enabled updates (false => all updates, true => only enabled updates).</param>
		/// <returns>Updates dataset with all updates newer than specified version.</returns>
		[WebMethod]
		public UpdatesDataSet GetPending2(int major, int minor, int build, int revision, bool selfUpdate, bool enabledOnly)
		{
			try
			{
				return Helper.GetPending(new Version(major, minor, build, revision), selfUpdate, enabledOnly);
			}
			catch (UpdateDataException dataEx)
			{
				HandleException("Data failure.", dataEx);
				throw;
			}
			catch (Exception ex)
			{
				HandleException("GetPending failed.", ex);
				throw;
			}
		}

		/// <summary>
		/// Modify updates in updatesDS. Modifyable items are: IsEnabled, SelfUpdate, Filter and Precondition.
		/// </summary>
		/// <param name="updates">Updates to be modified.</param>
		[WebMethod]
		public void ModifyUpdates(UpdatesDataSet updates)
		{
			try
			{
				Helper.ModifyUpdates(updates);
			}
			catch (UpdateDataException dataEx)
			{
				HandleException("Data failure.", dataEx);
				throw;
			}
			catch (Exception ex)
			{
				HandleException("ModifyUpdates failed.", ex);
				throw;
			}
		}

		/// <summary>
		/// Removes specified updates.
		/// </summary>
		/// <param name="updateID">Identifier of wanted update.</param>
		[WebMethod(MessageName = "RemoveUpdatesByID")]
		public void RemoveUpdates(long updateID)
		{
			try
			{
				// The RemoveUpdates overloads share one C# name and differ only in the key that
				// selects updates. Their MessageName values give each one its own SOAP operation.
				Helper.RemoveUpdates(updateID);
			}
			catch (UpdateDataException dataEx)
			{
				HandleException("Data failure.", dataEx);
				throw;
			}
			catch (Exception ex)
			{
				HandleException("RemoveUpdates failed.", ex);
				throw;
			}
		}

		/// <summary>
		/// Removes updates with specified version.
		/// </summary>
		/// <param name="version">Version of wanted updates.</param>
		[WebMethod(MessageName = "RemoveUpdatesByVersion")]
		public void RemoveUpdates(Version version)
		{
			try
			{
				// Unlike the query operations, this one takes a Version object directly instead of
				// four integers.
				Helper.RemoveUpdates(version);
			}
			catch (UpdateDataException dataEx)
			{
				HandleException("Data failure.", dataEx);
				throw;
			}
			catch (Exception ex)
			{
				HandleException("RemoveUpdates failed.", ex);
				throw;
			}
		}

		/// <summary>
		/// Removes updates with specified code name.
		/// </summary>
		/// <param name="codeName">Code name of wanted update.</param>
		[WebMethod(MessageName = "RemoveUpdatesByCodeName")]
		public void RemoveUpdates(string codeName)
		{
			try
			{
				Helper.RemoveUpdates(codeName);
			}
			catch (UpdateDataException dataEx)
			{
				HandleException("Data failure.", dataEx);
				throw;
			}
			catch (Exception ex)
			{
				HandleException("RemoveUpdates failed.", ex);
				throw;
			}
		}

		/// <summary>
		/// Returns all versions which exists at this server in web service method.
		/// </summary>
		/// <returns></returns>
		[WebMethod]
		public string[] GetVersions()
		{
			try
			{
				return Helper.GetVersions();
			}
			catch (UpdateDataException dataEx)
			{
				HandleException("Data failure.", dataEx);
				throw;
			}
			catch (Exception ex)
			{
				HandleException("GetVersions failed.", ex);
				throw;
			}
		}

		/// <summary>
		/// Logs one update.
		/// </summary>
		/// <param name="codeName">Code name of update.</param>
		/// <param name="machineName">Machine name of update logger.</param>
		/// <param name="clientTime">Time on client when update was logged.</param>
		/// <param name="success">Log update success.</param>
		/// <param name="details">Failure details.</param>
		[WebMethod]
		public void LogUpdate(string codeName, string machineName, DateTime clientTime, bool success, string details)
		{
			try
			{
				// clientTime is the caller's clock value and reaches the helper without any
				// conversion.
				Helper.LogUpdate(codeName, machineName, clientTime, success, details);
			}
			catch (UpdateDataException dataEx)
			{
				HandleException("Data failure.", dataEx);
				throw;
			}
			catch (Exception ex)
			{
				HandleException("LogUpdate failed.", ex);
				throw;
			}
		}

		/// <summary>
		/// Returns dataTable with data from inner updates log;
		/// </summary>
		/// <returns></returns>
		[WebMethod(MessageName = "GetLogAll")]
		public DataTable GetLog()
		{
			try
			{
				// ASMX needs a distinct MessageName for each overloaded web method, so the four
				// GetLog overloads are exposed as GetLogAll, GetLogByID, GetLogByVersion and
				// GetLogByCodeName.
				return Helper.GetLog();
			}
			catch (UpdateDataException dataEx)
			{
				HandleException("Data failure.", dataEx);
				throw;
			}
			catch (Exception ex)
			{
				HandleException("GetLog failed.", ex);
				throw;
			}
		}

		/// <summary>
		/// Returns wanted part of inner filtered updates log;
		/// </summary>
		/// <param name="updateID">Identifier of update.</param>
		/// <returns></returns>
		[WebMethod(MessageName = "GetLogByID")]
		public DataTable GetLog(long updateID)
		{
			try
			{
				return Helper.GetLog(updateID);
			}
			catch (UpdateDataException dataEx)
			{
				HandleException("Data failure.", dataEx);
				throw;
			}
			catch (Exception ex)
			{
				HandleException("GetLog failed.", ex);
				throw;
			}
		}

		/// <summary>
		/// Returns wanted part of inner filtered updates log;
		/// </summary>
		/// <param name="version">Version of update.</param>
		/// <returns></returns>
		[WebMethod(MessageName = "GetLogByVersion")]
		public DataTable GetLog(Version version)
		{
			try
			{
				return Helper.GetLog(version);
			}
			catch (UpdateDataException dataEx)
			{
				HandleException("Data failure.", dataEx);
				throw;
			}
			catch (Exception ex)
			{
				HandleException("GetLog failed.", ex);
				throw;
			}
		}

		/// <summary>
		/// Returns wanted part of inner filtered updates log;
		/// </summary>
		/// <param name="codeName">Code name of update.</param>
		/// <returns></returns>
		[WebMethod(MessageName = "GetLogByCodeName")]
		public DataTable GetLog(string codeName)
		{
			try
			{
				return Helper.GetLog(codeName);
			}
			catch (UpdateDataException dataEx)
			{
				HandleException("Data failure.", dataEx);
				throw;
			}
			catch (Exception ex)
			{
				HandleException("GetLog failed.", ex);
				throw;
			}
		}

		#endregion

		#region Axillary interface methods

		/// <summary>
		/// Handles exception.
		/// </summary>
		/// <param name="message">Message object.</param>
		/// <param name="exception">Exception.</param>
		private void HandleException(object message, Exception exception)
		{
			// Each exception is written to the shared application log at error level together with
			// the message object. Nothing is swallowed here, because every caller rethrows
			// afterward.
			Log.GetLog().Error(message, exception);
		}

		#endregion
	}
}

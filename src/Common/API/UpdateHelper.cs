using System;
using System.Data;
using SelraNia.Common.DataSets;

namespace SelraNia.Common.API
{
    /// <summary>
    /// A fault in the updates data (UpdateAPI logs it and rethrows it).
    /// </summary>
    public class UpdateDataException : Exception
    {
    }

    /// <summary>
    /// Manages the client updates and their log; UpdateAPI keeps one in the application state.
    /// </summary>
    public class UpdateHelper
    {
        public UpdateHelper(bool load) => throw new NotImplementedException();

        /// <summary>
        /// Adds (or modifies) the updates whose files lie in the folder given.
        /// </summary>
        public void AddUpdates(UpdatesDataSet updates, string filesFolder) => throw new NotImplementedException();

        /// <summary>
        /// Adds the updates, their paths already resolved.
        /// </summary>
        public void AddUpdates(UpdatesDataSet updates) => throw new NotImplementedException();

        public UpdatesDataSet GetUpdates(long updateID, bool enabledOnly) => throw new NotImplementedException();

        public UpdatesDataSet GetUpdates(Version version, bool enabledOnly) => throw new NotImplementedException();

        public UpdatesDataSet GetUpdates(string codeName, bool enabledOnly) => throw new NotImplementedException();

        /// <summary>
        /// The updates newer than the version, filtered by their self-update bits.
        /// </summary>
        public UpdatesDataSet GetPending(Version version, bool selfUpdate) => throw new NotImplementedException();

        /// <summary>
        /// Modifies IsEnabled, SelfUpdate, Filter and Precondition only.
        /// </summary>
        public void ModifyUpdates(UpdatesDataSet updates) => throw new NotImplementedException();

        public void RemoveUpdates(long updateID) => throw new NotImplementedException();

        public void RemoveUpdates(Version version) => throw new NotImplementedException();

        public void RemoveUpdates(string codeName) => throw new NotImplementedException();

        public string[] GetVersions() => throw new NotImplementedException();

        public void LogUpdate(string codeName, string machineName, DateTime clientTime, bool success, string details) => throw new NotImplementedException();

        public DataTable GetLog() => throw new NotImplementedException();

        public DataTable GetLog(long updateID) => throw new NotImplementedException();

        public DataTable GetLog(Version version) => throw new NotImplementedException();

        public DataTable GetLog(string codeName) => throw new NotImplementedException();
    }
}

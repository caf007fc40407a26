using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using SelraNia.Common.DataSets;
using SelraNia.Server.Data;

namespace SelraNia.Common.API
{
    /// <summary>
    /// A fault in the updates data (UpdateAPI logs it and rethrows it).
    /// </summary>
    public class UpdateDataException : Exception
    {
        public UpdateDataException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Manages the client updates and their log; UpdateAPI keeps one in the application state.
    /// The updates (ABUpdates, one by code name and version) and the log (ABUpdatesLog) are in the
    /// database; versions are stored with their four parts (2.0 as 2.0.0.0).
    /// </summary>
    public class UpdateHelper
    {
        private const string ALL = "1 = 1";

        private static readonly string[] ModifiableColumns = { "IsEnabled", "SelfUpdate", "Filter", "Precondition" };

        /// <summary>
        /// Every call reads the database, so there is nothing to load beforehand.
        /// </summary>
        public UpdateHelper(bool load)
        {
        }

        /// <summary>
        /// Adds (or modifies) the updates whose files lie in the folder given.
        /// </summary>
        public void AddUpdates(UpdatesDataSet updates, string filesFolder)
        {
            foreach (UpdatesDataSet.ABUpdatesRow row in updates.ABUpdates)
            {
                if (!row.IsFilePathNull())
                {
                    row.FilePath = Path.Combine(filesFolder, row.FilePath);
                }
            }
            AddUpdates(updates);
        }

        /// <summary>
        /// Adds the updates, their paths already resolved; an update of the same code name and
        /// version is modified.
        /// </summary>
        public void AddUpdates(UpdatesDataSet updates)
        {
            UpdatesDataSet changes = new UpdatesDataSet();
            long nextID = EntityStore.NewID(changes.ABUpdates);
            foreach (UpdatesDataSet.ABUpdatesRow row in updates.ABUpdates)
            {
                Version version;
                if (row.IsCodeNameNull() || row.IsVersionNull() || !Version.TryParse(row.Version, out version))
                {
                    throw new UpdateDataException("An update needs a code name and a version such as 1.0.0.0.");
                }
                UpdatesDataSet.ABUpdatesRow target = Import(changes, Find("CodeName = @p0 AND Version = @p1", false, row.CodeName, Normalize(version)))
                    ?? changes.ABUpdates.AddABUpdatesRow(nextID++, 0, null, null, false, 0, null, null, null);
                // Every column but UpdateID and Timestamp, by name.
                foreach (DataColumn column in row.Table.Columns)
                {
                    if (column.ColumnName != "UpdateID" && column.ColumnName != "Timestamp" && target.Table.Columns.Contains(column.ColumnName))
                    {
                        target[column.ColumnName] = row[column];
                    }
                }
                target.Version = Normalize(version);
            }
            EntityStore.Save(changes);
        }

        public UpdatesDataSet GetUpdates(long updateID, bool enabledOnly) => Find("UpdateID = @p0", enabledOnly, updateID);

        public UpdatesDataSet GetUpdates(Version version, bool enabledOnly) => Find("Version = @p0", enabledOnly, Normalize(version));

        public UpdatesDataSet GetUpdates(string codeName, bool enabledOnly) => Find("CodeName = @p0", enabledOnly, codeName);

        /// <summary>
        /// The updates newer than the version (enabled only when asked), filtered by their self-update
        /// bits: those with bits set when selfUpdate is true, the others when it is false.
        /// </summary>
        public UpdatesDataSet GetPending(Version version, bool selfUpdate, bool enabledOnly)
        {
            UpdatesDataSet pending = Find(ALL, enabledOnly);
            foreach (UpdatesDataSet.ABUpdatesRow row in pending.ABUpdates.Select())
            {
                if (new Version(row.Version) <= version || (!row.IsSelfUpdateNull() && row.SelfUpdate != 0) != selfUpdate)
                {
                    pending.ABUpdates.RemoveABUpdatesRow(row);
                }
            }
            return pending;
        }

        /// <summary>
        /// Modifies IsEnabled, SelfUpdate, Filter and Precondition only.
        /// </summary>
        public void ModifyUpdates(UpdatesDataSet updates)
        {
            UpdatesDataSet changes = new UpdatesDataSet();
            foreach (UpdatesDataSet.ABUpdatesRow row in updates.ABUpdates)
            {
                UpdatesDataSet.ABUpdatesRow target = Import(changes, Find("UpdateID = @p0", false, row.UpdateID));
                if (target == null)
                {
                    throw new UpdateDataException("There is no update " + row.UpdateID + ".");
                }
                foreach (string column in ModifiableColumns)
                {
                    target[column] = row[column];
                }
            }
            EntityStore.Save(changes);
        }

        public void RemoveUpdates(long updateID) => Remove(Find("UpdateID = @p0", false, updateID));

        public void RemoveUpdates(Version version) => Remove(Find("Version = @p0", false, Normalize(version)));

        public void RemoveUpdates(string codeName) => Remove(Find("CodeName = @p0", false, codeName));

        /// <summary>
        /// The versions of the updates, oldest first.
        /// </summary>
        public string[] GetVersions()
        {
            List<Version> versions = new List<Version>();
            foreach (UpdatesDataSet.ABUpdatesRow row in Find(ALL, false).ABUpdates)
            {
                Version version = new Version(row.Version);
                if (!versions.Contains(version))
                {
                    versions.Add(version);
                }
            }
            versions.Sort();
            return versions.ConvertAll(version => Normalize(version)).ToArray();
        }

        /// <summary>
        /// Logs the newest update of the code name.
        /// </summary>
        public void LogUpdate(string codeName, string machineName, DateTime clientTime, bool success, string details)
        {
            UpdatesDataSet.ABUpdatesRow update = null;
            foreach (UpdatesDataSet.ABUpdatesRow row in Find("CodeName = @p0", false, codeName).ABUpdates)
            {
                if (update == null || new Version(row.Version) > new Version(update.Version))
                {
                    update = row;
                }
            }
            if (update == null)
            {
                throw new UpdateDataException("There is no update named " + codeName + ".");
            }
            UpdatesDataSet log = new UpdatesDataSet();
            log.ABUpdatesLog.AddABUpdatesLogRow(EntityStore.NewID(log.ABUpdatesLog), update.UpdateID, codeName, update.Version, machineName, clientTime, DateTime.Now, success, details);
            EntityStore.Save(log);
        }

        public DataTable GetLog() => ReadLog(ALL);

        public DataTable GetLog(long updateID) => ReadLog("UpdateID = @p0", updateID);

        public DataTable GetLog(Version version) => ReadLog("Version = @p0", Normalize(version));

        public DataTable GetLog(string codeName) => ReadLog("CodeName = @p0", codeName);

        private static string Normalize(Version version)
        {
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0)).ToString();
        }

        private static UpdatesDataSet Find(string where, bool enabledOnly, params object[] values)
        {
            UpdatesDataSet found = new UpdatesDataSet();
            EntityStore.Fill(found.ABUpdates, EntityStore.Select(found.ABUpdates, enabledOnly ? where + " AND IsEnabled = 1" : where), values);
            return found;
        }

        /// <summary>
        /// The first update found, copied into the changes; null when none was found.
        /// </summary>
        private static UpdatesDataSet.ABUpdatesRow Import(UpdatesDataSet changes, UpdatesDataSet found)
        {
            if (found.ABUpdates.Count == 0)
            {
                return null;
            }
            changes.ABUpdates.ImportRow(found.ABUpdates[0]);
            return changes.ABUpdates[changes.ABUpdates.Count - 1];
        }

        private static void Remove(UpdatesDataSet found)
        {
            foreach (DataRow row in found.ABUpdates.Select())
            {
                row.Delete();
            }
            EntityStore.Save(found);
        }

        private static DataTable ReadLog(string where, params object[] values)
        {
            UpdatesDataSet log = new UpdatesDataSet();
            EntityStore.Fill(log.ABUpdatesLog, EntityStore.Select(log.ABUpdatesLog, where), values);
            return log.ABUpdatesLog;
        }
    }
}

/*
 * Tests the update catalog API, which stores update packages by code name and version, hands out
 * the ones pending for a client version, and logs installs. Rows come from a helper that builds
 * them from code name and version pairs, or from an XML file, or from plain deserialized XML. The
 * tests add rows and read them back through the GetUpdates, GetPending and GetLog overloads. They
 * then remove rows by ID, version or code name. Along the way they check that versions are widened
 * to four parts, which columns a modify may change, and which inputs raise UpdateDataException.
 */
using System;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using SelraNia.Common.API;
using SelraNia.Common.DataSets;
using SelraNia.Server.WebApp;
using Xunit;

namespace SelraNia.Server.Tests
{
    public class UpdateTests : TestServer
    {
        private readonly UpdateAPI api;

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts with an admin request,
        /// set up before the API object is created.
        /// </summary>
        public UpdateTests()
        {
            Request("admin");
            api = new UpdateAPI();
        }

        /// <summary>
        /// Arguments come in pairs of code name and version. Row i gets SelfUpdate i % 4 and path
        /// "/u/" + i, so three pairs give paths /u/0, /u/2 and /u/4 with SelfUpdate 0, 2 and 0.
        /// Every row starts enabled.
        /// </summary>
        private static UpdatesDataSet Updates(params string[] codeNamesAndVersions)
        {
            UpdatesDataSet ds = new UpdatesDataSet();
            for (int i = 0; i < codeNamesAndVersions.Length; i += 2)
            {
                ds.ABUpdates.AddABUpdatesRow(i, 0, codeNamesAndVersions[i], codeNamesAndVersions[i + 1], true, i % 4, null, null, "/u/" + i);
            }
            return ds;
        }

        [Fact]
        public void AddFromXmlAndDatasetThenGetAndRemove()
        {
            // A fresh temp folder keeps this run's XML file and its relative package path apart
            // from any other run.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            UpdatesDataSet xml = Updates("core", "1.0.0.0");
            xml.ABUpdates[0].FilePath = "core.zip";
            xml.WriteXml(Path.Combine(folder, "updates.xml"));
            // Adding from a file resolves the relative FilePath against the file's own folder, so
            // "core.zip" is read back as a full path in that folder.
            api.AddUpdates(Path.Combine(folder, "updates.xml"));
            Assert.Equal(Path.Combine(folder, "core.zip"), api.GetUpdates("core", false).ABUpdates[0].FilePath);
            api.AddUpdates(Updates("core", "1.0.0.0", "addin", "2.0", "core", "2.0"));

            UpdatesDataSet.ABUpdatesRow core = api.GetUpdates("core", false).ABUpdates[0];
            Assert.Equal("/u/0", core.FilePath);
            Assert.Equal(2, api.GetUpdates("core", false).ABUpdates.Count);
            // Version 2 matches both "2.0" rows, addin and core, which shows that short versions
            // are stored with all four parts.
            Assert.Equal(2, api.GetUpdates(2, 0, 0, 0, false).ABUpdates.Count);
            Assert.Equal("core", api.GetUpdates(core.UpdateID, true).ABUpdates[0].CodeName);
            // GetVersions lists each stored version once; here that gives two values, in ascending
            // order.
            Assert.Equal(new[] { "1.0.0.0", "2.0.0.0" }, api.GetVersions());

            api.RemoveUpdates(core.UpdateID);
            // Removing by version 2.0 drops both rows at that version, which together with the
            // removal by ID leaves nothing.
            api.RemoveUpdates(new Version(2, 0));
            Assert.Empty(api.GetVersions());
            api.AddUpdates(Updates("addin", "3.0"));
            api.RemoveUpdates("addin");
            Assert.Empty(api.GetVersions());
            // "one" cannot be parsed as a version, so the whole add is refused.
            Assert.Throws<UpdateDataException>(() => api.AddUpdates(Updates("bad", "one")));
        }

        [Fact]
        public void PendingAreNewerThanTheVersionWithTheSelfUpdateFilter()
        {
            // SelfUpdate: 0 for the first, 2 for the second, 0 for the third.
            api.AddUpdates(Updates("old", "1.0.0.0", "self", "1.5.0.0", "new", "2.0.0.0"));
            UpdatesDataSet disabled = Updates("off", "3.0");
            disabled.ABUpdates[0].IsEnabled = false;
            api.AddUpdates(disabled);
            // The client is at 1.0, so self (1.5) and new (2.0) are newer. GetPending keeps only
            // the SelfUpdate 0 row, while GetPending2 with its last flag set keeps only the
            // SelfUpdate 2 row. The disabled 3.0 row appears only when the fifth argument is
            // false, as in the query from version 2.
            Assert.Equal("new", Assert.Single(api.GetPending(1, 0, 0, 0, true).ABUpdates.Select())["CodeName"]);
            Assert.Equal("self", Assert.Single(api.GetPending2(1, 0, 0, 0, true, true).ABUpdates.Select())["CodeName"]);
            Assert.Equal("off", Assert.Single(api.GetPending(2, 0, 0, 0, false).ABUpdates.Select())["CodeName"]);
        }

        [Fact]
        public void AddFromPlainXmlStoresEachValueInItsColumn()
        {
            // As SOAP hands it on: a DataSet sent without its schema has only the columns given, in their order.
            UpdatesDataSet plain = (UpdatesDataSet)new XmlSerializer(typeof(UpdatesDataSet)).Deserialize(new StringReader(
                "<UpdatesDataSet><ABUpdates><CodeName>dsC</CodeName><Version>6.2</Version><IsEnabled>true</IsEnabled><FilePath>/srv/c.zip</FilePath></ABUpdates></UpdatesDataSet>"));
            api.AddUpdates(plain);
            UpdatesDataSet.ABUpdatesRow stored = api.GetUpdates("dsC", true).ABUpdates[0];
            Assert.Equal(new object[] { "6.2.0.0", "/srv/c.zip" }, new object[] { stored.Version, stored.FilePath });
        }

        [Fact]
        public void ModifyChangesOnlyTheFourModifiableItems()
        {
            api.AddUpdates(Updates("core", "1.0.0.0"));
            UpdatesDataSet changed = api.GetUpdates("core", false);
            UpdatesDataSet.ABUpdatesRow row = changed.ABUpdates[0];
            row.IsEnabled = false;
            row.SelfUpdate = 1;
            row.Filter = "filter";
            row.Precondition = "pre";
            row.CodeName = "renamed";
            row.Version = "9.0";
            row.FilePath = "/elsewhere";
            // Only IsEnabled, SelfUpdate, Filter and Precondition are taken from the sent row. The
            // new code name, version and path are dropped.
            api.ModifyUpdates(changed);

            // The row is now disabled, so the enabled-only query for core finds nothing. The row
            // is therefore read back by its ID to check each column.
            Assert.Empty(api.GetUpdates("core", true).ABUpdates.Select());
            UpdatesDataSet.ABUpdatesRow stored = api.GetUpdates(row.UpdateID, false).ABUpdates[0];
            Assert.Equal(new object[] { "core", "1.0.0.0", false, 1, "filter", "pre", "/u/0" },
                new object[] { stored.CodeName, stored.Version, stored.IsEnabled, stored.SelfUpdate, stored.Filter, stored.Precondition, stored.FilePath });
            // An ID with no stored row makes the whole modify fail.
            row.UpdateID = 99;
            Assert.Throws<UpdateDataException>(() => api.ModifyUpdates(changed));
        }

        [Fact]
        public void LogIsFilteredByUpdateVersionAndCodeName()
        {
            api.AddUpdates(Updates("core", "1.0.0.0", "core", "2.0.0.0", "addin", "1.0.0.0"));
            api.LogUpdate("core", "pc1", DateTime.Now, true, null);
            api.LogUpdate("addin", "pc2", DateTime.Now, false, "failed");
            long coreID = api.GetUpdates(2, 0, 0, 0, false).ABUpdates[0].UpdateID;

            Assert.Equal(2, api.GetLog().Rows.Count);
            Assert.Equal("pc1", Assert.Single(api.GetLog(coreID).Select())["MachineName"]);
            Assert.Equal("pc2", Assert.Single(api.GetLog(new Version(1, 0, 0, 0)).Select())["MachineName"]);
            Assert.Equal("failed", Assert.Single(api.GetLog("addin").Select())["Details"]);
            // A code name with no stored update cannot be logged.
            Assert.Throws<UpdateDataException>(() => api.LogUpdate("none", "pc1", DateTime.Now, true, null));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using SelraNia.Common.Config;
using SelraNia.Common.DataSets;
using SelraNia.Common.Entities;
using SelraNia.Common.Logging;
using SelraNia.Common.Types;

namespace SelraNia.Server.Data
{
    /// <summary>
    /// The gauges: each counts among the user's items (those that the search of the user's items
    /// finds) the ones it selects.
    /// </summary>
    public static class GaugeCommands
    {
        private static readonly string[] Names = { "Open items", "Overdue items", "Completed items" };

        /// <summary>
        /// The gauge's figure computed from the user's documents.
        /// </summary>
        public static GaugeDetails ExecuteGauge(int gaugeID, long accountID)
        {
            if (gaugeID < 1 || gaugeID > Names.Length)
            {
                throw new LogicException(string.Format("Gauge {0} does not exist.", gaugeID), ServerErrorCodes.GeneralError);
            }
            List<Doc> docs = GlobalSettings.Logic.DocLogic.GetDocs(GlobalSettings.Logic.SearchLogic.PerformSearch(accountID, SearchLogic.USER_ITEMS_SEARCH_ID));
            GaugeDetails gauge = Gauge(gaugeID);
            gauge.Value = docs.Count(doc => Counts(gaugeID, doc));
            gauge.Total = docs.Count;
            return gauge;
        }

        public static GaugeDetails[] GetAvailableGauges()
        {
            return Enumerable.Range(1, Names.Length).Select(Gauge).ToArray();
        }

        private static GaugeDetails Gauge(int gaugeID)
        {
            return new GaugeDetails { GaugeID = gaugeID, Name = Names[gaugeID - 1] };
        }

        /// <summary>
        /// Open items are neither completed nor cancelled; overdue ones are open past their due date.
        /// </summary>
        private static bool Counts(int gaugeID, Doc doc)
        {
            DocDataSet.ABDocsRow row = doc.Data.ABDocs[0];
            bool open = doc.Status != StatusEnum.Completed && doc.Status != StatusEnum.Cancelled;
            switch (gaugeID)
            {
                case 1:
                    return open;
                case 2:
                    return open && !row.IsDueDateNull() && !Entity.IsNullDate(row.DueDate) && row.DueDate < DateTime.Now;
                default:
                    return doc.Status == StatusEnum.Completed;
            }
        }
    }
}

using System;
using SelraNia.Common.Types;

namespace SelraNia.Server.Data
{
    public static class GaugeCommands
    {
        /// <summary>
        /// The gauge's figure computed from the user's documents.
        /// </summary>
        public static GaugeDetails ExecuteGauge(int gaugeID, long accountID) => throw new NotImplementedException();

        public static GaugeDetails[] GetAvailableGauges() => throw new NotImplementedException();
    }
}

using System;
using SelraNia.Common.DataSets;

namespace SelraNia.Server.Logic
{
    /// <summary>
    /// What changed for a principal since it last asked.
    /// </summary>
    public class PollingLogic
    {
        public bool HasUpdates(long principalID) => throw new NotImplementedException();

        public PollingDataSet GetUpdates(long principalID) => throw new NotImplementedException();
    }
}

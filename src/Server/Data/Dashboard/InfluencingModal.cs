using System;
using System.Collections.Generic;
using SelraNia.Common.Types;

namespace SelraNia.Server.Data.Dashboard
{
    public class InfluencingModal
    {
        public static readonly InfluencingModal Modal = new InfluencingModal();

        /// <summary>
        /// The values that the value of an influencing field of the template sets in other fields.
        /// </summary>
        public List<IDValue> GetInfluencingValuesByStr(long accountID, long templateID, long fieldID, string value) => throw new NotImplementedException();
    }
}

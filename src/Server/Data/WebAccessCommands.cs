using System;
using SelraNia.Common.Types;

namespace SelraNia.Server.Data
{
    public static class WebAccessCommands
    {
        public static GridItemDetails GetGridItemDetails(long docID, long accountID) => throw new NotImplementedException();
    }
}

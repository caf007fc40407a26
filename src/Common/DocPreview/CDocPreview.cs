using System;
using SelraNia.Common.ClientDataSets;

namespace SelraNia.Common.DocPreview
{
    public enum PreviewHost
    {
        ActionWall = 1
    }

    public static class CDocPreview
    {
        /// <summary>
        /// The HTML preview of the client document for the host, in the current UI culture.
        /// </summary>
        public static string HostPreview(CDocDataSet ds, PreviewHost host) => throw new NotImplementedException();
    }
}

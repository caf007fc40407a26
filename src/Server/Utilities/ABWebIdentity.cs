using System;
using System.Security.Principal;

namespace SelraNia.Server.Utilities
{
    /// <summary>
    /// The identity of a user whom the host authenticated, by login name.
    /// </summary>
    public class ABWebIdentity : IIdentity, IDisposable
    {
        public ABWebIdentity(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public string AuthenticationType
        {
            get { return "Basic"; }
        }

        public bool IsAuthenticated
        {
            get { return true; }
        }

        /// <summary>
        /// Holds no handle; the identity stays usable for the rest of the request.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

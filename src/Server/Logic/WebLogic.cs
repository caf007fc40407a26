using System;
using SelraNia.Common.ServerAvailability;

namespace SelraNia.Server.Logic
{
    public class WebLogic
    {
        public static ServerResponse Handshake()
        {
            return new ServerResponse { ServerVersion = ConfigLogic.GetVersion(), ServerTime = DateTime.Now };
        }
    }
}

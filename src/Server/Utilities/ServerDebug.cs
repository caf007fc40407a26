using System;
using SelraNia.Common.Config;

namespace SelraNia.Server.Utilities
{
    [Flags]
    public enum DebugFlags
    {
        None = 0,
        Session = 1
    }

    /// <summary>
    /// Debug output switched on by the DebugFlags setting (for example "Session").
    /// </summary>
    public static class ServerDebug
    {
        public static bool Debug(DebugFlags flag)
        {
            DebugFlags flags;
            return Enum.TryParse(ConfigReader.GetValue("DebugFlags", "None"), out flags) && (flags & flag) != 0;
        }
    }
}

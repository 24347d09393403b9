// Stands in for the usage-metering client (ApiV3DataAdaptor.Metering.ToolMetering); it sends nothing.
using System;
using System.Collections.Generic;

namespace ApiV3DataAdaptor.Metering
{
    public static class ToolMetering
    {
        /// <summary>Would report a usage event (tool, instance id, flag, action, detail) to the metering server.</summary>
        public static void SendBevoEvent(string tool, Guid id, bool flag, string action, string detail)
        {
        }

        /// <summary>Would send a usage tail (version, key and value) to the metering server, without waiting.</summary>
        public static void SendMeteringTailAsync(string version, KeyValuePair<string, string> tail)
        {
        }
    }
}

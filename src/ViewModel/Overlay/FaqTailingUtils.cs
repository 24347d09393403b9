using System;
using System.Collections.Generic;
using ApiV3DataAdaptor.Metering;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Overlay
{
    public static class FaqTailingUtils
    {
        /// <summary>
        /// The version to use when sending tails in the style required for
        /// the MeteringClient
        /// </summary>
        private const string METERING_TAIL_VERSION = "fb2";

        /// <summary>
        /// The key to be used when sending tails in the style required for
        /// the MeteringClient
        /// </summary>
        private const string METERING_TAIL_KEY = "faq";

        /// <summary>
        /// The format string to use when sending tails in the style required for
        /// the MeteringClient
        /// </summary>
        private const string METERING_TAIL_FORMAT = "#{0},{1}";

        /// <summary>
        /// Sends a fire-and-forget usage tail keyed "faq" with the value "#&lt;first 7 chars of
        /// id&gt;,&lt;action&gt;". For example, an id starting "1a2b3c4d-..." with action "view"
        /// gives "#1a2b3c4,view".
        /// </summary>
        public static void SendMeteringTail(Guid id, string action)
        {
            // Guid.ToString() gives the 36-character "D" format, so the substring always has 7
            // characters. The 7 characters are the start of the first hyphen-free block.
            var idShort = id.ToString().Substring(0, 7);
            ToolMetering.SendMeteringTailAsync(METERING_TAIL_VERSION,
                new KeyValuePair<string, string>(METERING_TAIL_KEY,
                    string.Format(METERING_TAIL_FORMAT, idShort, action)));
        }
    }
}

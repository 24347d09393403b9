/*
 * Offers a fixed list of fifteen time zones to the autocomplete. Each entry's key is a city name,
 * its description the zone's name, and its category the region it is grouped under. The typed text
 * is ignored, so every request gets the same list, built at once by the base class.
 */
using System.Collections.Generic;
using System.Linq;
using Talrotro.FunctionBuilder.Common.Tuples;

namespace Talrotro.FunctionBuilder.Services.SetProvider
{
    /// <summary>The time zones intraday times can be given in, each with its region as category.</summary>
    public class TimeZoneService : FixedSetProviderService
    {
        /// <summary>
        /// Each row holds the key, then the description, then the category. Frankfurt and Zurich
        /// share a description but keep distinct keys, and GMT has a null category, so it belongs
        /// to no region.
        /// </summary>
        private static readonly string[][] Zones =
        {
            new[] { "New York", "US Eastern time", "Americas" },
            new[] { "Chicago", "US Central time", "Americas" },
            new[] { "Los Angeles", "US Pacific time", "Americas" },
            new[] { "Toronto", "Canadian Eastern time", "Americas" },
            new[] { "Sao Paulo", "Brasilia time", "Americas" },
            new[] { "London", "UK time", "Europe" },
            new[] { "Frankfurt", "Central European time", "Europe" },
            new[] { "Zurich", "Central European time", "Europe" },
            new[] { "Moscow", "Moscow time", "Europe" },
            new[] { "Tokyo", "Japan time", "Asia/Pacific" },
            new[] { "Hong Kong", "Hong Kong time", "Asia/Pacific" },
            new[] { "Singapore", "Singapore time", "Asia/Pacific" },
            new[] { "Mumbai", "India time", "Asia/Pacific" },
            new[] { "Sydney", "Australian Eastern time", "Asia/Pacific" },
            new[] { "GMT", "Greenwich mean time", null },
        };

        protected override IEnumerable<KeyDescriptionTuple> CreateValues(string typedText)
        {
            // typedText is not used. The lazy Select is made into a list by BeginGetValuesOfSet,
            // so each request creates fifteen new tuples.
            return Zones.Select(z => new KeyDescriptionTuple { Key = z[0], Description = z[1], Category = z[2], Action = KeyDescriptionActionEnum.UseKey });
        }
    }
}

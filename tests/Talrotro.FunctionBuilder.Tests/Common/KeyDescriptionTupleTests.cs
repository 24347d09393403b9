using System.Linq;
using Talrotro.FunctionBuilder.Common.Tuples;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Common
{
    public class KeyDescriptionTupleTests
    {
        private static KeyDescriptionTuple Kdt(string key, string description = null, bool isNotFilterable = false)
        {
            return new KeyDescriptionTuple { Key = key, Description = description, IsNotFilterable = isNotFilterable };
        }

        [Fact]
        public void KeyStartMatchesComeFirstThenOtherMatchesInListOrder()
        {
            var tuples = new[]
            {
                Kdt("LAST_PRICE", "Last price"),
                Kdt("CHG_PX_1D", "Price change"),
                Kdt("PX_LAST", "Last price"),
                Kdt("VOLUME", "Volume traded"),
                Kdt("EDITOR", isNotFilterable: true),
            }.ToList();

            var matches = KeyDescriptionTuple.GetMatchingTuplesWithKeyStartPreference(tuples, "px");
            Assert.Equal(new[] { "PX_LAST", "EDITOR", "CHG_PX_1D" }, matches.Select(kdt => kdt.Key));

            matches = KeyDescriptionTuple.GetMatchingTuplesWithKeyStartPreference(tuples, "price");
            Assert.Equal(new[] { "EDITOR", "LAST_PRICE", "CHG_PX_1D", "PX_LAST" }, matches.Select(kdt => kdt.Key));

            Assert.True(KeyDescriptionTuple.GetMatchingTuplesWithKeyStartPreference(tuples, "Volume").Single(kdt => kdt.Key == "VOLUME").IsExactMatch);
            Assert.Equal(tuples, KeyDescriptionTuple.GetMatchingTuplesWithKeyStartPreference(tuples, " "));
        }
    }
}

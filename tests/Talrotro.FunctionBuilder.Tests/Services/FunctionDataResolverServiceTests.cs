/*
 * Tests that FunctionDataResolverService uses an IExternalValueService to fill the ExternalValue
 * of parameter values whose text is an Excel cell reference, and that it keeps what it got until
 * DropCache. Sheet is a fake service that maps reference text to cell content and counts its
 * calls. NewData builds one Security value "$B$2" and two Fields values, and ExternalValues reads
 * back one list for each value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Enumerations;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Data;
using Talrotro.FunctionBuilder.Metadata.Elements;
using Talrotro.FunctionBuilder.Metadata.Parsers;
using Talrotro.FunctionBuilder.Services.FunctionDataResolver;
using Xunit;

namespace Talrotro.FunctionBuilder.Tests.Services
{
    public class FunctionDataResolverServiceTests
    {
        /// <summary>A spreadsheet with a few cells.</summary>
        private class Sheet : IExternalValueService
        {
            /// <summary>
            /// The keys are reference text exactly as typed, e.g. "$B$2"; text that is not among
            /// them resolves to null.
            /// </summary>
            public readonly Dictionary<string, string> Cells = new Dictionary<string, string>();
            /// <summary>
            /// Counts calls, one for each call however many values it carries; the cache test uses
            /// it to show that the second resolve asked nothing.
            /// </summary>
            public int Requests;

            public Task<IEnumerable<ExternalValue>> GetExternalValueAsync(IEnumerable<ExternalValue> evs)
            {
                Requests++;
                // ToList runs the lookups now, so a later change to Cells does not alter an answer
                // already returned.
                return Task.FromResult(evs.Select(ev => new ExternalValue
                {
                    UniqueIdentifier = ev.UniqueIdentifier,
                    TextValue = ev.TextValue,
                    ResolvedValue = Cells.TryGetValue(ev.TextValue, out var value) ? value : null
                }).ToList().AsEnumerable());
            }
        }

        private static FunctionData NewData()
        {
            // A parameter with only an Id attribute; the other constructor arguments are null or
            // empty.
            ParameterMetadata Parameter(string id) => new ParameterMetadata(new XElement("Parameter", new XAttribute("Id", id)), null, new Dictionary<string, XElement>(), null);
            var data = FunctionData.NewFrom(null, Parameter("Security"), "$B$2");
            data.Parameters.Values.Single().Values.OfType<ParameterValueData>().Single().IsValueLiteral = true;
            data.Parameters.Add(Parameter("Fields"), new ParameterData(new[]
            {
                new ParameterValueData { StringValue = "PX_LAST" },
                new ParameterValueData { StringValue = "A1" }
            }));
            return data;
        }

        private static List<List<string>> ExternalValues(FunctionData data)
        {
            // One list for each parameter value; the test reads index 0 as Security's value and
            // indexes 1 and 2 as PX_LAST and A1.
            return data.Parameters.Values.SelectMany(pd => pd.Values).Select(v => v.ExternalValue).ToList();
        }

        [Fact]
        public void CellReferencesGetTheirCellsValueWhichIsKeptUntilTheCacheIsDropped()
        {
            var sheet = new Sheet();
            sheet.Cells["$B$2"] = "IBM US Equity";
            var resolver = new FunctionDataResolverService(sheet, new ExternalValueReferenceParser { HostingApp = HostingAppEnum.Excel });

            var data = NewData();
            resolver.ResolveExternalValues(data);
            var values = ExternalValues(data);
            Assert.Equal(new[] { "IBM US Equity" }, values[0]);
            Assert.Empty(values[1]);
            Assert.Empty(values[2]);

            // Even after the cell changes, fresh data still gets the first answer and the sheet
            // has been asked only once, so the result came from the cache.
            sheet.Cells["$B$2"] = "MSFT US Equity";
            data = NewData();
            resolver.ResolveExternalValues(data);
            Assert.Equal(new[] { "IBM US Equity" }, ExternalValues(data)[0]);
            Assert.Equal(1, sheet.Requests);

            // After DropCache the next resolve asks the sheet again and picks up the new cell
            // content.
            resolver.DropCache();
            resolver.ResolveExternalValues(data);
            Assert.Equal(new[] { "MSFT US Equity" }, ExternalValues(data)[0]);
        }
    }
}

// Stands in for the spreadsheet: the values of its cells, from a table the host (or a test) fills, and its named ranges (none).
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.Interfaces;
using Talrotro.FunctionBuilder.Metadata.Interfaces;

namespace Talrotro.FunctionBuilder.DataServer
{
    /// <summary>
    /// Resolves a value through the tables: a literal (unquoted) cell reference to its cell's value, a
    /// literal range name to the value of the cell it refers to, a quoted value to itself; anything
    /// else to null.
    /// The named ranges are also the literal values the lists offer.
    /// </summary>
    public class Spreadsheet : IExternalValueService, ILiteralValueConcurrentDictionary
    {
        /// <summary>Cell values by address written without "$" ("B2", "Sheet2!C3"); case is ignored.</summary>
        public ConcurrentDictionary<string, string> Cells { get; } = new ConcurrentDictionary<string, string>(ServerData.IgnoreCase);

        /// <summary>Range names and the address each refers to ("Ticker" = "$B$2").</summary>
        public ConcurrentDictionary<string, string> Names { get; } = new ConcurrentDictionary<string, string>(ServerData.IgnoreCase);

        public ICollection<string> Keys
        {
            get { return Names.Keys; }
        }

        public string this[string key]
        {
            get { return key != null && Names.TryGetValue(key, out var address) ? address : null; }
        }

        public bool ContainsKey(string key)
        {
            return key != null && Names.ContainsKey(key);
        }

        public Task<IEnumerable<ExternalValue>> GetExternalValueAsync(IEnumerable<ExternalValue> evs)
        {
            var results = evs.Select(ev => new ExternalValue
            {
                UniqueIdentifier = ev.UniqueIdentifier,
                TextValue = ev.TextValue,
                IsValueLiteral = ev.IsValueLiteral,
                ResolvedValue = ev.IsValueLiteral ? ReadCell(this[ev.TextValue?.Trim()] ?? ev.TextValue) : ev.TextValue
            }).ToList();
            return Task.FromResult<IEnumerable<ExternalValue>>(results);
        }

        private string ReadCell(string address)
        {
            return address != null && Cells.TryGetValue(address.Replace("$", string.Empty).Trim(), out var value) ? value : null;
        }
    }
}

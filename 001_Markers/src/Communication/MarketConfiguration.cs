using System;
using System.Collections.Generic;
using System.Linq;

namespace Markers.Communication
{
    /// <summary>
    /// a collection of <see cref="MarketDefinition"/> classes. What tells us, what is the state of a particular market.
    /// </summary>
    public class MarketConfiguration
    {
        /// <summary>
        /// .. the number of rows, which is actually the number of markets retrieved with a particular user login name
        /// </summary>
        public Int32 Count { get { return rows.Count; } }

        /// <summary>
        /// adding a row, in our case a single existing or a new <see cref="MarketDefinition"/>
        /// </summary>
        /// <param name="row">the <see cref="MarketDefinition"/>, that will be added to the (already existing) collection</param>
        public void AddRow(MarketDefinition row)
        {
            // Uses reference equality, as MarketDefinition does not override Equals, so two
            // separate objects with the same Code can both be added.
            if (!rows.Contains(row))
            {
                rows.Add(row);
            }
        }
        /// <summary>
        /// removing a row, in our case a single <see cref="MarketDefinition"/> from the existing one
        /// </summary>
        /// <param name="row">the <see cref="MarketDefinition"/>, that will be removed from the collection</param>
        internal void RemoveRow(MarketDefinition row)
        {
            // Remove would already return false for a missing row, so this check only avoids a
            // second scan in spirit; the result is the same.
            if (rows.Contains(row))
            {
                rows.Remove(row);
            }
        }

        /// <summary>
        /// to iterate over the collected markets
        /// </summary>
        public IEnumerable<MarketDefinition> Rows
        {
            get { return rows; }
        }

        /// <summary>
        /// Protected and replaceable by the constructor, so derived types and the caller's list can
        /// share this storage.
        /// </summary>
        protected List<MarketDefinition> rows = new List<MarketDefinition>();
        /// <summary>
        /// constructor for globally (in-process) used markets included in the initial collection.
        /// </summary>
        /// <param name="list">an existing list of <see cref="MarketDefinition"/> instances, that the newly created one was based upon</param>
        public MarketConfiguration(List<MarketDefinition> list = null)
        {
            if (list != null)
            {
                // The passed list is kept by reference, not copied; later changes to it through
                // either side are visible to both.
                this.rows = list;
            }
        }

        /// <summary>
        /// a market definition class to control the state of the single markets
        /// </summary>
        public class MarketDefinition
        {
            public string Code { get; internal set; }
            public string Prefix { get; internal set; }
            public string Name { get; internal set; }
            public string Currency { get; internal set; }
            public Int32 BestLevel { get; internal set; }
            public MarketStatus Status { get; internal set; }
            public Int64 Position { get; internal set; }

            public MarketDefinition()
            {
                this.Position = 0;
            }
        }

        /// <summary>
        /// Returns the first match by exact, case-sensitive Code, or null when none is found.
        /// </summary>
        public MarketDefinition TryGetDefinition(string marketCode)
        {
            return rows.FirstOrDefault(item => item.Code == marketCode);
        }

    }
}

using System;
using System.Collections.Generic;

namespace Markers.View
{
    /// <summary>
    /// The layouts of a restored view, per window Guid, waiting for their windows to be built. The
    /// Guids of the main window and the fixed finder panels are the same in every session, so their
    /// saved layouts find them again.
    /// </summary>
    public class PendingLayoutItemCache
    {
        private static readonly Guid mainWindowId = new Guid("68025001-a9b6-4fca-98d0-416b82fdcbaa");
        private static readonly Guid currencyFinderId = new Guid("0bcf6439-6c19-4a3a-bf47-c766936e0c6b");
        private static readonly Guid indexShareFinderId = new Guid("1f6208b1-7199-48f6-b6d2-39ecce3de013");
        private static readonly Guid expiredShareFinderId = new Guid("170796b3-2f3e-4096-949e-14fe3cd7e87a");
        private static readonly Guid rawMaterialFinderId = new Guid("60f14bac-4043-4b72-930e-ebf1fff4ddcc");
        private static readonly Guid strategyFinderId = new Guid("00000005-0000-0000-0000-000000000005");

        private Dictionary<Guid, string> layouts = new Dictionary<Guid, string>();

        public Guid MainWindowId { get { return mainWindowId; } }
        public Guid CurrencyFinderId { get { return currencyFinderId; } }
        public Guid IndexShareFinderId { get { return indexShareFinderId; } }
        public Guid ExpiredShareFinderId { get { return expiredShareFinderId; } }
        public Guid RawMaterialFinderId { get { return rawMaterialFinderId; } }
        public Guid StrategyFinderId { get { return strategyFinderId; } }

        /// <summary>
        /// Replaces the cache with a copy of the given layouts.
        /// </summary>
        public void ResetCache(Dictionary<Guid, string> content)
        {
            layouts = new Dictionary<Guid, string>(content);
        }

        /// <summary>
        /// The layout kept for the window, or string.Empty when there is none.
        /// </summary>
        public string TryGetPendingLayout(Guid id)
        {
            string layout;
            return layouts.TryGetValue(id, out layout) ? layout : String.Empty;
        }
    }
}

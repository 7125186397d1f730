using System.Collections.Generic;
using Markers.Base;

namespace Markers.Model
{
    /// <summary>
    /// The data permissions of a market item: one flag per interval from the ticker list, and an
    /// overall flag that a permission error of the server clears.
    /// </summary>
    public class PermissionSet
    {
        private readonly Dictionary<Interval, bool> permissions = new Dictionary<Interval, bool>();

        public PermissionSet()
        {
            IsPermission = true;
        }

        public bool IsPermission { get; set; }

        public void Add(Interval interval, bool permission)
        {
            permissions[interval] = permission;
        }

        /// <summary>
        /// Null when the ticker list gave no flag for the interval.
        /// </summary>
        public bool? HasPermission(Interval interval)
        {
            bool permission;
            return permissions.TryGetValue(interval, out permission) ? permission : (bool?)null;
        }
    }
}

/*
 * Event data that carries a sequence of changed items of type T, stored as the reference passed in
 * and not copied.
 */
using System;
using System.Collections.Generic;

namespace Markers.Model
{
    public class DataUpdatedEventArgs<T> : EventArgs
    {
        public IEnumerable<T> ChangeSet { get; protected set; }
        public DataUpdatedEventArgs(IEnumerable<T> data)
        {
            this.ChangeSet = data;
        }
    }
}

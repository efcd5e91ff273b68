using System;
using System.Windows;

namespace Search.UI.Controls
{
    /// <summary>
    ///     Starting position info
    /// </summary>
    internal class StartingPositionInfo
    {
        /// <summary>
        /// Area where the result control starts, in the coordinates its caller uses.
        /// </summary>
        public Rect Rect;

        /// <summary>
        ///     Weak reference to search result control
        /// </summary>
        public WeakReference SearchResultControl;
    }
}

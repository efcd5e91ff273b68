/*
 * Flag values that combine with bitwise OR; None is zero and Hyperlink is the lowest bit.
 */
using System;

namespace Search.Configuration.Model
{
    [Flags]
    public enum DisplayAttributes
    {
        None = 0,
        Hyperlink = 1 << 0
    }
}

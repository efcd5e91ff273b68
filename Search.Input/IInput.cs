/*
 * Holds an input batch as an untyped object list that SetData replaces wholesale.
 */
#region Using Directives

using System.Collections.Generic;

#endregion

namespace Search.Input
{
    public interface IInput
    {
        IList<object> Data { get; }

        void SetData(IList<object> data);
    }
}

/*
 * Stores an ink batch as the list given to SetData, kept by reference and returned by Data.
 */
using System.Collections.Generic;

namespace Search.Input.Ink
{
    public class InkInput : IInput
    {
        private IList<object> _dataList;

        public IList<object> Data => _dataList;

        public void SetData(IList<object> data)
        {
            _dataList = data;
        }
    }
}

using System.Collections;
using System.Collections.Generic;

namespace DXGraphics
{
    /// <summary>
    /// Values stored under integer indices with gaps allowed; foreach yields the stored values.
    /// </summary>
    public class SparseArray : IEnumerable
    {
        private SortedDictionary<int, object> values = new SortedDictionary<int, object>();

        public object this[int index]
        {
            get { object value; values.TryGetValue(index, out value); return value; }
            set { values[index] = value; }
        }

        public IEnumerator GetEnumerator()
        {
            return values.Values.GetEnumerator();
        }
    }
}

using System.Collections.Generic;

namespace kernel
{
    /// <summary>
    /// A list with a current position, to move to the previous and next items.
    /// </summary>
    public class NavigationList<T> : List<T>
    {
        public int CurrentIndex { get; set; }
    }
}

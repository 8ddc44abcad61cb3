using System;

namespace Ozeki.MediaGateway
{
    /// <summary>
    /// Event arguments that carry one item.
    /// </summary>
    public class GenericEventArgs<T> : EventArgs
    {
        public GenericEventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; private set; }
    }
}

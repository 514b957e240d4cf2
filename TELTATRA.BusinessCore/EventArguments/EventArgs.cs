/*
 * Event arguments that carry one item of type T, fixed at construction.
 */
using System;

namespace TELTATRA.BusinessCore.EventArguments
{
    public class EventArgs<T> : EventArgs
    {
        public EventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; }
    }
}

using System;
using System.Collections.Generic;

namespace TELTATRA.BusinessCore.Helpers
{
    /// <summary>
    /// A value that threads update one at a time.
    /// </summary>
    public class Concurrent<T>
    {
        private readonly object _sync = new object();
        private T _value;

        public Concurrent(T initial)
        {
            _value = initial;
        }

        public T Value
        {
            get
            {
                lock (_sync)
                {
                    return _value;
                }
            }
        }

        /// <summary>
        /// Replaces the value by update(value); false, and nothing changes, when the new value
        /// equals the current one.
        /// </summary>
        public bool TryUpdate(Func<T, T> update)
        {
            lock (_sync)
            {
                var newValue = update(_value);
                if (EqualityComparer<T>.Default.Equals(newValue, _value))
                {
                    return false;
                }

                _value = newValue;
                return true;
            }
        }
    }
}

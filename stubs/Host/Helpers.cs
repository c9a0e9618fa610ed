// Stands in for the host application's sequence helpers.
using System;
using System.Collections.Generic;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class EnumerableHelper
    {
        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
                action(item);
        }
    }
}

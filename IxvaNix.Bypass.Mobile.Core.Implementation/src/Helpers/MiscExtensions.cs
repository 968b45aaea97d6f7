using System;
using System.Collections.Generic;
using System.Linq;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Helpers {
    public static class MiscExtensions
    {
        /// <summary>
        /// Takes the last N elements in a collection
        /// </summary>
        /// <typeparam name="T">the type associated with the IEnumerable</typeparam>
        /// <param name="source">data to be operated on</param>
        /// <param name="N">length of the array to be return</param>
        /// <returns>an IEnumerable</returns>

        public static IEnumerable<T> TakeLast<T>(this IEnumerable<T> source, int N)
        {
            return source.Skip(Math.Max(0, source.Count() - N));
        }
    }
}

using System.Collections.Generic;
using System.Linq;

using UnityEngine;

namespace Assets.Scripts.Utils
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Returns random element from IEnumerable.
        /// </summary>
        public static T GetRandomElement<T>(this IEnumerable<T> list)
        {
            if (list == null) return default(T);

            IList<T> aList = list as IList<T> ?? new List<T>(list);
            // For an empty sequence Random.Range(0, 0) returns 0, so indexing throws.
            return aList[Random.Range(0, aList.Count)];
        }

        /// <summary>
        /// Returns random element from list that is not the excluded element.
        /// </summary>
        public static T GetRandomElement<T>(this List<T> list, T excludedElement)
        {
            if (list == null) return default(T);

            var aList = new List<T>(list);
            // The excluded element is kept when it is the only one, so a one-item list returns it.
            // Remove drops only the first equal copy.
            if (aList.Count > 1 && aList.Contains(excludedElement))
            {
                aList.Remove(excludedElement);
            }

            return aList[Random.Range(0, aList.Count)];
        }

        /// <summary>
        /// Returns random element from list that is not in the exclude list.
        /// </summary>
        public static T GetRandomElement<T>(this List<T> list, IEnumerable<T> excludedElements)
        {
            if (list == null) return default(T);

            //get Except
            var aList = new List<T>(Enumerable.ToList(Enumerable.Except(list, excludedElements)));

            return aList[Random.Range(0, aList.Count)];
        }

        /// <summary>
        /// Returns amount of random elements from a list.
        /// </summary>
        public static List<T> GetRandomElements<T>(this IEnumerable<T> list, int amount)
        {
            if (list == null) return new List<T>();

            IList<T> aList = list as IList<T> ?? new List<T>(list);

            var cloneList = new List<T>(aList);
            var outputList = new List<T>();
            // An amount above the element count throws once cloneList is empty. Remove drops one
            // equal copy, so duplicate values can be picked more than once.
            for (var i = 0; i < amount; i++)
            {
                var element = cloneList[Random.Range(0, cloneList.Count)];
                outputList.Add(element);
                cloneList.Remove(element);
            }

            return outputList;
        }

        public static KeyValuePair<TK, TV> GetRandomElement<TK, TV>(this IDictionary<TK, TV> dictionary)
        {
            if (dictionary == null) { throw new System.NullReferenceException("Source dictionary is null."); }
            // ElementAt walks the dictionary, so the cost grows with its size.
            return Enumerable.ElementAt(dictionary, UnityEngine.Random.Range(0, dictionary.Count));
        }

        /// <summary>
        /// Checks if the Ienumerable is empty
        /// </summary>
        public static bool IsEmpty<T>(this IEnumerable<T> list)
        {
            // Sequences that are not lists are copied in full just to count them.
            IList<T> aList = list as IList<T> ?? new List<T>(list);
            return aList.Count <= 0;
        }

        /// <summary>
        /// Checks if the Ienumerable is null or empty
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> list)
        {
            return (list == null || !Enumerable.Any(list));
        }

        /// <summary>
        /// Combines both lists and returns a new list that only contains unique elements.
        /// </summary>
        public static List<T> CombineUnique<T>(this List<T> firstList, List<T> secondList)
        {
            var combinedSet = new HashSet<T>();

            foreach (var element in Enumerable.Concat(firstList, secondList))
            {
                if (combinedSet.Contains(element)) continue;

                combinedSet.Add(element);
            }

            // HashSet order is not guaranteed, so the result may not keep the input order.
            return Enumerable.ToList(combinedSet);
        }
    }
}

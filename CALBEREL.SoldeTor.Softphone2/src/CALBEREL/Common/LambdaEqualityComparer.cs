/*
 * Two IEqualityComparer implementations built from delegates: the first compares items by a
 * projected key, the second by a supplied equality function with an optional hash function. Both
 * treat identical references as equal and exactly one null as unequal.
 */
using System;
using System.Collections.Generic;

namespace CALBEREL.Common
{
    class LambdaEqualityComparer<TSource, TComparable> : IEqualityComparer<TSource>
    {
        private readonly Func<TSource, TComparable> _keyGetter;

        public LambdaEqualityComparer(Func<TSource, TComparable> keyGetter)
        {
            _keyGetter = keyGetter;
        }

        public bool Equals(TSource x, TSource y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null)
                return false;
            // object.Equals also handles null keys, so two items whose keys are both null compare
            // equal.
            return object.Equals(_keyGetter(x), _keyGetter(y));
        }

        public int GetHashCode(TSource obj)
        {
            // A null item hashes to int.MinValue and a null key to int.MaxValue, which keeps equal
            // items on equal hashes.
            if (obj == null) return int.MinValue;
            TComparable key = _keyGetter(obj);
            return key == null ? int.MaxValue : key.GetHashCode();
        }
    }

    class LambdaEqualityComparer<TSource> : IEqualityComparer<TSource>
    {
        private readonly Func<TSource, TSource, bool> _equals;
        private readonly Func<TSource, int> _hashCode;

        public LambdaEqualityComparer(Func<TSource, TSource, bool> equals, Func<TSource, int> hashcode = null)
        {
            _equals = equals;
            _hashCode = hashcode;
        }

        public bool Equals(TSource x, TSource y)
        {
            if (ReferenceEquals(x, y))
                return true;
            else if (x == null || y == null)
                return false;
            else
                return _equals(x, y);
        }

        public int GetHashCode(TSource obj)
        {
            // Without a hash delegate every non-null item hashes to 1, so dictionaries and sets
            // put all items in one bucket and compare them with _equals, making lookups linear.
            if (_hashCode != null)
                return _hashCode(obj);
            else if (obj == null) return 0;
            else return 1;
        }
    }
}

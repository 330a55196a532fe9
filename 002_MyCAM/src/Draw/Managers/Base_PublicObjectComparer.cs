/*
 * Lets cadex public objects act as dictionary or set keys: Equals delegates to IsEqual, and
 * GetHashCode delegates to a Base_PublicObjectHash whose result is cast to int.
 */
using System.Collections.Generic;

using cadex;

namespace MyCAM.Draw.Managers
{
    public class Base_PublicObjectComparer<T> : IEqualityComparer<T> where T : Base_PublicObject
    {
        public bool Equals(T x, T y)
        {
            return x.IsEqual(y);
        }

        public int GetHashCode(T obj)
        {
            Base_PublicObjectHash theHashFunction = new Base_PublicObjectHash();
            return (int)theHashFunction.Apply(obj);
        }
    }
}

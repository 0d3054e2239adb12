// Stand-in for the UnityScript runtime (UnityScript.Lang.Array, Boo.Lang.Runtime.RuntimeServices): a growable list and value equality.
using System.Collections.Generic;

namespace UnityScript.Lang
{
    public class Array
    {
        readonly List<object> items = new List<object>();

        public int length
        {
            get { return items.Count; }
        }

        public object this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public void Add(object value)
        {
            items.Add(value);
        }
    }
}

namespace Boo.Lang.Runtime
{
    public static class RuntimeServices
    {
        public static bool EqualityOperator(object lhs, object rhs)
        {
            if (lhs == null || rhs == null)
            {
                return lhs == rhs;
            }
            if (lhs is System.IConvertible && rhs is System.IConvertible && !(lhs is string) && !(rhs is string))
            {
                return System.Convert.ToDouble(lhs) == System.Convert.ToDouble(rhs);
            }
            return lhs.Equals(rhs);
        }
    }
}

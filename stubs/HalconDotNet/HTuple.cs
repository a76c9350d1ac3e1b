// Stand-in for HALCON's HTuple (HalconDotNet), which no registry here serves: a list of
// integers, reals, strings and pointers with the conversions and operators the library uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace HalconDotNet
{
    public class HTuple
    {
        // Each item is a long, a double, a string or an IntPtr.
        internal readonly List<object> Items;

        public HTuple() { Items = new List<object>(); }
        public HTuple(HTuple t) { Items = new List<object>(t.Items); }
        public HTuple(int v) { Items = new List<object> { (long)v }; }
        public HTuple(double v) { Items = new List<object> { v }; }
        public HTuple(string v) { Items = new List<object> { v }; }
        public HTuple(IntPtr v) { Items = new List<object> { v }; }
        internal HTuple(IEnumerable<object> items) { Items = items.ToList(); }
        public HTuple(double[] v) : this((IEnumerable<double>)v) { }
        internal HTuple(IEnumerable<double> items) : this(items.Select(v => (object)v)) { }
        internal HTuple(IEnumerable<int> items) : this(items.Select(v => (object)(long)v)) { }

        public int Length => Items.Count;

        public HTuple this[int index]
        {
            get { return new HTuple(new[] { Items[index] }); }
            set
            {
                while (Items.Count <= index) Items.Add(0L);
                Items[index] = value.Items[0];
            }
        }

        public double D => ToDouble(Items[0]);
        public int I => Items[0] is long l ? (int)l : (int)ToDouble(Items[0]);
        public string S => (string)Items[0];
        public IntPtr IP => (IntPtr)Items[0];

        public double[] ToDArr() => Items.Select(ToDouble).ToArray();

        static double ToDouble(object o) => o is long l ? l : (double)o;

        public static implicit operator HTuple(int v) => new HTuple(v);
        public static implicit operator HTuple(double v) => new HTuple(v);
        public static implicit operator HTuple(string v) => new HTuple(v);
        public static implicit operator HTuple(IntPtr v) => new HTuple(v);
        public static implicit operator HTuple(double[] v) => new HTuple(v);
        public static implicit operator int(HTuple t) => t.I;
        public static implicit operator double(HTuple t) => t.D;
        public static implicit operator IntPtr(HTuple t) => t.IP;

        // Element by element; a tuple of one element pairs with every element of the other.
        // Two integers give an integer (division truncates), as in HALCON.
        static HTuple Apply(HTuple a, HTuple b, Func<long, long, long> onInt, Func<double, double, double> onReal)
        {
            // Unlike HALCON, which raises an error when both tuples have more than one element and
            // their lengths differ, this stub cuts the result to the shorter length, so (1, 2, 3)
            // + (10, 20) gives (11, 22).
            int n = a.Length == 1 ? b.Length : b.Length == 1 ? a.Length : Math.Min(a.Length, b.Length);
            var r = new List<object>();
            for (int i = 0; i < n; i++)
            {
                object x = a.Items[a.Length == 1 ? 0 : i], y = b.Items[b.Length == 1 ? 0 : i];
                r.Add(x is long lx && y is long ly ? (object)onInt(lx, ly) : onReal(ToDouble(x), ToDouble(y)));
            }
            return new HTuple(r);
        }

        public static HTuple operator +(HTuple a, HTuple b) => Apply(a, b, (x, y) => x + y, (x, y) => x + y);
        public static HTuple operator -(HTuple a, HTuple b) => Apply(a, b, (x, y) => x - y, (x, y) => x - y);
        public static HTuple operator *(HTuple a, HTuple b) => Apply(a, b, (x, y) => x * y, (x, y) => x * y);
        public static HTuple operator /(HTuple a, HTuple b) => Apply(a, b, (x, y) => x / y, (x, y) => x / y);
        public static HTuple operator -(HTuple a) => Apply(0, a, (x, y) => x - y, (x, y) => x - y);

        public HTuple TupleConcat(HTuple t) => new HTuple(Items.Concat(t.Items));
        public HTuple TupleSelect(HTuple index) => new HTuple(index.Items.Select(i => Items[(int)(long)i]));
        public HTuple TupleLength() => new HTuple(Length);
        public HTuple TupleEqual(HTuple t) => new HTuple(Items.SequenceEqual(t.Items) ? 1 : 0);
        public HTuple TupleGreater(HTuple t) => new HTuple(Compare(t) > 0 ? 1 : 0);

        // Compares element by element, then by length, as HALCON orders tuples.
        int Compare(HTuple t)
        {
            for (int i = 0; i < Math.Min(Length, t.Length); i++)
            {
                int c = ToDouble(Items[i]).CompareTo(ToDouble(t.Items[i]));
                if (c != 0) return c;
            }
            return Length.CompareTo(t.Length);
        }
    }
}

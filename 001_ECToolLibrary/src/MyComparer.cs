/*
 * Lets byte arrays serve as dictionary keys by comparing contents. Two nulls are equal, and a null
 * never equals a non-null array. Equal arrays always get the same hash.
 */
using System.Collections.Generic;
using System.Linq;

namespace ECToolLibrary
{
    /// <summary>
    /// byte[] をキーにする辞書のために内容で比較する
    /// </summary>
    public class MyComparer : IEqualityComparer<byte[]>
    {
        public bool Equals(byte[] x, byte[] y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }
            return x.SequenceEqual(y);
        }

        public int GetHashCode(byte[] obj)
        {
            int hash = 17;
            foreach (byte b in obj)
            {
                // Example: {1, 2} hashes to (17 × 31 + 1) × 31 + 2 = 16370. Long arrays wrap
                // around in the default unchecked context.
                hash = hash * 31 + b;
            }
            return hash;
        }
    }
}

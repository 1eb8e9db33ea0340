/*
 * Keeps a set of object references as an array of chained buckets whose length is a power of two,
 * so a bucket index is the hash code masked with length minus one. Add and Member hash the same
 * way. Add appends a link only if no link in that chain has the same hash and the same reference.
 * Because T is a class, == here compares references, not Equals. There is no removal. The
 * enumerator visits buckets in index order and walks each chain in insertion order.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace Highscores2
{
    // This class provides a HashSet implementation by using 'ValueEnumerator'
    // This class is used internally for this component
    public class HashSet<T> : IEnumerable<T> where T : class
    {
        private Link[] hashArray;

        public HashSet() : this(256) { }

        public HashSet(int cap)
        {
            // cap & (cap - 1) clears the lowest set bit, so it is zero only for powers of two: 256
            // & 255 = 0, but 96 & 95 = 64.
            if (cap <= 0 || (cap & (cap - 1)) != 0)
                throw new ArgumentException("Capacity must be a power of two");

            hashArray = new Link[cap];
        }

        public void Clear()
        {
            // Clear drops all links by making a fresh 256-bucket array, whatever capacity the
            // constructor was given.
            hashArray = new Link[256];
        }

        public bool Member(T t)
        {
            int hc = t.GetHashCode();
            // Masking keeps only the low bits, so a negative hash code still gives an index in
            // range; for example, -1 with 256 buckets gives 255.
            int i = hc & (hashArray.Length - 1);

            for (Link l = hashArray[i]; l != null; l = l.next)
                if (l.hash == hc && l.t == t) return true;

            return false;
        }

        public bool Add(T t)
        {
            int hc = t.GetHashCode();
            int i = hc & (hashArray.Length - 1);

            // Passing the array slot by ref lets MaybeInsert store a new head link straight into
            // an empty bucket.
            return MaybeInsert(ref hashArray[i], hc, t);
        }

        /// <summary>
        /// Recurses along the chain through a ref to each next field. It returns false on a
        /// duplicate, or appends at the tail and returns true. The recursion depth equals the chain
        /// length.
        /// </summary>
        static private bool MaybeInsert(ref Link l, int hc, T t)
        {
            if (l == null)
            {
                l = new Link();
                l.hash = hc;
                l.t = t;
                return true;
            }

            if (l.hash == hc && l.t == t) return false;

            return MaybeInsert(ref l.next, hc, t);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return new ValueEnumerator(hashArray);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new ValueEnumerator(hashArray);
        }

        private class Link
        {
            internal int hash;
            internal T t;
            internal Link next;

            public Link() { }
        }

        /// <summary>
        /// ar is the bucket array, n is the next bucket to read and l is the current link; l starts
        /// null so the first MoveNext loads a bucket.
        /// </summary>
        private struct ValueEnumerator : IEnumerator<T>
        {
            Link[] ar;
            int n;
            Link l;

            internal ValueEnumerator(Link[] a)
            {
                ar = a;
                n = 0;
                l = null;
            }

            public T Current
            {
                get
                {
                    return l.t;
                }
            }

            #region IDisposable Members

            public void Dispose() { }

            #endregion

            #region IEnumerator Members

            object IEnumerator.Current
            {
                get
                {
                    return l.t;
                }
            }

            public bool MoveNext()
            {
                // Steps along the current chain first, and once that chain ends, scans forward to
                // the next non-empty bucket.
                if (l != null) l = l.next;
                while (l == null && n < ar.Length)
                    l = ar[n++];
                return l != null;
            }

            public void Reset()
            {
                l = null;
                n = 0;

            }

            #endregion
        }
    }
}

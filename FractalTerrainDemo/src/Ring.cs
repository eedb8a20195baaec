/*
 * Wraps an array as a circular sequence with a movable cursor. next and prev step the index modulo
 * the length, so walking past either end continues at the other. The grouping helpers build on
 * that wrap-around: each_cons2 hands out neighbouring pairs, including the last with the first.
 * each_n_tuple repositions the cursor at every n-th element and reads n items, so a final short
 * group borrows from the start.
 */
using System.Collections.Generic;
using NUnit.Framework;

namespace FractalTerrainDemo
{
    public class Ring<T>
    {
        public delegate void Functor_T_Array(T[] ntuple);
        private T[] array;
        private int index;

        /// <summary>
        /// Keeps the caller's array rather than copying it, so later edits to that array show
        /// through.
        /// </summary>
        public Ring(T[] array)
        {
            this.array = array;
            index = 0;
        }

        /// <summary>
        /// Shares the other ring's array but gets its own cursor.
        /// </summary>
        public Ring(Ring<T> other)
        {
            array = other.array;
            index = other.index;
        }

        public void reset(int index)
        {
            this.index = index;
        }

        public T current()
        {
            return array[index];
        }

        public T next()
        {
            index++;
            // On an empty array the modulo divides by zero and throws.
            index = index % array.Length;
            return array[index];
        }

        public T prev()
        {
            index--;
            if (index < 0)
            {
                index += array.Length;
            }
            return array[index];
        }

        public void each_cons2(Functor_T_Array f)
        {
            for (int i = 0; i < array.Length; i++)
            {
                // For [1,2,3,4] the pairs are (1,2), (2,3), (3,4) and (4,1).
                T[] t = new T[2] { array[i], array[(i+1) % array.Length] };
                f(t);
            }
        }

        public void each_n_tuple(int n, Functor_T_Array f)
        {
            // NUnit's Assert throws an AssertionException when n is 0 or negative, even outside
            // tests.
            Assert.Greater(n, 0);
            // Moves this ring's own cursor. With 7 items and n=3, groups start at 0, 3 and 6; the
            // last group is items 6, 0 and 1.
            for (int i = 0; i < array.Length; i+=n)
            {
                T[] t = new T[n];
                reset(i);
                for (int j = 0; j < n; j++)
                {
                    t[j] = current();
                    next();
                }
                f(t);
            }
        }

        public Ring<T[]> n_tuple_ring(int n)
        {
            Assert.Greater(n, 0);
            List<T[]> list = new List<T[]>();
            each_n_tuple(n, delegate(T[] t)
            {
                list.Add(t);
            });
            return new Ring<T[]>(list.ToArray());
        }
    }
}

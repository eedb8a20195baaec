/*
 * Checks Ring's wrap-around stepping, the independence of a copied cursor and the two grouping
 * helpers, using small integer arrays.
 */
using System.Collections.Generic;
using NUnit.Framework;

namespace FractalTerrainDemo
{
    [TestFixture]
    public class RingTest
    {
        [Test]
        public void next_prev_current()
        {
            int[] array = new int[4] { 1, 2, 3, 4 };
            Ring<int> ring = new Ring<int>(array);
            Assert.AreEqual(1, ring.current());
            Assert.AreEqual(2, ring.next());
            Assert.AreEqual(2, ring.current());
            ring.next();
            ring.next();
            // From 2, two more steps reach 4, so this next wraps to 1; the prev that follows wraps
            // back to 4.
            Assert.AreEqual(1, ring.next());
            Assert.AreEqual(1, ring.current());
            Assert.AreEqual(4, ring.prev());
            Assert.AreEqual(4, ring.current());
            ring.prev();
            ring.prev();
            ring.prev();
            // Three prevs from 4 reach 1, so the fourth wraps around to 4.
            Assert.AreEqual(4, ring.prev());
            Assert.AreEqual(4, ring.current());

            // a cloned copy
            Ring<int> ring_copy = new Ring<int>(ring);
            Assert.AreEqual(4, ring_copy.current());
            ring_copy.reset(0);
            Assert.AreEqual(1, ring_copy.current());
            Assert.AreEqual(2, ring_copy.next());
            // The copy's reset and next leave the original cursor at 4.
            Assert.AreEqual(4, ring.current());
        }

        [Test]
        public void each_cons2()
        {
            int[] array = new int[4] { 1, 2, 3, 4 };
            Ring<int> ring = new Ring<int>(array);

            List<int> list = new List<int>();
            ring.each_cons2(delegate(int[] pair)
            {
                list.Add(pair[0] + pair[1]);
            });


            // Sums of the pairs (1,2), (2,3), (3,4) and (4,1).
            int[] expected = new int[4] { 3, 5, 7, 5 };
            CollectionAssert.AreEqual(expected, list.ToArray());

        }

        [Test]
        public void each_n_tuple()
        {
            int[] array = new int[3] { 0, 1, 2, };
            List<int> list = new List<int>();
            Ring<int> ring = new Ring<int>(array);
            ring.each_n_tuple(1, delegate(int[] aa) { list.Add(aa[0]); });
            CollectionAssert.AreEqual(array, list.ToArray());

            int[] array2 = new int[7] { 0, 0, 1, 1, 2, 2, 0 };
            Ring<int> ring2 = new Ring<int>(array2);
            // Seven items taken in pairs start at 0, 2, 4 and 6; the last pair is items 6 and 0,
            // both of them 0.
            ring2.each_n_tuple(2, delegate(int[] aa) { Assert.AreEqual(aa[0], aa[1]); });

            int[] array3 = new int[7] { 0, 0, 0, 1, 1, 1, 0 };
            Ring<int> ring3 = new Ring<int>(array3);
            // Groups start at 0, 3 and 6, giving (0,0,0), (1,1,1) and (0,0,0); only the first two
            // members of each are compared.
            ring3.each_n_tuple(3, delegate(int[] aa) { Assert.AreEqual(aa[0], aa[1]); });

        }
    }
}

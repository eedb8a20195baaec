/*
 * Runs LSystem from start through one, then three, iterate calls and prints the word. Nothing is
 * asserted, so these tests fail only if a call throws.
 */
using System;
using NUnit.Framework;

namespace FractalTerrainDemo
{
    [TestFixture]
    public class LSystemTest
    {
        [Test]
        public void test_first_iteration()
        {
            LSystem l = new LSystem();
            l.start();
            l.iterate();
            Console.Out.Write(l.getCurrentWord());
        }

        [Test]
        public void test_three_iterations()
        {
            LSystem l = new LSystem();
            l.start();
            l.iterate();
            l.iterate();
            l.iterate();
            Console.Out.Write(l.getCurrentWord());
        }

    }
}

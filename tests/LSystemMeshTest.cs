/*
 * Checks LSystem's turtle mesh for a short word, its rewriting forward and back, and its refusal
 * of more rule sets than symbols.
 */
using System;

using Aardvark.Sdk;
using FractalTerrainDemo;
using Microsoft.DirectX.Direct3D;
using NUnit.Framework;
using Sharp3D.Math.Core;

namespace Tests
{
    [TestFixture]
    public class LSystemMeshTest
    {
        static readonly char[] turtle = { 'f', 'l', '[', ']', '+', '-', '<', '>', '/', '\\' };

        static V3f centre(V3f[] v, int first)
        {
            // Averages four consecutive vertices, one square of a box; each box takes eight
            // vertices, so offset 8 is the second box's bottom and offset 12 its top.
            return (v[first] + v[first + 1] + v[first + 2] + v[first + 3]) / 4;
        }

        static void assert_near(double x, double y, V3f actual)
        {
            Assert.That(new[] { actual.X, actual.Y, actual.Z }, Is.EqualTo(new[] { x, y, 0 }).Within(1e-4));
        }

        [Test]
        public void turtle_draws_a_box_a_segment_turned_and_branched()
        {
            LSystem system = new LSystem(turtle, new[] { new[] { "f" } }, "f+f[-f]f");
            system.Size = 2;
            system.Dimension = 0.5;
            FractalTerrainDemo.Mesh mesh = system.getMesh();
            Assert.AreEqual(PrimitiveMode.TriangleList, mesh.primitiveMode);
            V3f[] v = mesh.vertexArray;
            // Vertex 4 starts the first box's top square: y equals Size, and x and z equal
            // Dimension.
            Assert.AreEqual("[0.5, 2, 0.5]", v[4].ToString());
            // With 36 indices and 8 vertices per box, the second box's fourth index, at 39, is 2
            // shifted by that box's first vertex, 8.
            Assert.AreEqual(8 + 2, mesh.indexArray[36 + 3]);
            // Each box's bottom square centres on where the turtle stood, its top where it went.
            double s = 2 * Math.Sin(22 * Math.PI / 180), c = 2 * Math.Cos(22 * Math.PI / 180);
            assert_near(0, 2, centre(v, 8));
            // With s = 0.749 and c = 1.854: after the first f the turtle is at (0, 2). The + turns
            // it 22 degrees, so the next f ends at (-s, 2 + c). Inside the branch, - turns it
            // upright again and f reaches (-s, 4 + c). Then ] restores (-s, 2 + c) and the
            // 22-degree heading, so the last f ends at (-2s, 2 + 2c).
            assert_near(-s, 2 + c, centre(v, 12));
            assert_near(-s, 2 + c, centre(v, 16));
            assert_near(-s, 4 + c, centre(v, 20));
            assert_near(-s, 2 + c, centre(v, 24));
            assert_near(-2 * s, 2 + 2 * c, centre(v, 28));
        }

        [Test]
        public void rewriting_iterates_and_goes_back()
        {
            LSystem system = LSystem.get_system(1);
            Assert.AreEqual("f", system.getCurrentWord());
            system.iterate();
            string first = system.getCurrentWord();
            Assert.AreEqual("ff+[+\\f-/f-/f]-[-/f+\\f+\\f]", first);
            system.iterate();
            // The axiom is f and one pass turned f into first, so a second pass replaces every f
            // in first by first and keeps the other symbols.
            Assert.AreEqual(first.Replace("f", first), system.getCurrentWord());
            system.iterate_back();
            Assert.AreEqual(first, system.getCurrentWord());
            system.iterate_back();
            Assert.AreEqual("f", system.getCurrentWord());
        }

        [Test]
        public void more_rules_than_symbols_are_refused()
        {
            // A single symbol is given two rule sets, and the refusal comes as the Direct3D
            // InvalidCallException.
            Assert.Throws<InvalidCallException>(delegate {
                new LSystem(new[] { 'f' }, new[] { new[] { "f" }, new[] { "ff" } }, "f");
            });
        }
    }
}

/*
 * Tests for the fractal heightfield, its height-banded texture generator, the terrain renderer's
 * mouse controls and the quadtree builder. FractalTerrain2(n) makes a square grid of 2^n + 1
 * vertices per side: n = 2 gives 5 × 5 = 25 vertices, and n = 1 gives 3 × 3, with index 8 as the
 * far corner. Tests set vertex heights by hand where exact values matter.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Aardvark.Sdk;
using FractalTerrainDemo;
using Microsoft.DirectX.Direct3D;
using NUnit.Framework;
using Sharp3D.Math.Core;

namespace Tests
{
    [TestFixture]
    public class TerrainTest
    {
        [Test]
        public void fractal_terrain2_mesh_has_strips_normals_and_texture_coordinates()
        {
            FractalTerrain2 ft = new FractalTerrain2(2);
            FractalTerrainDemo.Mesh mesh = ft.get_mesh();
            Assert.AreEqual(PrimitiveMode.TriangleStrip, mesh.primitiveMode);
            Assert.AreEqual(25, mesh.vertexArray.Length);
            // Rows of the 5x5 grid are walked forward, then backward, joined by a repeated vertex.
            Assert.AreEqual(new[] { 0, 5, 1, 6, 2, 7, 3, 8, 4, 9, 9, 9, 14, 8, 13 }, new ArraySegment<int>(mesh.indexArray, 0, 15));
            Assert.AreEqual(-0.1f, mesh.vertexArray[4].Z);
            // An edge vertex such as 4 gets a straight-up normal.
            Assert.AreEqual("[0, 0, 1]", mesh.normalArray[4].ToString());
            V3f[] v = mesh.vertexArray;
            // The inner vertex 6 gets central differences: x from neighbours 5 and 7, y from 1 and
            // 11, each divided by the 0.5 between them, with z = 1, then normalized.
            V3f normal = new V3f((v[5].Z - v[7].Z) / 0.5f, (v[1].Z - v[11].Z) / 0.5f, 1).Normalized();
            Assert.AreEqual(normal.ToString(), mesh.normalArray[6].ToString());
            // Vertex 7 is column 2 of row 1, and coordinates are column and row over the 4 grid
            // intervals.
            Assert.AreEqual(new[] { 2 / 4f, 1 / 4f }, new[] { mesh.textureCoordinates[7].X, mesh.textureCoordinates[7].Y });
        }

        [Test]
        public void get_height_refuses_indices_outside_the_grid()
        {
            FractalTerrain2 ft = new FractalTerrain2(1);
            // On the 3 × 3 grid, vertex 8 is corner (2, 2).
            ft.vertices[8].Z = 5;
            Assert.Throws<InvalidCallException>(delegate { ft.get_height(-1, 0); });
            // The integer form accepts only 0 to 2 on each axis, so both -1 and 3 throw.
            Assert.Throws<InvalidCallException>(delegate { ft.get_height(0, 3); });
            // The float form clamps the far neighbours, so the last corner can be sampled.
            Assert.AreEqual(5, ft.get_height(2.0f, 2.0f));
        }

        static Color ground(string name)
        {
            // Takes the top-left pixel of a ground bitmap, loaded by a path relative to the
            // working directory.
            using (Bitmap b = new Bitmap("FractalTerrainDemo/data/" + name + ".bmp")) return b.GetPixel(0, 0);
        }

        [Test]
        public void texture_generator_mixes_the_ground_bitmaps_by_height()
        {
            FractalTerrain2 ft = new FractalTerrain2(1);
            for (int i = 0; i < ft.vertices.Length; i++) ft.vertices[i].Z = 0.5f;
            ft.vertices[0].Z = 0.25f;
            // Heights run from 0.25 at corner 0 through 0.5 everywhere else to 1 at corner 8.
            ft.vertices[8].Z = 1;
            TextureGenerator generator = new TextureGenerator(ft);
            generator.TileResolution = 8;
            Bitmap tile = generator.generate_texture(0, 0);
            Assert.AreEqual(new Size(8, 8), tile.Size);
            // Four bands from the lowest point 0.25 to the highest 1: 0.25 tops the dust band, 0.5
            // the grass band, 0.75 the rock's.
            Assert.AreEqual(ground("dust").ToArgb(), tile.GetPixel(0, 0).ToArgb());
            Assert.AreEqual(ground("grass").ToArgb(), tile.GetPixel(4, 4).ToArgb());
            Assert.AreEqual(ground("rock").ToArgb(), tile.GetPixel(7, 7).ToArgb());

            string small = Path.Combine(Path.GetTempPath(), "small.bmp");
            new Bitmap(16, 16).Save(small);
            // A 16 × 16 bitmap is refused by addTerrainType.
            Assert.Throws<InvalidCallException>(delegate { generator.addTerrainType(small, 0, 1); });
        }

        [Test]
        public void terrain_renderer_draws_its_mesh_turned_by_drag_and_zoomed_by_wheel()
        {
            Device device = Loop.Device();
            TerrainRenderer renderer = new TerrainRenderer();
            FractalTerrainDemo.Mesh mesh = new FractalTerrain2(2).get_mesh();
            renderer.set_geometry(mesh);
            renderer.Render();
            Assert.AreEqual(PrimitiveType.TriangleStrip, device.LastPrimitiveType);
            // A triangle strip draws two fewer triangles than it has indices.
            Assert.AreEqual(mesh.indexArray.Length - 2, device.LastPrimitiveCount);
            // Stream 0 uses the mesh's vertex array instance, and the initial view sits 8 units
            // back.
            Assert.AreSame(mesh.vertexArray, device.GetStreamSource(0).Data);
            Assert.AreEqual(8, device.Transform.View.M43);

            renderer.MouseDown(null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            renderer.MouseMove(null, new MouseEventArgs(MouseButtons.Left, 1, 50, 0, 0));
            renderer.MouseUp(null, new MouseEventArgs(MouseButtons.Left, 1, 50, 0, 0));
            // After MouseUp, a move with no button held must not rotate further, so only the
            // 50-pixel drag counts.
            renderer.MouseMove(null, new MouseEventArgs(MouseButtons.None, 0, 100, 0, 0));
            renderer.MouseWheel(null, new MouseEventArgs(MouseButtons.None, 0, 0, 0, 120));
            renderer.Render();
            // The 50-pixel drag turns the world by 1 radian, so 0.02 radians per pixel.
            Assert.AreEqual(Math.Cos(1), device.Transform.World.M11, 1e-5);
            // One wheel notch of 120 moves the view distance from 8 to 8.24.
            Assert.AreEqual(8.24, device.Transform.View.M43, 1e-5);
        }

        [Test]
        public void quadtree_nests_four_children_a_level_with_halved_spheres()
        {
            SceneGraph root = new QuadtreeBuilder(2, new V3f(0, 0, 0), 1).root;
            // Root centre at the origin with half-size 1 gives a bounding radius of √2, the
            // half-diagonal.
            Assert.AreEqual(Math.Sqrt(2), root.bounding_sphere.radius, 1e-6);
            Assert.AreEqual("++1 -+1 --1 +-1", string.Join(" ", root.children.ConvertAll(n => n.get_name())));
            // Child 2 is "--1", centred at (-0.5, -0.5). Its "++2" child sits a quarter in from it
            // at (-0.25, -0.25), with the radius halved each level: √2 / 4.
            SceneGraph leaf = (SceneGraph)((SceneGraph)root.children[2]).children[0];
            Assert.AreEqual("++2", leaf.name);
            Assert.AreEqual("[-0.25, -0.25, 0]", leaf.bounding_sphere.pos.ToString());
            Assert.AreEqual(Math.Sqrt(2) / 4, leaf.bounding_sphere.radius, 1e-6);
            // Depth 2 is the last level, so its nodes have no children.
            Assert.IsEmpty(leaf.children);
        }
    }
}

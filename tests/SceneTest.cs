/*
 * NUnit tests for the scene graph, geometric sets, the function list, light, camera and mirror
 * renderer, each checked by reading back what the Direct3D device from Loop.Device recorded. These
 * include render states, bound textures, transforms, vertex declaration and the type and count of
 * the last draw. Most tests build objects, call render, Render or apply once, and assert on the
 * device afterwards. The mirror test instead steps Loop.Run, so work that render enqueues has run
 * before a later step reads the view matrix.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Aardvark.GPU.DX9;
using Aardvark.Sdk;
using FractalTerrainDemo;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using NUnit.Framework;
using Sharp3D.Math.Core;

namespace Tests
{
    [TestFixture]
    public class SceneTest
    {
        /// <summary>
        /// Builds a four-vertex quad of two triangles (0,1,2 and 0,2,3) with zero-filled arrays;
        /// its setup delegate switches the device to wireframe, which lets the scene test see when
        /// a mesh's own setup takes effect.
        /// </summary>
        static FractalTerrainDemo.Mesh quad()
        {
            return new FractalTerrainDemo.Mesh {
                vertexArray = new V3f[4], normalArray = new V3f[4], colorArray = new C4b[4],
                indexArray = new[] { 0, 1, 2, 0, 2, 3 },
                primitiveMode = PrimitiveMode.TriangleList,
                setup = delegate(Device d) { d.RenderState.FillMode = FillMode.WireFrame; }
            };
        }

        [Test]
        public void scene_graph_applies_setups_binds_textures_and_draws_meshes()
        {
            Device device = Loop.Device();
            SceneGraph root = new SceneGraph("root");
            root.setup.append_function("fog", delegate(Device d) { d.RenderState.FogEnable = true; });
            TextureNode texture = new TextureNode("texture");
            texture.bitmap = new Bitmap(2, 2);
            texture.textureState = 1;
            MeshNode mesh = new MeshNode("mesh");
            mesh.set_mesh(quad());
            mesh.transformation = Matrix.Translation(new Vector3(1, 2, 3));
            root.children.Add(texture);
            root.children.Add(mesh);

            // One render must show every node's effect: fog from root's setup, a texture at stage
            // 1, and the quad drawn with its translation.
            root.render(device);
            Assert.IsTrue(device.RenderState.FogEnable);
            Assert.IsNotNull(device.GetTexture(1));
            Assert.AreEqual(PrimitiveType.TriangleList, device.LastPrimitiveType);
            // Six triangle-list indices give 6 / 3 = 2 primitives.
            Assert.AreEqual(2, device.LastPrimitiveCount);
            // Matrix.Translation stores the offset in the fourth row, so M43 carries the z offset
            // 3.
            Assert.AreEqual(3, device.Transform.World.M43);
            // The mesh's own setup is installed while it is first drawn: it counts from the next frame.
            Assert.AreEqual(FillMode.Solid, device.RenderState.FillMode);
            // The second frame runs the wireframe setup installed during the first draw.
            root.render(device);
            Assert.AreEqual(FillMode.WireFrame, device.RenderState.FillMode);
        }

        [Test]
        public void geometric_set_draws_the_primitive_count_of_its_mode()
        {
            Device device = Loop.Device();
            // Expected counts for 7 unindexed positions: points 7, line list 7 / 2 = 3, line strip
            // 7 - 1 = 6, triangle list 7 / 3 = 2, triangle strip and fan 7 - 2 = 5.
            var counts = new Dictionary<PrimitiveMode, int> {
                { PrimitiveMode.PointList, 7 }, { PrimitiveMode.LineList, 3 }, { PrimitiveMode.LineStrip, 6 },
                { PrimitiveMode.TriangleList, 2 }, { PrimitiveMode.TriangleStrip, 5 }, { PrimitiveMode.TriangleFan, 5 } };
            foreach (var count in counts) {
                DX9SimpleGeometricSet set = new DX9SimpleGeometricSet();
                set.PrimitiveMode = count.Key;
                set.Positions = new V3f[7];
                set.Render();
                Assert.AreEqual(count.Value, device.LastPrimitiveCount, count.Key.ToString());
                // PrimitiveMode and Direct3D's PrimitiveType are different enums, so they are
                // compared by name.
                Assert.AreEqual(count.Key.ToString(), device.LastPrimitiveType.ToString());
            }
            DX9SimpleGeometricSet indexed = new DX9SimpleGeometricSet();
            indexed.PrimitiveMode = PrimitiveMode.LineList;
            indexed.Positions = new V3f[3];
            indexed.Indices = new[] { 0, 1, 1, 2, 2, 0 };
            indexed.Render();
            // With indices set, the count comes from the 6 indices (6 / 2 = 3 lines), not from the
            // 3 positions, and the device's index data is the same array instance.
            Assert.AreEqual(3, device.LastPrimitiveCount);
            Assert.AreSame(indexed.Indices, device.Indices.Data);

            // The setter rejects an undefined enum value at assignment, with a plain Exception.
            Exception e = Assert.Throws<Exception>(delegate { indexed.PrimitiveMode = (PrimitiveMode)42; });
            Assert.AreEqual("Undefined PrimitiveMode", e.Message);

            // Marked before its first draw, then drawn again without its normals.
            DX9SimpleGeometricSet lit = new DX9SimpleGeometricSet();
            lit.Positions = new V3f[3];
            lit.Normals = new V3f[3];
            lit.UpdatePositions();
            lit.UpdateNormals();
            lit.Render();
            // Stream 0 carries positions and stream 1 normals; 0xFF is the stream of the end
            // element that closes a Direct3D vertex declaration.
            Assert.AreEqual(new short[] { 0, 1, 0xFF }, device.VertexDeclaration.Declaration.Select(element => element.Stream));
            lit.Normals = null;
            lit.Render();
            // With normals cleared, the next Render rebuilds the declaration with the position
            // stream alone.
            Assert.AreEqual(new short[] { 0, 0xFF }, device.VertexDeclaration.Declaration.Select(element => element.Stream));
        }

        [Test]
        public void smart_functor_appends_in_order_replaces_in_place_and_removes()
        {
            List<string> calls = new List<string>();
            SmartFunctor functor = new SmartFunctor();
            foreach (string name in new[] { "a", "b", "c" }) {
                functor.append_function(name, delegate { calls.Add(name); });
            }
            functor.append_function("a", delegate { calls.Add("a again"); });
            functor.replace_function("b", delegate { calls.Add("b replaced"); });
            functor.replace_function("d", delegate { calls.Add("d"); });
            Assert.IsTrue(functor.remove_function("c"));
            Assert.IsFalse(functor.remove_function("e"));
            functor.replace_function("c", delegate { calls.Add("c back"); });
            functor.apply(null);
            // Trace: a, b, c appended; appending "a" again moves it to the end (b, c, a');
            // replacing b keeps its place (b', c, a'); replacing the absent d appends it; removing
            // c leaves (b', a', d); removing the absent e returns false; replacing the removed c
            // appends it. apply(null) then calls each entry in that order.
            Assert.AreEqual(new[] { "b replaced", "a again", "d", "c back" }, calls);
        }

        [Test]
        public void light_apply_commits_to_its_slot()
        {
            Device device = Loop.Device();
            // Light.Point writes and commits light slot 1 only, so slot 0 is still uncommitted.
            FractalTerrainDemo.Light.Point.apply(device);
            Assert.IsNull(device.Lights[0].Committed);
            Assert.AreEqual(LightType.Point, device.Lights[1].Committed.Type);
            Assert.AreEqual(10, device.Lights[1].Committed.Position.Y);
            Assert.IsTrue(device.Lights[1].Committed.Enabled);
        }

        /// <summary>
        /// Applies m to the point v with w = 1 as a row vector, Direct3D's convention, and ignores
        /// the fourth column because view matrices are affine.
        /// </summary>
        static Vector3 transform(Vector3 v, Matrix m)
        {
            return new Vector3(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                               v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                               v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
        }

        static void assert_near(Vector3 expected, Vector3 actual)
        {
            Assert.That(new[] { actual.X, actual.Y, actual.Z }, Is.EqualTo(new[] { expected.X, expected.Y, expected.Z }).Within(1e-3));
        }

        [Test]
        public void camera_views_from_its_position_and_meshes_its_frustum()
        {
            Device device = Loop.Device();
            Camera camera = Camera.TopView;
            // TopView's eye is at (0, 0, 10) and it looks at the origin, so the view matrix puts
            // the origin 10 units along view z.
            camera.apply(device);
            // apply aims at lookAt: the eye goes to the origin, lookAt onto the view's z axis.
            assert_near(new Vector3(0, 0, 0), transform(new Vector3(0, 0, 10), device.Transform.View));
            assert_near(new Vector3(0, 0, 10), transform(new Vector3(0, 0, 0), device.Transform.View));
            // apply leaves lookAt unchanged.
            Assert.AreEqual("[0, 0, 0]", camera.lookAt.ToString());
            // M22 of a perspective projection is cot(fovY / 2); with fovY = π/4 that is 1 /
            // tan(π/8) ≈ 2.414.
            Assert.AreEqual(1 / Math.Tan(Math.PI / 8), device.Transform.Projection.M22, 1e-4);

            FractalTerrainDemo.Mesh frustum = camera.get_mesh();
            Assert.AreEqual(PrimitiveMode.TriangleList, frustum.primitiveMode);
            // Vertex 0 is the eye, followed by four near and four far corners; 24 indices make 8
            // triangles.
            Assert.AreEqual(9, frustum.vertexArray.Length);
            Assert.AreEqual(24, frustum.indexArray.Length);
            Assert.AreEqual("[0, 0, 10]", frustum.vertexArray[0].ToString());
            // The far corners centre on the far plane, zFar along the view from pos to lookAt.
            V3f far = (frustum.vertexArray[5] + frustum.vertexArray[6] + frustum.vertexArray[7] + frustum.vertexArray[8]) / 4;
            // The eye at z = 10 looks down -z, so a far centre at z = -90 puts the far plane 100
            // units from the eye.
            assert_near(new Vector3(0, 0, -90), new Vector3(far.X, far.Y, far.Z));
        }

        [Test]
        public void mirror_reflects_through_y_0_and_is_drawn_from_the_mirrored_eye_above_it()
        {
            Renderer renderer = new Renderer();
            Matrix view = Matrix.Identity;
            int cycle = 0;
            // Loop.Run calls the delegate once per step until it returns true: step 1 calls
            // render, step 2 reads the view.
            Loop.Run(delegate {
                if (++cycle == 1) {
                    renderer.render();
                    return false;
                }
                // The mirror pass that render enqueued ran before this step.
                view = DX9Device.Device.Transform.View;
                return true;
            });
            Matrix reflect = renderer.m_matReflect;
            // Diagonal (1, -1, 1, 1) with no y offset is the reflection through the plane y = 0.
            Assert.AreEqual(new float[] { 1, -1, 1, 1, 0 }, new[] { reflect.M11, reflect.M22, reflect.M33, reflect.M44, reflect.M42 });
            // The view origin is (100, -41, 0), the mirror image of (100, 41, 0). That point lies
            // 2 · 41 = 82 units ahead along view z, so the mirror pass looks up from below the
            // plane.
            assert_near(new Vector3(0, 0, 0), transform(new Vector3(100, -41, 0), view));
            assert_near(new Vector3(0, 0, 82), transform(new Vector3(100, 41, 0), view));
            MeshNode mirror = (MeshNode)renderer.scene["mirror"];
            Assert.IsTrue(mirror.active);

            // Moving the camera below y = 0 must make the next render skip the mirror pass and
            // leave the node inactive.
            renderer.camera_controller.camera.pos.Y = -5;
            cycle = 0;
            Loop.Run(delegate {
                if (++cycle == 1) renderer.render();
                return cycle > 1;
            });
            Assert.IsFalse(mirror.active, "below the mirror the pass is skipped");
        }
    }
}

/*
 * Runs the whole program once in OneTimeSetUp and keeps what it observes in fields, which the
 * tests then only assert on. A command that reschedules itself on the kernel's queue waits until
 * the scene is built, then plays a queue of timed steps that type console lines and raise key and
 * mouse events. An OnRendering handler counts all frames and also the frames drawn while the
 * terrain still lacks its texture. Console output goes to one shared Stdout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using Aardstart;
using Aardvark;
using Aardvark.Command;
using Aardvark.GPU.DX9;
using FractalTerrainDemo;
using NUnit.Framework;
using Sharp3D.Math.Core;

namespace Tests
{
    /// <summary>
    /// Starts the program as `mono Aardstart.exe` does and plays a user's session on it once the
    /// scene is built: lines typed into the console, keys and mouse in the render window, then Q.
    /// Each test checks what one part of the session left.
    /// </summary>
    [TestFixture]
    public class ProgramTest
    {
        /// <summary>
        /// Main and the program's fields are reached by reflection on the assembly that holds
        /// WrapKernel, since Main is not public.
        /// </summary>
        static readonly Type program = typeof(WrapKernel).Assembly.GetType("Aardstart.Program");
        /// <summary>
        /// Holds the thread that builds the scene at the first row of the terrain's texture until
        /// a frame has drawn the terrain, which comes first.
        /// </summary>
        class Stdout : StringWriter
        {
            public ManualResetEventSlim terrain_drawn = new ManualResetEventSlim();

            public override void WriteLine(string value)
            {
                // Waits at most five seconds and then writes anyway; if no frame ever draws the
                // untextured terrain, start-up just runs five seconds slower and untextured_frames
                // stays 0.
                if (value == "y: 0") terrain_drawn.Wait(5000);
                base.WriteLine(value);
            }
        }

        /// <summary>
        /// Static, so this one writer collects every line of the run and is what Console.Out points
        /// at while Main runs.
        /// </summary>
        static Stdout captured = new Stdout();
        Renderer renderer;
        DX9RenderForm form;
        List<string> nodes;
        int frames, untextured_frames;
        string console, fps_on, fps_off, frustums, scenegraph;
        /// <summary>
        /// Light 1's position before and after each key, the camera height after each mouse move,
        /// and the camera distance before and after each wheel turn.
        /// </summary>
        List<V3f> light = new List<V3f>();
        List<float> camera_y = new List<float>(), distance = new List<float>();
        bool timed_out;

        [OneTimeSetUp]
        public void run_the_program()
        {
            // Each key is the delay in seconds between the previous step and this one; the first
            // step's key is never used, because that step waits for the scene instead.
            var steps = new Queue<KeyValuePair<double, Action>>(new[] {
                step(0, delegate {
                    // Setting nodes also lifts the scene check for all later steps.
                    nodes = renderer.scenegraph.children.Select(n => n.get_name()).ToList();
                    form = (DX9RenderForm)Kernel.RenderForm;
                    type("commands()"); type("1+2"); type("undefined_name"); type("help(fps)");
                    type("s = 'it\\'s a \\\\'"); type("reload()");
                    console = output();
                    type("fps(True)");
                }),
                step(2.5, delegate { fps_on = captured.ToString(); type("fps(False)"); }),
                step(0.5, delegate { fps_off = captured.ToString(); }),
                step(1.5, delegate { fps_off = captured.ToString().Substring(fps_off.Length); type("frustums()"); }),
                step(0.1, delegate {
                    frustums = string.Join(",", ((SceneGraph)renderer.scene["cameras"]).children.Select(n => n.GetType().Name + " " + n.get_name()));
                    // Marks the end of the captured text so scenegraph holds only what this
                    // command prints, which assumes the typed line runs before type returns.
                    int start = captured.ToString().Length;
                    type("scenegraph()");
                    scenegraph = captured.ToString().Substring(start);
                }),
                step(0.1, delegate {
                    // light[0] is the position before any key; a copy is added after each key.
                    light.Add(renderer.lights[1].position);
                    foreach (Keys k in new[] { Keys.A, Keys.W, Keys.E, Keys.D, Keys.S, Keys.F }) {
                        Loop.Raise(form, "OnKeyDown", new KeyEventArgs(k));
                        light.Add(renderer.lights[1].position);
                    }
                    renderer.camera.pos.Y = 20;
                    mouse("OnMouseDown", MouseButtons.Left, 100, 100, 0);
                    mouse("OnMouseMove", MouseButtons.Left, 130, 90, 0);
                    camera_y.Add(renderer.camera.pos.Y);
                    mouse("OnMouseMove", MouseButtons.Left, 130, 200, 0);
                    camera_y.Add(renderer.camera.pos.Y);
                    mouse("OnMouseMove", MouseButtons.Left, 130, 0, 0);
                    camera_y.Add(renderer.camera.pos.Y);
                    mouse("OnMouseUp", MouseButtons.Left, 130, 0, 0);
                    mouse("OnMouseMove", MouseButtons.None, 300, 300, 0);
                    camera_y.Add(renderer.camera.pos.Y);
                    distance.Add(renderer.camera_controller.cameraDistance);
                    // One notch of 120 should add 120/500 = 0.24; the huge negative turn after it
                    // tests the lower bound, where the distance ends at 0.
                    mouse("OnMouseWheel", MouseButtons.None, 0, 0, 120);
                    distance.Add(renderer.camera_controller.cameraDistance);
                    mouse("OnMouseWheel", MouseButtons.None, 0, 0, -120 * 1000);
                    distance.Add(renderer.camera_controller.cameraDistance);
                    Loop.Raise(form, "OnKeyDown", new KeyEventArgs(Keys.Q));
                }),
            });

            Kernel.OnRendering += delegate {
                frames++;
                // The terrain is put in the scene as soon as its mesh is made, before its texture.
                Renderer drawn = (Renderer)program.GetField("renderer").GetValue(null);
                if (drawn.scenegraph.children.Exists(n => n.get_name() == "terrain") && !drawn.scene.ContainsKey("terrain.texture")) {
                    untextured_frames++;
                    // Lets the scene-building thread, held in Stdout.WriteLine, carry on once such
                    // a frame has been counted.
                    captured.terrain_drawn.Set();
                }
            };
            Stopwatch watch = Stopwatch.StartNew();
            bool running = true;
            GeneralPurposeCommand driver = null;
            driver = new GeneralPurposeCommand(delegate(CommandQueue q) {
                if (!running) return;
                renderer = (Renderer)program.GetField("renderer").GetValue(null);
                double next = 0.1;
                // After 120 seconds the program is closed so a hung session cannot block the
                // fixture; timed_out records that this happened.
                if (watch.Elapsed.TotalSeconds > 120) {
                    timed_out = true;
                    Application.Exit();
                } else if (steps.Count > 0 && (nodes != null || renderer.scene.ContainsKey("terrain.texture") && renderer.scene.ContainsKey("mirror"))) {
                    steps.Dequeue().Value();
                    if (steps.Count > 0) next = steps.Peek().Key;
                }
                // Reschedules itself every 0.1 s while waiting, or after the next step's delay.
                q.EnqueueDelayed(driver, next);
            });
            Kernel.CommandQueue.Enqueue(driver);

            TextWriter saved = Console.Out;
            // Synchronized because the scene is built on other threads that also write.
            Console.SetOut(TextWriter.Synchronized(captured));
            try {
                // Blocks until the program's loop ends, through Q or the timeout.
                program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            } finally {
                // Stops the driver from rescheduling itself if the kernel's queue runs again in
                // later tests.
                running = false;
                Console.SetOut(saved);
                // Later tests run the loop with renderers of their own.
                Kernel.OnRendering -= (EventHandler)Delegate.CreateDelegate(typeof(EventHandler),
                    program.GetMethod("Kernel_OnRendering", BindingFlags.NonPublic | BindingFlags.Static));
            }
        }

        static KeyValuePair<double, Action> step(double seconds, Action action)
        {
            return new KeyValuePair<double, Action>(seconds, action);
        }

        TextBox box(bool read_only)
        {
            // The console must hold exactly one read-only TextBox for output and one editable one
            // for input, or Single throws.
            return ((PythonConsole)program.GetField("console").GetValue(null)).Controls.OfType<TextBox>().Single(t => t.ReadOnly == read_only);
        }

        void type(string line)
        {
            box(false).Text = line;
            Loop.Raise(box(false), "OnKeyDown", new KeyEventArgs(Keys.Enter));
        }

        string output()
        {
            // Line ends become \n so the expected strings can use \n alone.
            return box(true).Text.Replace("\r\n", "\n");
        }

        void mouse(string onEvent, MouseButtons button, int x, int y, int delta)
        {
            Loop.Raise(form, onEvent, new MouseEventArgs(button, 1, x, y, delta));
        }

        [Test]
        public void start_up_builds_the_scene_and_draws_frames()
        {
            // The scene is built on other threads, so only the texture's place before the terrain
            // is fixed.
            CollectionAssert.AreEquivalent(new[] { "terrain.bumpmap", "bump", "lsys", "lsys", "lsys", "terrain.texture", "terrain",
                                                   "mirror.bumpmap", "mirror_texture", "mirror", "nix" }, nodes);
            Assert.AreEqual(nodes.IndexOf("terrain.texture") + 1, nodes.IndexOf("terrain"));
            Assert.AreEqual(64, ((TextureNode)renderer.scene["terrain.texture"]).bitmap.Width);
            Assert.Greater(frames, 100);
            // At least one frame drew the terrain without its texture, which the hold in Stdout is
            // there to bring about.
            Assert.Greater(untextured_frames, 0);
            StringAssert.StartsWith("type commands() for a list of available commands\ntype help(<commands>) for the description of a specific command\n", console);
        }

        [Test]
        public void console_runs_typed_lines_and_shows_errors()
        {
            StringAssert.Contains(">>> commands()\ncommands(): lists the commands\nfps(on): ", console);
            StringAssert.Contains(">>> 1+2\n3\n", console);
            StringAssert.Contains(">>> undefined_name\nIronPython.Runtime.UnboundNameException: name 'undefined_name' is not defined\n", console);
            StringAssert.Contains("fps(on): writes the frame rate", console.Substring(console.IndexOf(">>> help(fps)")));
            StringAssert.Contains(">>> s = 'it\\'s a \\\\'\n>>> reload()\n", console);
            Assert.That(console, Does.EndWith(">>> reload()\n"));
        }

        [Test]
        public void fps_writes_the_rate_once_a_second_until_stopped()
        {
            // (?m) lets ^ and $ match at each line, so some line must be exactly "fps: " followed
            // by a number with one decimal digit.
            StringAssert.IsMatch(@"(?m)^fps: \d+\.\d$", fps_on);
            Assert.That(fps_off, Does.Not.Contain("fps:"));
        }

        [Test]
        public void frustums_puts_one_mesh_per_camera_under_cameras()
        {
            Assert.AreEqual("MeshNode top,MeshNode front,MeshNode left", frustums);
        }

        [Test]
        public void scenegraph_prints_the_tree_two_spaces_a_level()
        {
            StringAssert.StartsWith("Renderer.root\n  terrain.bumpmap\n  bump\n", scenegraph.Replace("\r\n", "\n"));
            StringAssert.Contains("\n  Renderer.cameras\n    top\n    front\n    left\n", scenegraph.Replace("\r\n", "\n"));
        }

        [Test]
        public void keys_move_light_1_and_q_quits()
        {
            float[][] expected = {
                new[] { 0.1f, 0, 0 }, new[] { 0.1f, 0.1f, 0 }, new[] { 0.1f, 0.1f, 0.1f },
                new[] { 0, 0.1f, 0.1f }, new[] { 0, 0, 0.1f }, new[] { 0f, 0, 0 } };
            for (int i = 0; i < expected.Length; i++) {
                // Differences from light[0] accumulate: A, W and E each add 0.1 on x, y and z,
                // then D, S and F take them away again, ending at zero.
                V3f moved = light[i + 1] - light[0];
                Assert.That(new[] { moved.X, moved.Y, moved.Z }, Is.EqualTo(expected[i]).Within(1e-5), "after key " + i);
            }
            Assert.IsFalse(timed_out, "Q ends the program");
        }

        [Test]
        public void mouse_drag_moves_the_camera_and_wheel_changes_distance()
        {
            // From height 20 the drag follows vertical motion one unit per pixel: 100 to 90 gives
            // 10, 90 to 200 gives 120, and 200 to 0 would give -80 but stops at 0.5; the move
            // after the button is released leaves it there.
            Assert.AreEqual(new[] { 10f, 120f, 0.5f, 0.5f }, camera_y.ToArray());
            Assert.AreEqual(distance[0] + 120 / 500f, distance[1], 1e-4);
            Assert.AreEqual(0, distance[2]);
        }
    }
}

/*
 * Starts a terrain demo that hosts an IronPython console beside a DirectX 9 window. Main builds
 * the shared renderer and console, prepares the Python engine, creates the Demo and hands the
 * render form to Kernel.Run, which raises OnRendering to draw each frame. Demo builds meshes and
 * textures on background threads but wraps every scenegraph change in a GeneralPurposeCommand on
 * Kernel.CommandQueue, so the changes are applied when the queue runs them. Scripts reach the
 * kernel through WrapKernel, and all text, including error text, goes through __execute__ into the
 * python_stdout stream.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using FractalTerrainDemo;

using Aardvark;
using Aardvark.Command;
using Aardvark.GPU.DX9;
using Aardvark.Sdk;
using IronPython;
using System.Threading;
using System.Text;
using Sharp3D.Math.Core;
using IronPython.Hosting;
using Aardvark.Commands;

using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.AudioVideoPlayback;

namespace Aardstart
{
	static class Program
	{
		/// <summary>
		/// Shared engine; __execute__ and print assume init_python has already created it.
		/// </summary>
		public static PythonEngine python;
		/// <summary>
		/// Collects everything scripts print, plus the exception text that __execute__ writes when
		/// a script fails.
		/// </summary>
		public static System.IO.MemoryStream python_stdout;

		public static PythonConsole console;
		public static FractalTerrainDemo.Renderer renderer;

		/// <summary>
		/// Draws the frame each time the kernel raises OnRendering.
		/// </summary>
		static void Kernel_OnRendering(object sender, EventArgs e)
		{
			renderer.render();
		}

		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			// The renderer has to exist before init_python and Demo, because both store this same
			// instance.
			renderer = new Renderer();
			console = new PythonConsole();
			init_python();

			console.Show();
			// The Demo instance is not kept; its work goes on through the commands it enqueues and
			// the thread it starts.
			new Demo(renderer);
			
			Kernel.OnRendering +=
				new System.EventHandler(Kernel_OnRendering);

			using (DX9RenderForm rf = new DX9RenderForm())
			{
				rf.Fullscreen = false;
				rf.FullscreenWidth = 800;
				rf.FullscreenHeight = 600;

				rf.BackgroundColor = Color.AliceBlue;
				rf.Show();
				rf.Init();
				// The camera controller gets the form's mouse events directly.
				rf.MouseDown += new System.Windows.Forms.MouseEventHandler(renderer.camera_controller.MouseDown);
				rf.MouseMove += new System.Windows.Forms.MouseEventHandler(renderer.camera_controller.MouseMove);
				rf.MouseUp += new System.Windows.Forms.MouseEventHandler(renderer.camera_controller.MouseUp);
				rf.MouseWheel += new System.Windows.Forms.MouseEventHandler(renderer.camera_controller.MouseWheel);
				// Moves light 1 by 0.1 per key press: A/D along X, W/S along Y, E/F along Z. For
				// example, pressing A three times adds 0.3 to X. Q exits the application.
				rf.KeyDown += delegate(Object sender, KeyEventArgs e)
					{
						float d = 0.1f;
						switch (e.KeyCode) {
							case Keys.A:
								renderer.lights[1].position.X += d;
								break;
							case Keys.D:
								renderer.lights[1].position.X -= d;
								break;
							case Keys.W:
								renderer.lights[1].position.Y += d;
								break;
							case Keys.S:
								renderer.lights[1].position.Y -= d;
								break;
							case Keys.E:
								renderer.lights[1].position.Z += d;
								break;
							case Keys.F:
								renderer.lights[1].position.Z -= d;
								break;
							case Keys.Q:
								Application.Exit();
								break;
						}
					};
				// The using block disposes the form once Kernel.Run returns.
				Kernel.Run(rf);
			}
		}

		/// <summary>
		/// The output stream has to be redirected before any script runs so that the import lines
		/// and messages below land in python_stdout.
		/// </summary>
		static void init_python() {
			python = new PythonEngine();

			python_stdout = new System.IO.MemoryStream();
			python.SetStandardOutput(python_stdout);

			// These imports make the demo, Aardstart and math types visible to scripts under their
			// short names.
			__execute__("import clr");
			__execute__("clr.AddReference('FractalTerrainDemo')");
			__execute__("from FractalTerrainDemo import *");
			__execute__("clr.AddReference('Aardstart')");
			__execute__("from Aardstart import *");
			__execute__("clr.AddReference('Sharp3D.Math')");
			__execute__("from Sharp3D.Math.Core import *");
		
			python.Globals["python"] = python;
			python.Globals["python_stdout"] = python_stdout;
			python.Globals["renderer"] = renderer;

			// Scripts get a WrapKernel instance, which exposes the static Kernel members as
			// instance members.
			python.Globals["Kernel"] = new WrapKernel();

			// Defines fixture as None so scripts can refer to it before anything sets it.
			python.Globals["fixture"] = null;

			// if something goes wrong with your scripts just execute:
			// reload() to react on the changes and start everything from scratch again
			__execute__("def reload(): exec(open('commands.py', 'rb').read(), globals())");

			// load our scripts
			__execute__("reload()");
	
			print("type commands() for a list of available commands");
			print("type help(<commands>) for the description of a specific command");

			// Refreshes the console after the startup messages have been written.
			console.update();
		}

		/// <summary>
		/// Echoes the script with a prompt prefix before running it; for example, "x=1" appears as
		/// "&gt;&gt;&gt; x=1".
		/// </summary>
		public static void execute(string script) {
			// echo to stdout
			print(">>> " + script);
			__execute__(script);
		}
		/// <summary>
		/// Never throws. On failure it writes "Type: message" into python_stdout and runs print()
		/// to end that line. If that print also fails, it falls back to the process console.
		/// </summary>
		public static void __execute__(string script) {
			try {
				python.ExecuteToConsole(script);
			} catch(Exception e) {
				byte[] data = System.Text.Encoding.Default.GetBytes(e.GetType().ToString() + ": " + e.Message);
				python_stdout.Write(data, 0, data.Length);
				try {
					// force printing of new prompt
					python.ExecuteToConsole("print()");
				} catch(Exception e2) {
					System.Console.WriteLine("unexpected Exception: " + e2);
				}
			}
		}
		public static void print(string s) {
			// A null becomes an empty string. Backslashes are doubled before quotes are escaped;
			// reversing the order would double the backslashes that escape the quotes. For
			// example, it's becomes it\'s inside the triple-quoted literal.
			string escaped = (s ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
			__execute__("print('''" + escaped + "''')");
		}
	}
	/// <summary>
	/// Gives scripts an object-shaped view of the static Kernel, plus a framerate toggle.
	/// </summary>
	public class WrapKernel
	{
		Aardvark.Commands.MeasureFramerate fps_cmd;
		public WrapKernel() {
		fps_cmd = new MeasureFramerate();
		}

		public bool NeedProcessing {
			get {
				return Kernel.NeedProcessing;
			}
			set {
				Kernel.NeedProcessing = value;
			}
		}
		public CommandQueue CommandQueue {
			get {
				return Kernel.CommandQueue;
			}
		}
		public IRenderForm RenderForm {
			get {
				return Kernel.RenderForm;
			}
		}
		/// <summary>
		/// fps(true) stops the current measurement and enqueues a fresh MeasureFramerate;
		/// fps(false) only stops the current one.
		/// </summary>
		public void fps(bool b) {
			if (b) {
				fps_cmd.Stop();
				fps_cmd = new MeasureFramerate();
				Kernel.CommandQueue.Enqueue(fps_cmd);
			} else {
				fps_cmd.Stop();
			}
		}
	}

	public class Demo
	{
		public FractalTerrainDemo.Renderer renderer;
		public Demo(FractalTerrainDemo.Renderer r)
		{
			renderer = r;
			
			renderer.camera.zFar = 1000.0f;

			// The variable is declared null first so the delegate can capture it and re-enqueue
			// itself. Each run schedules the next one 0.01 later and sets NeedProcessing, which
			// keeps requesting processing.
			GeneralPurposeCommand animation=null;
			animation = new GeneralPurposeCommand(delegate(CommandQueue q1){
				Kernel.CommandQueue.EnqueueDelayed(animation, 0.01);
				Kernel.NeedProcessing = true;
			});
			
			Kernel.CommandQueue.Enqueue(animation);
		


			// The background thread builds the bump quad, then three L-system copies at angles
			// 120°, 240° and 0° at distance 90, then the terrain. It starts the soundtrack last.
			new Thread(delegate() {
				create_bump();
				double skew = -0.4487989505128276;
				double distance = 90.0;
				create_LSystem(2.0*Math.PI/3.0, distance, skew);
				create_LSystem(4.0*Math.PI/3.0, distance, skew);
				create_LSystem(0.0*Math.PI/3.0, distance, skew);
				create_terrain();


				new Audio("soundtrack.mp3").Play();
			}).Start();
		}
		public void create_terrain() {
			int order = 8;
			// With order 8, max = 2^7 = 128, so the translation below is -64 in X and Y for delta
			// 0.5.
			float max = (float)Math.Pow(2.0, order - 1);
			FractalTerrain2 ft = new FractalTerrain2(order);
			ft.global_weight = 0.3f;
			ft.delta         = 0.5f;
			FractalTerrainDemo.Mesh mesh = ft.get_mesh();
			
			MeshNode node = new MeshNode("terrain");
			node.transformation.Translate(new Microsoft.DirectX.Vector3(-max * ft.delta, -max * ft.delta, 0));
			node.transformation.Multiply(Microsoft.DirectX.Matrix.RotationX(- (float)(Math.PI / 2)));
			node.set_mesh(mesh);

			node.setup.append_function(
				"shading",
				delegate(Device d){
					d.RenderState.ShadeMode  = ShadeMode.Phong;
				}
			);
			
			// The texture step is enqueued after this command, and that step reads
			// scene["terrain"], which this command sets.
			Kernel.CommandQueue.Enqueue(new GeneralPurposeCommand(delegate(CommandQueue q) {
				renderer.scenegraph.children.Add(node);
				renderer.scene["terrain"] = node;
				Kernel.NeedProcessing = true;
			}));
			create_terrain_texture(ft);
		}
		public void create_terrain_texture(FractalTerrainDemo.FractalTerrain2 ft) {
			// The texture is generated on the calling thread from tile (0,0) at tile resolution
			// 64. Only the scene insertion is queued.
			TextureGenerator gen = new TextureGenerator(ft);

			TextureNode tex = new TextureNode("terrain.texture");
			gen.TileResolution = 64;
			tex.bitmap = gen.generate_texture(0, 0);
			tex.textureState = 0;
			tex.setup.append_function(
				"terrain.texture",
				delegate(Device device){
					// Clears stage 1 and makes the stage output the texture color alone.
					device.SetTexture(1, null);
					device.TextureState[tex.textureState].ColorArgument1 = TextureArgument.TextureColor;
					device.TextureState[tex.textureState].ColorOperation = TextureOperation.SelectArg1;
				}
			);			
			
			Kernel.CommandQueue.Enqueue(new GeneralPurposeCommand(delegate(CommandQueue q) {
				// The terrain is removed and added back so that the texture node comes before it
				// in the children list.
				INode terrain = (INode)renderer.scene["terrain"];
				renderer.scenegraph.children.Remove(terrain);
				renderer.scenegraph.children.Add(tex);
				renderer.scenegraph.children.Add(terrain);
				renderer.scene["terrain.texture"] = tex;
				Kernel.NeedProcessing = true;
			}));
		}

		void create_bump() {
			// The thread only enqueues a command. Loading the normal map and building the quad
			// happen when the queue runs that command.
			new Thread(delegate(){
				Kernel.CommandQueue.Enqueue(new GeneralPurposeCommand(delegate(CommandQueue q) {
					
					loadBump();

					FractalTerrainDemo.Mesh m = new FractalTerrainDemo.Mesh();
					// A 30×30 quad at z = 0, with x from -15 to 15 and y from 0 to 30. It is made
					// of triangles 0-1-2 and 2-3-1, and every normal faces -Z.
					int dim = 15;
					m.vertexArray = new V3f[4];
					m.vertexArray[0] = new V3f(-dim, dim+dim, 0.0f);
					m.vertexArray[1] = new V3f(-dim, dim+-dim, 0.0f);
					m.vertexArray[2] = new V3f(dim, dim+dim, 0.0f);
					m.vertexArray[3] = new V3f(dim, dim+-dim, 0.0f);
					m.colorArray = new C4b[m.vertexArray.Length];
					for (int i = 0; i < m.colorArray.Length; i++)
						m.colorArray[i] = C4b.White;
					m.indexArray = new int[] { 0, 1, 2, 2, 3, 1 };
					m.normalArray = new V3f[] { new V3f(0, 0, -1),
												new V3f(0, 0, -1),
												new V3f(0, 0, -1),
												new V3f(0, 0, -1),
												};
					m.textureCoordinates = new V2f[] { new V2f(0.0f, 0.0f),
													   new V2f(0.0f, 1.0f),
													   new V2f(1.0f, 0.0f),
													   new V2f(1.0f, 1.0f),
													   };
					m.primitiveMode = PrimitiveMode.TriangleList;
					// register in scene

					renderer.lights[1].enabled = true;
					renderer.lights[1].position = new V3f(-1f, 0.0f, 1.0f);
					m.setup = delegate(Device device)
							{
								device.RenderState.CullMode = Cull.None;
								device.RenderState.Lighting = true;

								device.TextureState[0].TextureTransform = TextureTransform.Disable;
								device.TextureState[1].TextureTransform = TextureTransform.Disable;
								device.SetTexture(1, null);
								renderer.lights[1].enabled = true;
								// Encodes the light's normalized direction as the texture factor
								// for the DotProduct3 stage set up in loadBump. For light
								// (-1,0,1), normalized to about (-0.707,0,0.707), this gives r=38,
								// g=128, b=217.
								device.RenderState.TextureFactor = VectorToRGB(renderer.lights[1].position.Normalized());
							};
					MeshNode b = new MeshNode("bump");
					b.set_mesh(m);

					renderer.scenegraph.children.Add(b);
					renderer.scene["bump"] = b;
				}));
				return;
			}).Start();
		}
		public void create_LSystem(double angle, double radius, double skew) {
			// Uses system 2 iterated six times, with a start at the origin, size 1 and dimension
			// 0.05.
			LSystem system = LSystem.get_system(2);
			system.StartingPosition = new V3f(0, 0, 0);
			system.Size = 1.0;
			system.Dimension = 0.05;
			system.iterate();
			system.iterate();
			system.iterate();
			system.iterate();
			system.iterate();
			system.iterate();
			FractalTerrainDemo.Mesh templ = system.getMesh();
			// Create Mesh

			MeshNode node = new MeshNode("lsys");
			// The mesh is scaled by (4,2,4), pushed out by radius along Z and turned by angle
			// about Y, so each call places a copy in a different direction around the origin.
			node.transformation.Multiply(Microsoft.DirectX.Matrix.Scaling(4, 2, 4));
			node.transformation.Multiply(Microsoft.DirectX.Matrix.Translation(new Microsoft.DirectX.Vector3(0, 0, (float)radius)));
			node.transformation.Multiply(Microsoft.DirectX.Matrix.RotationY((float)angle));
			node.set_mesh(templ);

			node.setup.append_function(
				"no texture",
				delegate(Device d) { 
					// Clears both texture stages so the L-system is not drawn with the terrain or
					// bump textures.
					d.SetTexture(0, null);
					d.SetTexture(1, null);
				}
			);

			Kernel.CommandQueue.Enqueue(new GeneralPurposeCommand(delegate(CommandQueue q) {
				renderer.scenegraph.children.Add(node);
				Kernel.NeedProcessing = true;
			}));
		}
		private void loadBump() {

			TextureNode texBump = new TextureNode("terrain.bumpmap");
			// Loads the normal map from a path relative to the working directory when the queued
			// command runs.
			texBump.bitmap = new System.Drawing.Bitmap("FractalTerrainDemo/data/normalmap.png");
			texBump.textureState = 0;
			texBump.setup.append_function(
				"bump",
				delegate(Device device)
				{
					// The stage combines the normal map texel with the texture factor using a dot
					// product, giving per-pixel light intensity.
					device.TextureState[texBump.textureState].ColorArgument2 = TextureArgument.TFactor;
					device.TextureState[texBump.textureState].ColorOperation = TextureOperation.DotProduct3;
					device.TextureState[texBump.textureState].TextureTransform = TextureTransform.Disable;
				}
			);
			renderer.scenegraph.children.Add(texBump);
			renderer.scene["bump.bump"] = texBump;
		}

		/// <summary>
		///  a normal vector is coded as 32 bit in the
		/// following way:	 RGB -> A
		///									8-8-8: XYZ in [-127,127]^3
		///									8:	 255= highlight factor 
		/// so that the intensity is computed as
		///									(r/0xFF * (g-0x80) + (b-0x80) + 0x80)/255.0
		/// </summary>
		private int VectorToRGB(V3f normalVector) {

            // Maps a component in [-1,1] to 127·x+128: -1 becomes 1, 0 becomes 128 and 1 becomes
            // 255. The caller passes a normalized vector.
            int rUnsigned = (int) (127 * normalVector.X + 128);
            int gUnsigned = (int) (127 * normalVector.Y + 128);
            int bUnsigned = (int) (127 * normalVector.Z + 128);

			// unchecked is required because 0xFF000000 exceeds int.MaxValue. The packed ARGB value
			// is therefore a negative int with alpha 255.
			return unchecked((int)0xFF000000) + ( rUnsigned << 16 ) + ( gUnsigned << 8 ) + bUnsigned;
		}
		public void create_light_sphere() {
			// Builds a radius-1 sphere with 5 slices and 5 stacks and draws it immediately on the
			// current device, outside the scenegraph.
			Device device = DX9Device.Device;
			Microsoft.DirectX.Direct3D.Mesh m = Microsoft.DirectX.Direct3D.Mesh.Sphere(device, 1, 5, 5);
			m.DrawSubset(0);
		}
	}	
}

using Aardvark.Command;
using Microsoft.DirectX.Direct3D;

namespace FractalTerrainDemo {
	/// <summary>
	/// <para>
	/// This Command should be able to execute an arbitrary Function on a FractalTerrainDemo.Renderer object.
	/// When constructing the Object the Function to be executed upon doing must be arranged, be it through
	/// nested Functions or a Lambda-like situation in methods.
	/// </para><para>
	/// This duplicated class unfortunately is necessary to get around the restriction that Commands may only 
	/// exist in the same Assembly as they are called from. FractalTerrainDemo cannot use code that invokes
	/// Commands which are defined in Aardvark.Demo2, which is still the assembly where the DX9VisibilityTest
	/// is carried out.
	/// </para><para>
	/// This is an extension of the easy command pattern, which allows the user to define its own object as a
	/// command.
	/// </para>
	/// </summary>
	public class GeneralPurposeCommand : ICommand {
		public delegate void Command(Aardvark.Command.CommandQueue q);
		private Command lambda;

		public GeneralPurposeCommand(Command lambda)
		{
			this.lambda = lambda;
		}

		public void Do(Aardvark.Command.CommandQueue q)
		{
			// The delegate runs with whatever queue Do is given and is not checked for null.
			lambda(q);
		}
	}
}

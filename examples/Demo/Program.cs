using TorvoTro.OFE;
using TorvoTro.OFE.Graphics;
using TorvoTro.OFE.Graphics.OFE2D;
using TorvoTro.OFE.Input;

namespace Demo
{
	/// <summary>
	/// Shows a red box in the middle of the window; Esc ends the program.
	/// </summary>
	class DemoState : GameState
	{
		protected override void Setup()
		{
			Shape.Box(Stage.Default, 1, Color.Red, null, 1, 0, -100, -60, 100, 60);
		}

		public override void Update()
		{
			if (Keyboard.Pressed(Key.Esc))
				Core.Shutdown();
		}
	}

	static class Program
	{
		static void Main()
		{
			Core.Run(new DemoState());
		}
	}
}

namespace TorvoTro.OFE.Input
{
	/// <summary>
	/// Gamepad buttons in the order of an Xbox-style pad's joystick buttons. Button n reads the
	/// pad's joystick button n - 1, so the values start at 1.
	/// </summary>
	public enum Button
	{
		A = 1,
		B,
		X,
		Y,
		LeftBumper,
		RightBumper,
		Back,
		Start,
		Guide,
		LeftStick,
		RightStick
	}
}

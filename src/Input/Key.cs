namespace TorvoTro.OFE.Input
{
	/// <summary>
	/// The keys that Keyboard reads. Each value indexes Keyboard's key arrays, so all lie below 256.
	/// </summary>
	public enum Key
	{
		Num0,
		Num1,
		Num2,
		Num3,
		Num4,
		Num5,
		Num6,
		Num7,
		Num8,
		Num9,

		A,
		B,
		C,
		D,
		E,
		F,
		G,
		H,
		I,
		J,
		K,
		L,
		M,
		N,
		O,
		P,
		Q,
		R,
		S,
		T,
		U,
		V,
		W,
		X,
		Y,
		Z,

		Backspace,
		Esc,
		Enter,
		Space,
		Tab,

		LeftBracket,
		RightBracket,

		LeftCtrl,
		RightCtrl,
		LeftShift,
		RightShift,
		LeftAlt,
		RightAlt,

		F1,
		F2,
		F3,
		F4,
		F5,
		F6,
		F7,
		F8,
		F9,
		F10,
		F11,
		F12,

		Comma,
		Period,
		SemiColon,
		Quote,

		Tilde,
		Minus,
		Equals,

		Up,
		Down,
		Left,
		Right,

		Insert,
		Delete,
		Home,
		End,
		PageUp,
		PageDown,
		PrintScreen,
		ScrollLock,
		Pause
	}
}

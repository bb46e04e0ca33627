/*
 * Base for game screens with one static current state. The constructor runs Init. Set moves
 * Current to Previous, closes the previous state and then runs Setup on this one.
 */
namespace TorvoTro.OFE
{
	public class GameState
	{
		public static GameState Current { get; private set; }

		public static GameState Previous { get; private set; }
		
		public GameState()
		{
			Init();
		}
		
		public void Set()
		{
			Previous = Current;
			Current = this;
			
			if (Previous != null) Previous.Close();
			
			Setup();
		}

		protected virtual void Init()
		{
		}
		
		protected virtual void Setup()
		{
		}
		
		public virtual void Update()
		{
		}
		
		protected virtual void Close()
		{
		}

		public virtual void Dispose()
		{
		}
	}
}

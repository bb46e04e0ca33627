using System.Collections.Generic;
using TorvoTro.OFE.Input;

namespace TorvoTro.OFE.Graphics.OFE2D
{

	public class Stage: GraphicGroup
	{
		/// <summary>
		/// Init must run before the fields below are used, since the Dispose and SetOrigin code
		/// compares against them.
		/// </summary>
		private static Stage defaultStage;	//Stage.Default is used for generic coding
		internal static Stage GUI;
		internal static Stage System;
		private bool isCentered;
		internal bool NeedsSorting = false;
		
		
		internal static void Init()
		{
			// Default is created first. When GUI and System are built, their constructors call
			// SetOrigin, which checks this == Default and so needs Default to exist already.
			defaultStage = new Stage(0);
			GUI = new Stage(-1f);
			System = new Stage(-99f);
		}
		
		
		private List<Graphic> children = new List<Graphic>();
		/// <summary>
		/// This starts at the display center and is set again by CenterOrigin in the constructor.
		/// </summary>
		private Coord origin = new Coord(Display.Center.X, Display.Center.Y);
		
		///<summary>Create a new stage which you can draw things on. Stages with larger priorities are drawn under those with lower priorities.</summary>
		public Stage(float priority)
		{
			Init(priority);
			Camera = new Camera2d();
			CenterOrigin();
		}
		
		public override void Dispose()
		{
			// The three built-in stages are shared, and other code relies on them staying alive.
			if(this == Default || this == System || this == GUI)
			{
				throw new global::System.InvalidOperationException("The default stages cannot be deleted.");
			}
			Clear();
			base.Dispose();
		}
		
		///<summary>Returns the default graphics stage, which is located at priority 0. Assign any objects
		///you want to be drawn to this stage to display them.</summary>
		public static Stage Default
		{
			get
			{
				return defaultStage;
			}
		}
		
		///<summary>Remove all graphic objects from this stage.</summary>
		public void Clear()
		{
			// Each child's SetStage(null) may take it out of children, so the loop runs backward
			// to stay valid while the list shrinks.
			for(int i = children.Count - 1; i >= 0; i--)
			{
				children[i].IsActive = false;
				children[i].SetStage(null);
			}
		}
		
		///<summary>Add a Graphic 2d object to the list of those to draw.</summary>
		public void Add(Graphic newChild)
		{
			children.Add(newChild);
			// The actual sort waits for the next Update, so several Adds in a row lead to only one
			// sort.
			NeedsSorting = true;
		}

		///<summary>Remove a specified Graphic from this stage and disable it.</summary>
		public void Remove(Graphic toRemove)
		{
			if(toRemove != null)
			{
				toRemove.IsActive = false;
				children.Remove(toRemove);
			}
		}

		///<summary>Returns the height of the viewing space. This actually represents
		///the top edge of the screen minus the bottom edge, so it'll may be
		///different than the actual drawing area.</summary>
		public float Height
		{
			get
			{
				// At zoom 2, a 600-high display gives a viewing height of 300 world units.
				if(Target == null)
					return Display.Height * (1f / Camera.Zoom);
				else
					return Target.Height * (1f / Camera.Zoom);
			}
		}

		///<summary>Returns the width of the viewing space. This actually represents
		///the left edge of the screen minus the right edge, so it'll may be
		///different than the actual drawing area.</summary>
		public float Width
		{
			get
			{
				if(Target == null)
					return Display.Width * (1f / Camera.Zoom);
				else
					return Target.Width* (1f / Camera.Zoom);
			}
		}
		
		///<summary>Returns the origin point known as (0, 0) in this stage priority level.
		///By modifying this, you can offset where the (0, 0) position is,
		///and thus where all objects are drawn.</summary>
		public Coord Origin
		{
			get
			{
				return origin;
			}
		}

		///<summary>Returns true if the stage origin is configured to always
		///get centered to the screen.</summary>
		public bool IsCentered
		{
			get
			{
				return isCentered;
			}
		}

		///<summary>Selects the middle of the screen to be this stage's origin, allowing
		///all objects on this stage to be drawn with (0, 0) at the center of the screen.</summary>
		///<seealso cref="SetOrigin()" />
		public void CenterOrigin()
		{
			if(Target == null)
			{
				SetOrigin(new Coord(Display.Center.X, Display.Center.Y));
			}
			else
			{
				SetOrigin(new Coord(Target.Center.X, Target.Center.Y));
			}
			// The flag is set after SetOrigin, because SetOrigin always clears it.
			isCentered = true;
		}

		///<summary>Allows for specification of the position of the Stage.Origin. This will correctly
		///move all graphics to where (0, 0) is now at the specified (x, y) coordinate.</summary>
		///<seealso cref="OFE.Graphics.Graphics2d.Coord.Coord(float, float)" />
		///<seealso cref="CenterOrigin()" />
		public void SetOrigin(int x, int y)
		{
			SetOrigin(new Coord(x, y));
		}

		///<summary>Allows for specification of the position of the Stage.Origin. This will correctly
		///move all graphics to where (0, 0) is now at the specified coordinate.</summary>
		///<seealso cref="OFE.Graphics.Graphics2d.Coord.Coord(float, float)" />
		///<seealso cref="OFE.Graphics.Graphics2d.Coord" />
		public void SetOrigin(Coord origin)
		{
			this.origin = origin;
			if(this == Default)
			{
				// Moving the default origin also moves the System and GUI stages, which keeps all
				// three lined up.
				System.SetOrigin(new Coord(this.origin.X, this.origin.Y));
				GUI.SetOrigin(new Coord(this.origin.X, this.origin.Y));
			}
			// A hand-set origin stops RecenterAll from moving this stage when the display is
			// resized.
			isCentered = false;
		}
		
		internal static void RecenterAll()
		{
			foreach(Stage stage in GraphicGroup.all)
			{
				if(stage.IsCentered) stage.CenterOrigin();
			}
		}
		
		

		///<summary>Returns the current cordinate of this stage's top edge,
		///where its top left position is (0, 0), so x values increase going right,
		///and y valus increase going down. If the Top returns a
		///non-zero value, it means that the camera has a y translation.</summary>
		///<seealso cref="OFE.Graphics.Graphics2d.Camera.CenterY" />
		public float Top
		{
			get
			{
				// The origin is in screen pixels and is scaled into world units by zoom. For
				// origin Y 300, zoom 2 and camera Y 10, Top is -150 + 10 = -140.
				return -Origin.Y * (1f / Camera.Zoom) + Camera.Y;
			}
		}
		
		///<summary>Returns the current cordinate of this stage's bottom edge
		///to be drawn, in the same origin (0, 0) as Top, Bottom, Right, and Origin.</summary>
		public float Bottom
		{
			get
			{
				return Top + Height;
			}
		}

		///<summary>Returns the current cordinate of this stage's left edge,
		///where its top left position is (0, 0), so x values increase going right,
		///and y valus increase going down. If the Left returns a
		///non-zero value, it means that the camera has a x translation.</summary>
		///<seealso cref="OFE.Graphics.Graphics2d.Camera.CenterX" />
		public float Left
		{
			get
			{
				return -Origin.X * (1f / Camera.Zoom) + Camera.X;
			}
		}

		///<summary>Returns the current cordinate of this stage's right edge
		///to be drawn, in the same origin (0, 0) as Left, Top, Bottom, and Origin.</summary>
		public float Right
		{
			get
			{
				return Left + Width;
			}
		}
		
		
		///<summary>Returns a coordinate representing the current center of this stage.</summary>
		public Coord Center
		{
			get
			{
				return new Coord(Left + Width / 2, Top + Height / 2);
			}
		}

		///<summary>Returns action safe space in the four corners as a rectangle.
		///Action safe is the smallest space inside the safe area of
		///a video, designed to show the minimum action that must be
		///shown to text without hiding it off-monitor. There should be no
		///action outside of this space.</summary>
		///<seealso cref="OFE.Graphics.Graphics2d.Screen.ActionSafePercentage" />
		///<seealso cref="OFE.Graphics.Graphics2d.Stage.TitleSafe" />
		public Rectangle ActionSafe
		{
			get
			{
				// This is an inset from each edge. At 5 percent of a width of 800, each side comes
				// in by 40 units.
				float xInset = Width * (Display.ActionSafePercentage / 100.0f);
				float yInset = Height * (Display.ActionSafePercentage / 100.0f);
				return new Rectangle(Left + xInset, Top + yInset, Right - xInset, Bottom - yInset);
			}
		}

		///<summary>Returns title safe space in the four corners as a rectangle.
		///Title safe is the largest space inside the safe area of
		///a video, designed to show the minimum title, credits, or any
		///other text to stay visible on-monitor. There
		///should be no text outside of this space.</summary>
		///<seealso cref="OFE.Graphics.Graphics2d.Screen.TitleSafePercentage" />
		///<seealso cref="OFE.Graphics.Graphics2d.Stage.ActionSafe" />
		public Rectangle TitleSafe
		{
			get
			{
				float xInset = Width * (Display.TitleSafePercentage / 100.0f);
				float yInset = Height * (Display.TitleSafePercentage / 100.0f);
				return new Rectangle(Left + xInset, Top + yInset, Right - xInset, Bottom - yInset);
			}
		}
		
		
		///<summary>Retrieves the mouse's coordinates in this stage.</summary>
		public Coord Mouse
		{
			get
			{
				// Mouse pixels are turned into world units the same way as the edges, then offset
				// from the stage's top-left.
				return new Coord(Input.Mouse.Default.X * (1f / Camera.Zoom) + Left, Input.Mouse.Default.Y * (1f / Camera.Zoom) + Top);
			}
		}

		///<summary>Gets or sets the camera attribute for this stage. By changing where the camera
		///is positioned in the stage, you can offset where things are drawn to create
		///a scrolling stage.</summary>
		///<seealso cref="OFE.Graphics.Graphics2d.Camera2d.Camera2d()" />
		///<seealso cref="OFE.Graphics.Graphics2d.Camera2d.X" />
		///<seealso cref="OFE.Graphics.Graphics2d.Camera2d.Y" />
		///<seealso cref="OFE.Graphics.Graphics2d.Stage.Origin" />
		public Camera2d Camera
		{
			get; set;
		}

		
#region IMethods
		protected override void Draw()
		{
			if(IsActive && Camera != null && children.Count > 0)
			{
				// Start2d and Finish2d must bracket the child draws, and both are skipped when
				// there is nothing to draw.
				DrawCycle.Start2d(this);
				
				foreach(Graphic graphic in children)
				{
					if(graphic.IsActive && graphic.IsVisible)
					{
						graphic.Draw();
					}
				}
				
				DrawCycle.Finish2d();
			}
		}


		protected override void Update()
		{
			if(IsActive && children.Count > 0)
			{
				foreach(Graphic graphic in children)
				{
					// Only parentless graphics are updated here, which leaves children with a
					// parent to that parent.
					if(graphic.Parentless)
					{
						graphic.Update();
					}
				}
				
				if(NeedsSorting)
				{
					Sort();
					
					NeedsSorting = false;
				}
			}
		}
		
		
		///<summary>Sorts all child graphic objects by their z of this stage.</summary>
		internal void Sort()
		{
			children.Sort(sortByZDepth);
		}
		
		
		///<summary>For use with the built-in sort algorithm involved with Stages.</summary>
		private int sortByZDepth(Graphic g1, Graphic g2)
		{
			// Nulls go to the end of the list. Non-null graphics sort by descending AbsoluteZ, so
			// higher Z is drawn first, under lower Z.
			if(g1 == null)
			{
				if(g2 == null)
				{
					return 0;
				}
				else
				{
					return 1;      //if g1 is null and g2 exists, g1 is pushed toward the end, so return 1
				}
			}
			else if(g2 == null)
			{
				if(g1 == null)
				{
					return 0;
				}
				else
				{
					return -1; //if g2 is null and g1 exists, then g2 ends up at the end of the line and positively farther ahead
				}
			}
			else
			{
				return -g1.AbsoluteZ.CompareTo(g2.AbsoluteZ);   //otherwise, do a normal check and return the reverse (because of this algorithm, positive pushes to the end)
			}
		}
#endregion
	}

}

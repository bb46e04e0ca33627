using System.Collections.Generic;

namespace TorvoTro.OFE.Graphics
{
	/// <summary>
	/// A group of graphics that is drawn and updated as one, at a priority. Stages are the only
	/// groups: Stage.RecenterAll reads every member of the list as a Stage.
	/// </summary>
	public abstract class GraphicGroup
	{
		/// <summary>
		/// Every live group, from the highest priority to the lowest.
		/// </summary>
		internal static List<GraphicGroup> all = new List<GraphicGroup>();

		private float priority;

		/// <summary>
		/// Texture to draw the group into. When null, the group draws to the screen.
		/// </summary>
		public Texture Target { get; set; }

		/// <summary>
		/// Color the Target is cleared to before the group draws into it. When null, it is not cleared.
		/// </summary>
		public Color? BackgroundColor { get; set; }

		/// <summary>
		/// When false, the group is neither drawn nor updated.
		/// </summary>
		public bool IsActive { get; set; } = true;

		/// <summary>
		/// Put the group in the list at its priority, after the groups of the same priority.
		/// </summary>
		protected void Init(float priority)
		{
			this.priority = priority;

			int i = 0;
			while(i < all.Count && all[i].priority >= priority)
				i++;
			all.Insert(i, this);
		}

		/// <summary>
		/// Draw every group, from the highest priority to the lowest, so the lowest lies on top.
		/// </summary>
		internal static void DrawAll()
		{
			foreach(GraphicGroup group in all)
			{
				group.Draw();
			}
		}

		/// <summary>
		/// Update every group once. Groups made or disposed during the step take effect on the next.
		/// </summary>
		internal static void UpdateAll()
		{
			foreach(GraphicGroup group in all.ToArray())
			{
				group.Update();
			}
		}

		/// <summary>
		/// Draw the group's graphics.
		/// </summary>
		protected virtual void Draw()
		{
		}

		/// <summary>
		/// Update the group's graphics for one logic step.
		/// </summary>
		protected virtual void Update()
		{
		}

		/// <summary>
		/// Take the group out of the list, so it is no longer drawn or updated.
		/// </summary>
		public virtual void Dispose()
		{
			all.Remove(this);
		}
	}
}

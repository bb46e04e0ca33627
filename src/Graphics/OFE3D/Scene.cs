using System.Collections.Generic;

namespace TorvoTro.OFE.Graphics.OFE3D
{
	/// <summary>
	/// A set of entities that the engine updates each logic step. Only parentless entities are
	/// updated by the scene; children are updated through their parents.
	/// </summary>
	public class Scene
	{
		/// <summary>
		/// Every scene made; Core clears it at the start of each run.
		/// </summary>
		internal static List<Scene> all = new List<Scene>();

		private List<Entity> entities = new List<Entity>();

		public Scene()
		{
			all.Add(this);
		}

		/// <summary>
		/// The first Camera3D added that is still in the scene, or null.
		/// </summary>
		public Camera3D Camera
		{
			get
			{
				foreach (Entity entity in entities)
				{
					if (entity is Camera3D)
						return (Camera3D)entity;
				}

				return null;
			}
		}

		internal static void UpdateAll()
		{
			foreach (Scene scene in all)
			{
				foreach (Entity entity in scene.entities)
				{
					if (entity.Parentless)
						entity.Update();
				}
			}
		}

		public void Add(Entity entity)
		{
			entity.Scene = this;
			entities.Add(entity);
		}

		/// <summary>
		/// Takes the entity out of the scene; its children are left as they are.
		/// </summary>
		public void Kill(Entity entity)
		{
			entities.Remove(entity);
		}
	}
}

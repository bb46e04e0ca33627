using System;
using System.Collections.Generic;
using System.Globalization;
using TorvoTro.OFE.Data;

namespace TorvoTro.OFE.Graphics.OFE3D
{
	/// <summary>
	/// The bones and meshes that models share, read from fileName + ".model" (relative to
	/// Grunt.FullPath). The file is OFEdata whose top-level nodes are bones and meshes:
	///   bone { name: root | position: 0, 0, 0 }
	///   bone { name: arm | parent: root | position: 1, 0, 0 }
	///   mesh { bone: arm | vertex: 0, 0, 0 | vertex: 1, 0, 0 | vertex: 0, 1, 0 | triangle: 0, 1, 2 }
	/// A bone's parent names an earlier or later bone; the first bone with no parent is the root.
	/// A mesh lists its vertices (x, y, z) in order and each triangle as three indices into them;
	/// a mesh that names no known bone hangs on the root. A file that is missing or does not
	/// read leaves BadFile set.
	/// </summary>
	public class ModelSource
	{
		public List<Entity> Bones = new List<Entity>();

		public Entity RootBone;

		public List<Mesh> Meshes = new List<Mesh>();

		public bool BadFile;

		/// <summary>
		/// The models that use this source.
		/// </summary>
		private List<Model> models = new List<Model>();

		public ModelSource(string fileName)
		{
			try
			{
				DataTree file = DataTree.LoadFrom(fileName + ".model");
				var parents = new List<string>();

				foreach (DataTree node in file.Children)
				{
					if (!node.NameIs("bone"))
						continue;

					Entity bone = new Entity();
					string parent = null;

					foreach (DataTree field in node.Children)
					{
						switch (field.NameToLower)
						{
							case "name":
								bone.Name = field.Value;
								break;
							case "parent":
								parent = field.Value;
								break;
							case "position":
								bone.Position = readVector(field);
								break;
						}
					}

					Bones.Add(bone);
					parents.Add(parent);
				}

				for (int i = 0; i < Bones.Count; i++)
				{
					Entity parent = findBone(parents[i]);

					if (parent != null)
						parent.AddChild(Bones[i]);
					else if (RootBone == null)
						RootBone = Bones[i];
				}

				foreach (DataTree node in file.Children)
				{
					if (!node.NameIs("mesh"))
						continue;

					Mesh mesh = new Mesh();
					var vertices = new List<Vector>();

					foreach (DataTree field in node.Children)
					{
						switch (field.NameToLower)
						{
							case "bone":
								mesh.ParentBone = findBone(field.Value);
								break;
							case "vertex":
								vertices.Add(readVector(field));
								break;
							case "triangle":
								var v = field.ValueToList();
								mesh.Polygons.Add(new Polygon(int.Parse(v[0], CultureInfo.InvariantCulture), int.Parse(v[1], CultureInfo.InvariantCulture), int.Parse(v[2], CultureInfo.InvariantCulture)));
								break;
						}
					}

					if (mesh.ParentBone == null)
						mesh.ParentBone = RootBone;

					mesh.Vertices = vertices.ToArray();
					Meshes.Add(mesh);
				}
			}
			catch (Exception e)
			{
				Debug.LogFailure("The model \"" + fileName + ".model\" could not be read: " + e.Message);
				BadFile = true;
			}
		}

		public void Add(Model model)
		{
			models.Add(model);
		}

		public void Remove(Model model)
		{
			models.Remove(model);
		}

		private Entity findBone(string name)
		{
			if (name == null)
				return null;

			foreach (Entity bone in Bones)
			{
				if (bone.Name == name)
					return bone;
			}

			return null;
		}

		private static Vector readVector(DataTree field)
		{
			var v = field.ValueToList();

			return new Vector(float.Parse(v[0], CultureInfo.InvariantCulture), float.Parse(v[1], CultureInfo.InvariantCulture), float.Parse(v[2], CultureInfo.InvariantCulture));
		}
	}
}

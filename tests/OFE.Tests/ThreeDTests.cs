/*
 * Checks the 3D layer: entity parenting and death, movement and turning measured in turns of yaw,
 * per-step scene updates, camera projection and unprojection, model files and ray hits against
 * models and planes. Source writes two text models to a shared temporary folder and points
 * Core.Directory at it only while ModelSource reads. Checks that need the step loop or a window go
 * through Engine.Run; the rest call the types directly.
 */
using System;
using System.IO;
using TorvoTro.OFE.Graphics;
using TorvoTro.OFE.Graphics.OFE3D;
using Xunit;

namespace TorvoTro.OFE.Tests
{
	public class ThreeDTests
	{
		class Counter : Entity
		{
			public int N;
			public Counter(Scene s) : base(s) { }
			/// <summary>
			/// Counts each Update before passing it on to the base entity.
			/// </summary>
			internal override void Update() { N++; base.Update(); }
		}

		static void Near(float x, float y, float z, Vector? v)
		{
			// A null vector throws from .Value, so a miss fails here.
			Assert.Equal(x, v.Value.X, 3);
			Assert.Equal(y, v.Value.Y, 3);
			Assert.Equal(z, v.Value.Z, 3);
		}

		// m: two bones (arm under root, 2 up), a triangle on each, a degenerate triangle at (9, 9, 9);
		// b: a bone and no mesh.
		static ModelSource Source(string name)
		{
			string dir = Path.Combine(Path.GetTempPath(), "ofe3d");
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "m.model"),
				"bone { name: root | position: 0, 0, 0 }\n" +
				"bone { name: arm | parent: root | position: 0, 0, 2 }\n" +
				"mesh { bone: arm | vertex: -1, -1, 0 | vertex: 1, -1, 0 | vertex: 0, 1, 0 | vertex: 9, 9, 9\n" +
				"triangle: 0, 1, 2 | triangle: 3, 3, 3 }\n" +
				"mesh { bone: root | vertex: -1, -1, 0 | vertex: 1, -1, 0 | vertex: 0, 1, 0 | triangle: 0, 1, 2 }\n");
			File.WriteAllText(Path.Combine(dir, "b.model"), "bone { name: root }\n");
			string old = Core.Directory;
			Core.Directory = dir;
			// The finally restores Core.Directory even if ModelSource throws.
			try { return new ModelSource(name); }
			finally { Core.Directory = old; }
		}

		[Fact]
		public void Entity_ChildrenAndDie()
		{
			var scene = new Scene();
			var a = new Camera3D(scene);
			var b = new Entity(scene);
			var c = new Entity(scene);
			a.Position = new Vector(5, 2, 0);
			c.Position = new Vector(1, 0, 0);
			a.AddChild(c);
			Assert.Same(a, c.Parent);
			// (5, 2, 0) from the parent plus its own (1, 0, 0).
			Assert.Equal(new Vector(6, 2, 0), c.AbsolutePosition);

			// Moved to another parent: it leaves the first one's list.
			b.AddChild(c);
			Assert.True(a.Childless);
			Assert.Same(b, c.Parent);
			// With a plain entity at the origin as parent, the absolute position equals its own
			// again.
			Assert.Equal(new Vector(1, 0, 0), c.AbsolutePosition);
			b.ReleaseChild(c);
			Assert.True(c.Parentless && b.Childless);

			a.AddChild(b);
			a.AddChild(c);
			// A Camera3D built on a scene becomes that scene's camera.
			Assert.Same(a, scene.Camera);
			a.Die();
			// Death releases both children and clears the scene's camera.
			Assert.True(b.Parentless && c.Parentless && a.Childless);
			Assert.Null(scene.Camera);
		}

		[Fact]
		public void Entity_MovesFacesAndOrbits()
		{
			var e = new Entity();
			e.MoveForward(2);
			// At yaw 0, forward is +Y.
			Near(0, 2, 0, e.Position);
			e.Yaw = .25f;
			e.MoveForward(1);
			Near(-1, 2, 0, e.Position);

			var p = new Vector(2, -2, 0);
			e.Face(p);
			e.MoveForward(5);
			// From (-1, 2, 0) to (2, -2, 0) is 3 across and 4 down, exactly 5, so facing the point
			// and moving 5 lands on it.
			Near(2, -2, 0, e.Position);
			e.MoveTo(-1, 2, 0);
			e.LookAt(p);
			e.MoveForward(5);
			Near(2, -2, 0, e.Position);

			e.OrbitPoint(new Vector(1, 2, 3), .25f, 2, 1);
			Near(3, 2, 4, e.Position);
			var f = new Entity();
			f.OrbitEntity(e, 0, 2, 0);
			Near(3, 4, 4, f.Position);

			var scene = new Scene();
			f = new Entity(scene);
			f.FaceByCamera(.2f);
			// With no camera in the scene, the yaw stays 0 instead of becoming .2.
			Assert.Equal(0f, f.Yaw);
			new Camera3D(scene).Yaw = .1f;
			f.FaceByCamera(.2f);
			// With a camera, the yaw is the camera's .1 plus the .2 given.
			Assert.Equal(.3f, f.Yaw, 4);
		}

		[Fact]
		public void Scene_UpdatesParentlessEntitiesEachStep()
		{
			Counter parent = null, child = null, killed = null;
			Engine.Run(n =>
			{
				if (n == 0)
				{
					var scene = new Scene();
					parent = new Counter(scene);
					child = new Counter(scene);
					parent.AddChild(child);
					killed = new Counter(scene);
					// A killed entity is never updated.
					scene.Kill(killed);
					return false;
				}
				Assert.Equal(n, parent.N);
				// The child, under a parent, is still updated exactly once per step, like the
				// parent.
				Assert.Equal(n, child.N);
				Assert.Equal(0, killed.N);
				return n == 3;
			});
		}

		[Fact]
		public void Camera3D_FacesTargetAndUnprojects()
		{
			Camera3D cam = null;
			Engine.Run(n =>
			{
				if (n == 0)
				{
					cam = new Camera3D(new Scene());
					cam.Target.Position = new Vector(0, 10, 0);
					return false;
				}
				if (n == 1)
				{
					Assert.Equal(0f, cam.Yaw, 4);
					cam.Target.Position = new Vector(-10, 0, 0);
					return false;
				}
				// A target at -X gives yaw .25, as a quarter turn takes forward from +Y to -X.
				Assert.Equal(.25f, cam.Yaw, 4);
				cam.Target.Position = new Vector(0, 10, 0);

				// 1 / tan(22.5°) on the Y scale means a 45 degree field of view.
				Assert.Equal(1 / Math.Tan(Math.PI / 8), cam.GetProjectionMatrix().M22, 3);
				// d is 0.001 of the near-to-far range; t is half the view's height at that depth.
				float d = .001f * (cam.Far - cam.Near), t = (float)Math.Tan(Math.PI / 8) * d;
				Near(0, d, 0, cam.Unproject(new Coord(320, 240), .001f));
				// The left edge is t times 640 / 480 to the left; the top edge is t up along +Z.
				Near(-t * 4 / 3, d, 0, cam.Unproject(new Coord(0, 240), .001f));
				Near(0, d, t, cam.Unproject(new Coord(320, 0), .001f));
				return true;
			});
		}

		[Fact]
		public void ModelSource_ReadsBonesAndMeshes()
		{
			var src = Source("m");
			Assert.False(src.BadFile);
			Assert.Equal(2, src.Bones.Count);
			Assert.Same(src.Bones[0], src.RootBone);
			Assert.Same(src.RootBone, src.Bones[1].Parent);
			Assert.Equal(new Vector(0, 0, 2), src.Bones[1].AbsolutePosition);
			Assert.Equal(2, src.Meshes.Count);
			Assert.Same(src.Bones[1], src.Meshes[0].ParentBone);
			// The vertex used only by the degenerate triangle is kept.
			Assert.Equal(new Vector(9, 9, 9), src.Meshes[0].Vertices[3]);
			// V3 is the triangle's third index.
			Assert.Equal(2, src.Meshes[0].Polygons[0].V3);

			var model = new Model(new Scene());
			model.SetSource(src);
			Assert.Same(src, model.Source);
			Assert.Same(src.RootBone, model.RootBone);
			// The model gets its own copies of the bones, so moving them leaves the source alone,
			// and ResetBones restores the source's values.
			Assert.NotSame(src.Bones[1], model.Bones[1]);
			model.Bones[1].Position = new Vector(3, 3, 3);
			model.ResetBones();
			Assert.Equal(new Vector(0, 0, 2), model.Bones[1].Position);
			Assert.Equal("arm", model.Bones[1].Name);

			// A missing file sets BadFile instead of throwing.
			Assert.True(Source("missing").BadFile);
		}

		[Fact]
		public void Ray_HitsModelTriangles()
		{
			var model = new Model(new Scene());
			model.SetSource(Source("m"));
			model.Position = new Vector(5, 0, 0);
			// The nearer of the two stacked triangles: the arm's, 2 up.
			Near(5, 0, 2, new Ray(new Vector(5, 0, 10), new Vector(0, 0, -1)).Intersects(model));
			Near(5, 0, 0, new Ray(new Vector(5, 0, 1), new Vector(0, 0, -1)).Intersects(model));
			// Behind the source; a miss, which the degenerate triangle (no plane) must not catch.
			Assert.Null(new Ray(new Vector(5, 0, -1), new Vector(0, 0, -1)).Intersects(model));
			// x 7 is local x 2, outside the triangle's -1..1.
			Assert.Null(new Ray(new Vector(7, 0, 10), new Vector(0, 0, -1)).Intersects(model));
			// (0.6, 0) is outside the triangle until the model turns a quarter.
			var down = new Ray(new Vector(5.6f, 0, 10), new Vector(0, 0, -1));
			Assert.Null(down.Intersects(model));
			// The triangle at y 0 spans x -0.5..0.5. After a quarter turn, the world offset (0.6,
			// 0) is local (0, -0.6), where the triangle spans -0.8..0.8.
			model.Yaw = .25f;
			Near(5.6f, 0, 2, down.Intersects(model));

			var bad = new Model(new Scene());
			bad.SetSource(Source("missing"));
			Assert.Null(down.Intersects(bad));
			bad.SetSource(Source("b"));
			Assert.Null(down.Intersects(bad));
			// A model with a bad file, a source with no mesh, or no source at all gives no hit.
			Assert.Null(down.Intersects(new Model(new Scene())));
		}

		[Fact]
		public void Ray_MeetsPlane()
		{
			var plane = new Plane(new Vector(0, 0, 1), 0);
			var r = Ray.PointAt(new Vector(1, 1, 5), new Vector(1, 1, 3));
			// PointAt keeps the direction (0, 0, -2) at length 2, so the 5 units down to the plane
			// read as 5 / 2 = 2.5.
			Assert.Equal(2.5f, r.IntersectDistance(plane));
			Assert.Equal(new Vector(1, 1, 0), r.Intersects(plane));
			// A ray parallel to the plane has no hit.
			Assert.Null(new Ray(new Vector(0, 0, 5), new Vector(1, 0, 0)).Intersects(plane));
			// The plane z = 1: Normal·p + Distance = 0.
			Assert.Equal(new Vector(1, 1, 1), r.Intersects(new Plane(new Vector(0, 0, 1), -1)));
		}

		[Fact]
		public void Plane_Transform()
		{
			var p = Plane.Transform(new Plane(new Vector(1, 0, 0), 2), Matrix.CreateTranslation(1, 2, 3));
			// Taken as the row (1, 0, 0, 2) times the translation, the normal picks up 2 times (1,
			// 2, 3): (3, 4, 6), and the distance stays 2.
			Assert.Equal(new Vector(3, 4, 6), p.Normal);
			Assert.Equal(2f, p.Distance);
		}
	}
}

using System;
using TorvoTro.OFE.Graphics;
using TorvoTro.OFE.Graphics.OFE3D;
using Xunit;

namespace TorvoTro.OFE.Tests
{
	public class MathsTests
	{
		const int P = 4;

		static void Near(Vector expected, Vector actual)
		{
			Assert.Equal(expected.X, actual.X, P);
			Assert.Equal(expected.Y, actual.Y, P);
			Assert.Equal(expected.Z, actual.Z, P);
		}

		[Fact]
		public void TrigAsAGameCallsItTakesAndGivesRadians()
		{
			Assert.Equal(1f, Mather.Sin(Mather.Pi / 2), P);
			Assert.Equal(0f, Mather.Cos(Mather.Pi / 2), P);
			Assert.Equal(1f, Mather.Tan(Mather.Pi / 4), P);
			Assert.Equal(Mather.Pi / 2, Mather.Asin(1), P);
			Assert.Equal(Mather.Pi / 2, Mather.Acos(0), P);
			Assert.Equal(Mather.Pi / 4, Mather.Atan(1), P);
			Assert.Equal(Mather.Pi / 2, Mather.Atan2(1, 0), P);

			// Entity: yaw 0.25 walks along -X; looking at a point along +X gives yaw -0.25.
			var e = new Entity { Yaw = 0.25f };
			e.MoveForward(2);
			Near(new Vector(-2, 0, 0), e.Position);
			e.LookAt(new Vector(10, 0, 0));
			Assert.Equal(-0.25f, e.Yaw, P);
		}

		[Fact]
		public void WrapModuloClampLerpAndHexFollowTheirRules()
		{
			Assert.Equal(330f, Mather.Wrap(-30f, 0f, 360f), P);
			Assert.Equal(10f, Mather.Wrap(370f, 360f, 0f), P);
			Assert.Equal(3f, Mather.Wrap(5f, 3f, 3f));
			Assert.Equal(0, Mather.Wrap(5, 0, 5));
			Assert.Equal(2, Mather.Wrap(-3, 5, 0));
			Assert.Equal(4, Mather.Modulo(-1, 5));
			Assert.Equal(4f, Mather.Modulo(-6f, 5f), P);
			Assert.Equal(5f, Mather.Clamp(5f, 10f, 0f));
			Assert.Equal(10, Mather.Clamp(15, 0, 10));
			Assert.Equal(20f, Mather.Lerp(10, 20, 1.5f));
			Assert.Equal(10f, Mather.Lerp(10, 20, -1));
			Assert.Equal(255, Mather.ConvertHexStringToInt("#ff"));
			Assert.Equal(255, Mather.ConvertHexStringToInt(" 0XFF"));
			Assert.Equal(0x1234567890L, Mather.ConvertHexStringToLong("0x1234567890"));
			Assert.Throws<FormatException>(() => Mather.ConvertHexStringToInt("0xzz"));
		}

		[Fact]
		public void RotationTurnsXTowardsYAsGLRotateDoes()
		{
			Matrix r = Matrix.Create2dRotation(0.25f);
			Near(new Vector(0, 1, 0), new Vector(1, 0, 0) * r);
			Assert.Equal(90f, r.GetRotation().Z, P);
			// GL.Rotate(a, +Z) maps (1, 0) to (cos a, sin a).
			double a = r.GetRotation().Z * Math.PI / 180;
			Assert.Equal(0, Math.Cos(a), P);
			Assert.Equal(1, Math.Sin(a), P);
		}

		[Fact]
		public void ScaleRotationTranslationProductGivesBackItsParts()
		{
			Matrix m = Matrix.CreateScale(2, 3, 4) * Matrix.Create2dRotation(-0.125f) * Matrix.CreateTranslation(10, 20, 5);
			Near(new Vector(10, 20, 5), m.GetTranslation());
			Near(new Vector(0, 0, -45), m.GetRotation());
			Near(new Vector(2, 3, 4), m.GetScale());
		}

		[Fact]
		public void WorldMatrixAsShapeBuildsItPutsOriginAtPosition()
		{
			// Shape: a 20 x 10 box with its origin at its centre, scale 2, turned a quarter, at (100, 50, 0).
			Matrix world = Matrix.CreateScale(2, 2, 1) * Matrix.Create2dRotation(0.25f) * Matrix.CreateTranslation(100, 50, 0);
			Near(new Vector(100, 50, 0), Vector.Zero * world);
			// Corner (-Origin.X, -Origin.Y) = (-10, -5): scaled (-20, -10), turned (10, -20).
			Near(new Vector(110, 30, 0), Vector.Transform(new Vector(-10, -5, 0), world));

			// TileMap: origin subtracted in the translation, so tile (0, 0) starts at X - Origin.X.
			Matrix tiles = Matrix.CreateScale(1, 1, 1) * Matrix.Create2dRotation(0) * Matrix.CreateTranslation(100 - 16, 50 - 8, 0);
			Near(new Vector(84, 42, 0), Vector.Zero * tiles);
		}

		[Fact]
		public void ViewMatrixAsDrawCycleBuildsItPutsCameraAtStageOrigin()
		{
			Matrix view = Matrix.Create2dTranslation(-30, -40) * Matrix.Create2dScale(2) * Matrix.Create2dRotation(0.25f) * Matrix.Create2dTranslation(320, 240);
			Near(new Vector(320, 240, 0), new Vector(30, 40, 0) * view);
			// DrawCycle's GL.Translate, GL.Rotate(Z) and GL.Scale of the parts give the same point.
			Vector p = new Vector(31, 40, 0), s = view.GetScale(), t = view.GetTranslation();
			double a = view.GetRotation().Z * Math.PI / 180;
			float x = p.X * s.X, y = p.Y * s.Y;
			Near(p * view, new Vector((float)(x * Math.Cos(a) - y * Math.Sin(a)) + t.X, (float)(x * Math.Sin(a) + y * Math.Cos(a)) + t.Y, 0));
		}

		[Fact]
		public void PlaneTransformTakesTheRowVectorTimesTheMatrix()
		{
			// (0, 0, 1, -5) times a translation by (1, 2, 3): the distance, as w, picks up row 4.
			Plane p = Plane.Transform(new Plane(Vector.Up, -5), Matrix.CreateTranslation(1, 2, 3));
			Near(new Vector(-5, -10, -14), p.Normal);
			Assert.Equal(-5f, p.Distance, P);
			p = Plane.Transform(new Plane(Vector.Up, 0), Matrix.CreateTranslation(1, 2, 3));
			Near(Vector.Up, p.Normal);
			Assert.Equal(0f, p.Distance, P);
		}

		[Fact]
		public void VectorAndMatrixAsRayAndCameraUseThem()
		{
			Vector x = new Vector(1, 0, 0), y = new Vector(0, 1, 0);
			Assert.Equal(Vector.Up, Vector.Cross(x, y));
			Assert.Equal(0f, Vector.Dot(x, y));
			Assert.Equal(5f, Vector.Distance(new Vector(3, 4, 0), Vector.Zero), P);
			Assert.True(new Vector(2, 4, 6) == x + Vector.Multiply(2, new Vector(0.5f, 2, 3)) - new Vector(0, 0, 0));
			// Ray: yaw in revolutions about Z, so yaw 0.25 turns forward (+Y) to -X.
			Near(new Vector(-1, 0, 0), Vector.Transform(y, Matrix.CreateFromYawPitchRoll(0.25f, 0, 0)));

			// Camera3D: the look-at looks down -Z; its inverse takes view space back to the world.
			Vector eye = new Vector(3, 4, 5);
			Matrix view = Matrix.CreateLookAt(eye, Vector.Zero, Vector.Up);
			Near(new Vector(0, 0, 0), eye * view);
			Near(new Vector(0, 0, -Vector.Distance(eye, Vector.Zero)), Vector.Zero * view);
			Near(new Vector(1, 2, 3), Vector.Transform(new Vector(1, 2, 3) * view, Matrix.Invert(view)));
			Near(Vector.Zero, new Vector(0, 0, -Vector.Distance(eye, Vector.Zero)) * Matrix.Invert(view));

			// Field of view in degrees: 45 gives 1 / tan(22.5 degrees) on the Y scale.
			Assert.Equal(1 / Math.Tan(Math.PI / 8), Matrix.CreatePerspectiveFOV(45, 1, 1, 100).M22, P);
		}
	}
}

using System;
using OpenTK;
using TorvoTro.OFE.Graphics.OFE3D;

namespace TorvoTro.OFE.Graphics.OFE3D
{
	public struct Ray
	{
		public Vector Direction;

		public Vector Source;
		
		public Ray(Vector source, Vector direction)
		{
			Source = source;
			
			Direction = direction;
		}

		public static Ray PointAt(Vector source, Vector pointAt)
		{
			return new Ray
			{
				Source = source,
				Direction = pointAt - source
			};
		}

		/// <summary>
		/// Returns the hit on any mesh triangle that lies nearest to Source, or null when the model
		/// is null, has no source, or its source is marked bad or has no meshes.
		/// </summary>
		public Vector? Intersects(Model model)
		{
			if(model == null || model.Source == null || model.Source.BadFile || model.Source.Meshes.Count < 1)
				return null;
			
			var found = false;
			Vector closestIntersection = new Vector();
			
			foreach(Mesh m in model.Source.Meshes)
			{
				// Each mesh is offset by its parent bone's absolute position, then by the model's
				// yaw/pitch/roll, then by the model position, in that order.
				var moveMesh = Matrix.CreateTranslation(m.ParentBone.AbsolutePosition.X, m.ParentBone.AbsolutePosition.Y, m.ParentBone.AbsolutePosition.Z);
				
				// The vertices are transformed in a copy so the mesh's stored points stay in model
				// space.
				var copyPoints = new Vector[m.Vertices.Length];
				
				m.Vertices.CopyTo(copyPoints, 0);
				
				var moveUniverse = moveMesh * Matrix.CreateFromYawPitchRoll(model.Yaw, model.Pitch, model.Roll) * Matrix.CreateTranslation(model.X, model.Y, model.Z);
				
				for(var i = 0; i < copyPoints.Length; i++)
					copyPoints[i] = Vector.Transform(copyPoints[i], moveUniverse);
				
				foreach(var face in m.Polygons)
				{
					var vertices = new[] { copyPoints[face.V1], copyPoints[face.V2], copyPoints[face.V3] };
					
					var e1 = vertices[1] - vertices[0];
					var e2 = vertices[2] - vertices[0];
					
					var n = Vector.Cross(e1, e2);

					// A zero cross product means the triangle has collapsed to a line or point and
					// has no plane to hit.
					if(n == Vector.Zero)
						continue;
					
					var vertexToSource = Source - vertices[0];
					// t solves the plane equation n·(Source + t*Direction - v0) = 0, so t =
					// -n·(Source - v0) / n·Direction.
					var dividend = -Vector.Dot(n, vertexToSource);
					var divisor = Vector.Dot(n, Direction);
					
					//prevent division by zero or rediculously small because float rounding or something
					if(Math.Abs(divisor) < 0.000001f)
					{
						//because the ray source is exactly on the plane
						if(dividend == 0)
						 	return Source;
						
						// The ray runs parallel to this face without lying in it, so it cannot
						// hit.
						continue;
					}
					
					var t = dividend / divisor;
					
					// A negative t lies behind the source, and only forward hits count.
					if(t < 0)
						continue;
					
					var intersectionPoint = Source + Vector.Multiply(t, Direction);
					
					var dot00 = Vector.Dot(e1, e1);
					var dot01 = Vector.Dot(e1, e2);
					var dot02 = Vector.Dot(e2, e2);
					var vertexToIntersection = intersectionPoint - vertices[0];

					var dot10 = Vector.Dot(vertexToIntersection, e1);
					var dot11 = Vector.Dot(vertexToIntersection, e2);
					// These are barycentric weights found from dot products, so the point is
					// inside when u >= 0, v >= 0 and u + v <= 1.
					var divisor2 = dot01 * dot01 - dot00 * dot02;

					var u = (dot01 * dot11 - dot02 * dot10) / divisor2;
					
					if(u < 0 || u > 1)
						continue;

					var v = (dot01 * dot10 - dot00 * dot11) / divisor2;

					if(v < 0 || u + v > 1)
						continue;
					
					if(found)
					{
						//to get the closest intersection point
						if(Vector.Distance(Source, intersectionPoint) < Vector.Distance(Source, closestIntersection))
							closestIntersection = intersectionPoint;
					}
					else
					{
						found = true;
						closestIntersection = intersectionPoint;
					}
				}
			}
			
			if(found)
				return closestIntersection;
			
			return null;
		}
		
		//perform a ray plane intersection test
		public Vector? Intersects(Plane plane)
		{
			var d = IntersectDistance(plane);
			
			if(d == null)
				return null;
			
			return new Vector()
			{
				X = Source.X + Direction.X * (float)d,
				Y = Source.Y + Direction.Y * (float)d,
				Z = Source.Z + Direction.Z * (float)d
			};
		}
		
		//returns distance until intersection between the source and a plane
		public float? IntersectDistance(Plane plane)
		{
			// A zero dot product means the ray is parallel to the plane and never meets it.
			if(Vector.Dot(plane.Normal, Direction) == 0)
				return null;
			
			// The plane holds the points p where Normal·p + Distance = 0, as its four components
			// give. With normal (0,1,0), distance -1, Source (0,5,0) and Direction (0,-1,0) the
			// distance is (-5 + 1) / -1 = 4.
			return (Vector.Dot(plane.Normal, Vector.Zero - Source) - plane.Distance) / Vector.Dot(plane.Normal, Direction);
		}
	}

}

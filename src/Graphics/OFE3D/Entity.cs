/*
 * Models a node in a 3D scene tree with a position, scale, rotation, yaw/pitch/roll, a parent link
 * and a child list. AddChild and the release methods keep the parent field and the child list in
 * step. Update walks down the tree from whichever entity it is called on. Facing and movement work
 * in revolutions of yaw, offset by a quarter turn, so a yaw of zero points along +Y.
 */
using System;
using System.Collections.Generic;
using TorvoTro.OFE.Graphics.OFE2D;

namespace TorvoTro.OFE.Graphics.OFE3D
{
    public class Entity
    {
        public string Name;

        /// <summary>
        /// Unique ID. Created automatically and fairly safe to assume is unique for every entity.
		/// Even entities added after others have been destroyed are guaranteed unique.
        /// </summary>
        public Guid GUID = Guid.NewGuid();

        public int Index;
        public bool Active = true;
        public bool Visible = true;
        public Scene Scene;

        private Entity parent = null;
        private List<Entity> childList = new List<Entity>();

        public Vector Position;
        public Vector Scale = new Vector(1, 1, 1);
        public Quaternion Rotation = new Quaternion(0, 0, 0, 1);

        /// <summary>
        /// The entity's yaw. (Modeling is off-by-1/4, so keep this in mind when importing models.)
        /// </summary>
        public float Yaw = 0;
        public float Pitch = 0;
        public float Roll = 0;

        /// <summary>
        /// The maximum distance from which an entity may be visible.
        /// </summary>
        public float CullDistance = 0;
        public Color Color = Color.Gray;

        public Entity Parent
        {
            get
            {
                return parent;
            }
        }

        public bool Parentless
        {
            get
            {
                if (parent == null)
                    return true;
                else
                    return false;
            }
        }

        public bool Childless
        {
            get
            {
                if (ChildCount > 0)
                    return false;
                else
                    return true;
            }
        }

        public int ChildCount
        {
            get
            {
                return childList.Count;
            }
        }

        public Vector AbsolutePosition
        {
            get
            {
                // Only positions are summed; the parents' rotation and scale are not applied. For
                // example, a child at (1,0,0) under a parent at (5,2,0) reports (6,2,0).
                if (Parentless)
                    return Position;
                else
                    return Parent.AbsolutePosition + Position;
            }
        }

        public float X
        {
            get { return Position.X; }
            set { Position.X = value; }
        }

        public float Y
        {
            get { return Position.Y; }
            set { Position.Y = value; }
        }

        public float Z
        {
            get { return Position.Z; }
            set { Position.Z = value; }
        }
        
        /// <summary>
        /// Leaves Scene null and registers with no scene, unlike the overload below.
        /// </summary>
        public Entity()
        {

        }

        public Entity(Scene scene)
        {
            Scene = scene;

            scene.Add(this);
        }

        internal virtual void Draw()
        {

        }

        internal virtual void Update()
        {
            // Active is not checked here, so the recursion reaches every descendant.
            foreach (Entity child in childList)
            {
                child.Update();
            }
        }

        public void AddChild(Entity child)
        {
            // The child is detached from its old parent first, so it is not left in that parent's
            // list.
            if (!child.Parentless)
                child.parent.ReleaseChild(child);

            child.parent = this;
            childList.Add(child);
        }

        public virtual void Die()
        {
            // Children are only detached, not killed, so they stay on as parentless entities.
            ReleaseChildren();

            if (Scene != null)
                Scene.Kill(this);
        }

        public void Face(float angle)
        {
            Yaw = angle;
        }

        public void Face(Entity entity)
        {
            Face(entity.Position);
        }

        public void Face(Vector point)
        {
            // Atan2 measures from +X, and taking off a quarter turn matches MoveForward's
            // +Y-forward convention. A point straight along +X gives atan2 of 0, so Yaw becomes
            // -0.25, and MoveForward then adds the whole distance to X.
            Yaw = Mather.RadiansToRevolutions(Mather.Atan2(point.Y - Y, point.X - X)) - .25f;
        }

        public void FaceByCamera(float angle)
        {
            if (Scene != null && Scene.Camera != null)
                FaceByEntity(angle, Scene.Camera);
        }

        public void FaceByEntity(float angle, Entity entity)
        {
            // The angle is taken relative to the other entity's yaw; a null entity leaves Yaw
            // unchanged.
            if (entity != null)
                Yaw = angle + entity.Yaw;
        }

        public void FaceCamera()
        {
            Face(Scene.Camera);
        }

        public void LookAt(Vector point)
        {
            Yaw = Mather.RadiansToRevolutions(Mather.Atan2(point.Y - Y, point.X - X)) - .25f;
        }

        public void MoveForward(float distance)
        {
            // Yaw is in revolutions; at Yaw 0 the sine is 0 and the cosine is 1, so the move goes
            // entirely along +Y.
            X -= Mather.Sin(Mather.RevolutionsToRadians(Yaw)) * distance;
            Y += Mather.Cos(Mather.RevolutionsToRadians(Yaw)) * distance;
        }

        public void MoveTo(Vector position)
        {
            Position = position;
        }

        public void MoveTo(float x, float y, float z)
        {
            Position = new Vector(x, y, z);
        }

        public void OrbitPoint(Vector point, float angle, float distance, float height)
        {
            // An angle of 0 places the entity the given distance along +Y from the point, and 0.25
            // places it along +X. Height is added to the point's Z, so it is an offset, not an
            // absolute height.
            angle = Mather.RevolutionsToRadians(angle);

            X = point.X + (Mather.Sin(angle) * distance);
            Y = point.Y + (Mather.Cos(angle) * distance);
            Z = point.Z + height;
        }

        public void OrbitEntity(Entity entity, float angle, float distance, float height)
        {
            OrbitPoint(entity.Position, angle, distance, height);
        }

        public void ReleaseChild(Entity entity)
        {
            // The parent link is cleared only when it points here, but the entity is removed from
            // the list in any case.
            if (entity.parent == this)
                entity.parent = null;

            childList.Remove(entity);
        }

        public void ReleaseChildren()
        {
            foreach (Entity entity in childList)
            {
                entity.parent = null;
            }

            childList.Clear();
        }
    }
}

/*
 * Binds a scene entity to a ModelSource and keeps its own list of bone entities copied from that
 * source. The constructor adds the model to the scene and, given a filename, creates a source and
 * registers with it. Only SetSource fills Bones, and ResetBones later copies the source's bone
 * values back by index. Die unregisters from the source before the base entity teardown. Draw
 * returns early for inactive, hidden, camera-less or distant models.
 */
using System;
using System.Collections.Generic;

namespace TorvoTro.OFE.Graphics.OFE3D
{
	public class Model : Entity
    {
       
        private ModelSource source;
		
		/// <summary>
		/// Use this entity to animate the other bones.
		/// </summary>
        public Entity RootBone;

        public ModelSource Source
        {
            get
            {
                return source;
            }
        }

        public Model(Scene scene) : this(scene, false, null)
        {
        }

        public Model(Scene scene, bool active, string fileName) : this(scene, active, fileName, 0, 0, 0)
        {
        }

        public List<Entity> Bones = new List<Entity>();

        public Model(Scene scene, bool active, string fileName, float x, float y, float z)
        {
            scene.Add(this);
            Active = active;

            if (fileName != null && fileName != string.Empty)
            {
                source = new ModelSource(fileName);
                source.Add(this);
            }

            Position.X = x;
            Position.Y = y;
            Position.Z = z;
        }

        /// <summary>
        /// Match the bones of the entity exactly to what is in the base model.
        /// </summary>
        public void ResetBones()
        {
            // Bones are matched to the source only by their place in the list, so the reset is
            // skipped entirely when the counts differ.
            if (Bones.Count != Source.Bones.Count) return;

            // If not, reset all of the bones to their values in the main model.
            for (int id = 0; id < Bones.Count; id++)
            {
                Bones[id].Name = Source.Bones[id].Name;
                Bones[id].Position = Source.Bones[id].Position;
                Bones[id].Rotation = Source.Bones[id].Rotation;
                Bones[id].Scale = Source.Bones[id].Scale;
            }
        }

        public void SetSource(ModelSource source)
        {
            if (this.source != null)
            {
                this.source.Remove(this);
            }

            if (source != null)
            {
                this.source = source;
                source.Add(this);

                // Each source bone becomes a new Entity with its values copied, replacing any
                // bones from a previous source.
                Bones.Clear();

                foreach (Entity sourceBone in source.Bones)
                {
                    Entity bone = new Entity();
                    bone.Name = sourceBone.Name;
                    bone.Position = sourceBone.Position;
                    bone.Rotation = sourceBone.Rotation;
                    bone.Scale = sourceBone.Scale;
                    Bones.Add(bone);
                }

                // RootBone is the source's own root entity, not one of the copies in Bones.
                RootBone = source.RootBone;
            }
        }

        public override void Die()
        {
            if (source != null)
            {
                source.Remove(this);
            }

            base.Die();
        }

        internal override void Draw()
        {
            base.Draw();

            if (!Active || !Visible || Scene.Camera == null)
            {
                return;
            }

            // A CullDistance of zero or less turns culling off. Distance is measured between
            // absolute positions, so parent offsets count.
            if (CullDistance > 0 && Vector.Distance(AbsolutePosition, Scene.Camera.AbsolutePosition) > CullDistance)
            {
                return;
            }
        }
    }
}

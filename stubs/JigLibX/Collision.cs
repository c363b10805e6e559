// Stand-in for JigLibX.Collision: collision skins and their materials. Each primitive of a skin
// becomes a Jitter2 rigid body of its own, which gives it its own material; a body that moves
// holds one primitive, as every moving body of the game does.
using System.Collections.Generic;
using Jitter2.Dynamics;
using JigLibX.Geometry;
using JigLibX.Physics;
using Microsoft.Xna.Framework;

namespace JigLibX.Collision
{
    /// <summary>Raised when the owner skin touches another; false drops that contact.</summary>
    public delegate bool CollisionCallbackFn(CollisionSkin owner, CollisionSkin collidee);

    public class MaterialProperties
    {
        public MaterialProperties(float elasticity, float staticRoughness, float dynamicRoughness)
        {
            Elasticity = elasticity;
            StaticRoughness = staticRoughness;
            DynamicRoughness = dynamicRoughness;
        }

        internal float Elasticity { get; private set; }
        internal float StaticRoughness { get; private set; }
        internal float DynamicRoughness { get; private set; }
    }

    /// <summary>One primitive of a skin, with its Jitter2 body and its material.</summary>
    internal class Part
    {
        internal CollisionSkin Skin;
        internal Primitive Primitive;
        internal RigidBody Rigid;
        internal MaterialProperties Material;
    }

    public class CollisionSkin
    {
        internal readonly List<Part> Parts = new List<Part>();

        public CollisionSkin(Body owner) { Owner = owner; }

        public Body Owner { get; private set; }

        public event CollisionCallbackFn callbackFn;

        internal bool Touch(CollisionSkin collidee)
        {
            return callbackFn == null || callbackFn(this, collidee);
        }

        public int AddPrimitive(Primitive prim, MaterialProperties matProps)
        {
            PhysicsSystem system = PhysicsSystem.CurrentPhysicsSystem;
            Part part = new Part { Skin = this, Primitive = prim, Material = matProps, Rigid = system.World.CreateRigidBody() };
            part.Rigid.AddShape(prim.CreateShape());
            part.Rigid.Tag = part;
            part.Rigid.Damping = (0, 0);
            system.Parts[part.Rigid.Handle] = part;
            Parts.Add(part);
            Owner.Added(part);
            return Parts.Count - 1;
        }

        /// <summary>Takes effect at once, on that primitive alone.</summary>
        public void SetMaterialProperties(int prim, MaterialProperties matProps)
        {
            Parts[prim].Material = matProps;
        }

        /// <summary>Mass, centre of mass and inertia (about the body origin and about the centre of
        /// mass) of the skin's primitives as solids.</summary>
        public void GetMassProperties(PrimitiveProperties primitiveProperties, out float mass, out Vector3 centerOfMass, out Matrix inertiaTensor, out Matrix inertiaTensorCoM)
        {
            float volume = 0;
            foreach (Part p in Parts)
                volume += p.Primitive.Volume;
            float density = primitiveProperties.MassType == PrimitiveProperties.MassTypeEnum.Mass ? primitiveProperties.MassOrDensity / volume : primitiveProperties.MassOrDensity;
            mass = density * volume;
            centerOfMass = Vector3.Zero;
            foreach (Part p in Parts)
                centerOfMass += p.Primitive.Centre * (p.Primitive.Volume / volume);
            inertiaTensor = Shifted(Vector3.Zero, density);
            inertiaTensorCoM = Shifted(centerOfMass, density);
        }

        // Sum of the primitives' inertias about the point, by the parallel axis theorem.
        Matrix Shifted(Vector3 point, float density)
        {
            float[] sum = new float[9];
            foreach (Part p in Parts)
            {
                float m = density * p.Primitive.Volume;
                Matrix own = p.Primitive.Inertia(m);
                Vector3 d = p.Primitive.Centre - point;
                float[] r = { d.X, d.Y, d.Z };
                float[] diagonal = { own.M11, own.M22, own.M33 };
                for (int i = 0; i < 3; i++)
                    for (int j = 0; j < 3; j++)
                        sum[i * 3 + j] += (i == j ? diagonal[i] + m * Vector3.Dot(d, d) : 0) - m * r[i] * r[j];
            }
            return new Matrix(sum[0], sum[1], sum[2], 0, sum[3], sum[4], sum[5], 0, sum[6], sum[7], sum[8], 0, 0, 0, 0, 1);
        }
    }

    public class CollisionSystem
    {
        public bool UseSweepTests { get; set; }
    }

    /// <summary>Sweep and prune: Jitter2's own broad phase does the work.</summary>
    public class CollisionSystemSAP : CollisionSystem { }
}

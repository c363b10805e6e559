// Stand-in for JigLibX.Physics: the physics system and its bodies, handed on to Jitter2.
using System;
using System.Collections.Generic;
using Jitter2;
using Jitter2.Collision;
using Jitter2.Collision.Shapes;
using Jitter2.Dynamics;
using Jitter2.LinearMath;
using Jitter2.Unmanaged;
using JigLibX.Collision;
using Microsoft.Xna.Framework;
using Num = System.Numerics;

namespace JigLibX.Physics
{
    public class PhysicsSystem : INarrowPhaseFilter
    {
        // Steps no longer than this, so that a fast ball or player meets every wall on its way.
        const float MaxStep = 1f / 120f;
        // A contact this far apart is only foreseen; the skins do not touch yet.
        const float Tolerance = 0.05f;

        internal readonly World World = new World();
        internal readonly Dictionary<JHandle<RigidBodyData>, Part> Parts = new Dictionary<JHandle<RigidBodyData>, Part>();
        int collisionIterations = 6, contactIterations = 4;

        public enum Solver { Normal }

        /// <summary>The new system becomes the current one, which bodies join.</summary>
        public PhysicsSystem()
        {
            CurrentPhysicsSystem = this;
            World.NarrowPhaseFilter = this;
            World.SubstepCount = 2;
            World.PreSubStep += CombineMaterials;
        }

        public static PhysicsSystem CurrentPhysicsSystem { get; private set; }

        public CollisionSystem CollisionSystem { get; set; }
        /// <summary>
        /// The solver type is stored and never read in this stub, whereas JigLibX uses it to choose
        /// its contact solver.
        /// </summary>
        public Solver SolverType { get; set; }
        /// <summary>
        /// Stored and never read here, whereas JigLibX spreads the removal of penetration over this
        /// many steps.
        /// </summary>
        public int NumPenetrationRelaxtionTimesteps { get; set; }

        /// <summary>Off: no body ever sleeps.</summary>
        public bool EnableFreezing
        {
            get { return World.AllowDeactivation; }
            set { World.AllowDeactivation = value; }
        }

        public int NumCollisionIterations
        {
            get { return collisionIterations; }
            set { collisionIterations = value; World.SolverIterations = (collisionIterations, contactIterations); }
        }

        public int NumContactIterations
        {
            get { return contactIterations; }
            set { contactIterations = value; World.SolverIterations = (collisionIterations, contactIterations); }
        }

        public Vector3 Gravity
        {
            get { return Body.X(World.Gravity); }
            set { World.Gravity = Body.J(value); }
        }

        /// <summary>Runs collision and dynamics for dt seconds.</summary>
        public void Integrate(float dt)
        {
            // JigLibX takes one step per call, but this stub splits dt into equal steps of at most
            // MaxStep: a dt of 0.02 s gives 3 steps of about 0.0067 s each, and Jitter2 then cuts
            // each one into its two substeps.
            int steps = (int)Math.Ceiling(dt / MaxStep);
            for (int i = 0; i < steps; i++)
                World.Step(dt / steps, false);
        }

        // A contact takes the product of its two primitives' materials.
        void CombineMaterials(TimeStep step)
        {
            Span<ContactData> contacts = World.RawData.ActiveContacts;
            for (int i = 0; i < contacts.Length; i++)
            {
                Part a, b;
                if (Parts.TryGetValue(contacts[i].Body1, out a) && Parts.TryGetValue(contacts[i].Body2, out b))
                {
                    // Only the dynamic roughnesses are multiplied, because a Jitter2 contact holds
                    // one friction value, so StaticRoughness is never read, unlike JigLibX, which
                    // also pairs the static roughnesses.
                    contacts[i].Friction = a.Material.DynamicRoughness * b.Material.DynamicRoughness;
                    contacts[i].Restitution = a.Material.Elasticity * b.Material.Elasticity;
                }
            }
        }

        // Drops the contacts of a body that is not enabled, and raises the skins' callbacks.
        bool INarrowPhaseFilter.Filter(RigidBodyShape shapeA, RigidBodyShape shapeB, ref JVector pointA, ref JVector pointB, ref JVector normal, ref float penetration)
        {
            Part a = (Part)shapeA.RigidBody.Tag, b = (Part)shapeB.RigidBody.Tag;
            if (!a.Skin.Owner.Enabled || !b.Skin.Owner.Enabled)
                return false;
            if (penetration < -Tolerance)
                return true;
            bool keepA = a.Skin.Touch(b.Skin);
            bool keepB = b.Skin.Touch(a.Skin);
            return keepA && keepB;
        }
    }

    public class Body
    {
        readonly List<Part> parts = new List<Part>();
        bool immovable;
        float mass = 1;
        Matrix inertia;
        bool inertiaSet;

        public CollisionSkin CollisionSkin { get; set; }

        internal bool Enabled { get; private set; }

        internal static JVector J(Vector3 v) { return new JVector(v.X, v.Y, v.Z); }
        internal static Vector3 X(JVector v) { return new Vector3(v.X, v.Y, v.Z); }

        internal static JQuaternion J(Matrix m)
        {
            Num.Quaternion q = Num.Quaternion.CreateFromRotationMatrix(new Num.Matrix4x4(m.M11, m.M12, m.M13, 0, m.M21, m.M22, m.M23, 0, m.M31, m.M32, m.M33, 0, 0, 0, 0, 1));
            return new JQuaternion(q.X, q.Y, q.Z, q.W);
        }

        internal static Matrix X(JQuaternion q)
        {
            Num.Matrix4x4 m = Num.Matrix4x4.CreateFromQuaternion(new Num.Quaternion(q.X, q.Y, q.Z, q.W));
            return new Matrix(m.M11, m.M12, m.M13, 0, m.M21, m.M22, m.M23, 0, m.M31, m.M32, m.M33, 0, 0, 0, 0, 1);
        }

        internal void Added(Part part)
        {
            Matrix orientation = parts.Count > 0 ? Orientation : Matrix.Identity;
            Vector3 position = parts.Count > 0 ? Position : Vector3.Zero;
            parts.Add(part);
            part.Rigid.SetMassInertia(mass);
            Place(part, position, orientation);
            Update();
        }

        // Static while not enabled or immovable, dynamic otherwise.
        void Update()
        {
            MotionType motion = Enabled && !immovable ? MotionType.Dynamic : MotionType.Static;
            bool sweep = PhysicsSystem.CurrentPhysicsSystem.CollisionSystem != null && PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.UseSweepTests;
            foreach (Part part in parts)
            {
                if (part.Rigid.MotionType != motion)
                    part.Rigid.MotionType = motion;
                part.Rigid.EnableCcd = sweep && motion == MotionType.Dynamic;
            }
        }

        void Place(Part part, Vector3 position, Matrix orientation)
        {
            part.Rigid.Position = J(position + Vector3.Transform(part.Primitive.Centre, orientation));
            part.Rigid.Orientation = J(orientation);
        }

        bool Dynamic { get { return parts.Count > 0 && parts[0].Rigid.MotionType == MotionType.Dynamic; } }

        /// <summary>
        /// A disabled body stays in the Jitter2 world as a static body whose contacts the filter
        /// drops, unlike JigLibX, where disabling a body removes it from the physics system.
        /// </summary>
        public void EnableBody() { Enabled = true; Update(); }
        public void DisableBody() { Enabled = false; Update(); }

        public bool Immovable
        {
            get { return immovable; }
            set { immovable = value; Update(); }
        }

        public float Mass
        {
            get { return mass; }
            set
            {
                mass = value;
                foreach (Part part in parts)
                {
                    if (inertiaSet)
                        part.Rigid.SetMassInertia(new JSymmetricMatrix(inertia.M11, inertia.M12, inertia.M13, inertia.M22, inertia.M23, inertia.M33), mass, false);
                    else
                        part.Rigid.SetMassInertia(mass);
                }
            }
        }

        public Matrix BodyInertia
        {
            set
            {
                inertia = value;
                inertiaSet = true;
                Mass = mass;
            }
        }

        /// <summary>Places the body and stops it.</summary>
        public void MoveTo(Vector3 pos, Matrix orientation)
        {
            foreach (Part part in parts)
            {
                Place(part, pos, orientation);
                if (Dynamic)
                {
                    part.Rigid.Velocity = JVector.Zero;
                    part.Rigid.AngularVelocity = JVector.Zero;
                }
            }
        }

        public Vector3 Position
        {
            get
            {
                return X(parts[0].Rigid.Position) - Vector3.Transform(parts[0].Primitive.Centre, Orientation);
            }
            set
            {
                Matrix orientation = Orientation;
                foreach (Part part in parts)
                    Place(part, value, orientation);
            }
        }

        public Matrix Orientation { get { return X(parts[0].Rigid.Orientation); } }

        public Vector3 Velocity
        {
            get { return Dynamic ? X(parts[0].Rigid.Velocity) : Vector3.Zero; }
            set { if (Dynamic) parts[0].Rigid.Velocity = J(value); }
        }

        public Vector3 AngularVelocity
        {
            get { return Dynamic ? X(parts[0].Rigid.AngularVelocity) : Vector3.Zero; }
            set { if (Dynamic) parts[0].Rigid.AngularVelocity = J(value); }
        }

        public Vector3 Force { get { return X(parts[0].Rigid.Force); } }

        /// <summary>An impulse at the centre of mass.</summary>
        public void ApplyWorldImpulse(Vector3 impulse)
        {
            if (Dynamic)
            {
                JVector j = J(impulse);
                parts[0].Rigid.ApplyImpulse(j, true);
            }
        }
    }

    /// <summary>Made by the game and joined to nothing.</summary>
    public class ConstraintWorldPoint { }

    /// <summary>Made by the game and joined to nothing.</summary>
    public class ConstraintVelocity { }
}

// Stand-in for JigLibX.Geometry: the primitives a collision skin holds, made into Jitter2 shapes.
using System;
using Jitter2.Collision.Shapes;
using Jitter2.LinearMath;
using Microsoft.Xna.Framework;

namespace JigLibX.Geometry
{
    public abstract class Primitive
    {
        /// <summary>Centre of the primitive in body space.</summary>
        internal abstract Vector3 Centre { get; }
        internal abstract float Volume { get; }
        /// <summary>Inertia of the solid primitive about its centre, for the given mass.</summary>
        internal abstract Matrix Inertia(float mass);
        internal abstract RigidBodyShape CreateShape();
    }

    /// <summary>A box given by its corner in body space, its orientation and its side lengths.</summary>
    public class Box : Primitive
    {
        readonly Vector3 position, sides;
        readonly Matrix orientation;

        public Box(Vector3 pos, Matrix orient, Vector3 sideLengths)
        {
            position = pos;
            orientation = orient;
            sides = sideLengths;
        }

        internal override Vector3 Centre
        {
            get
            {
                return position + Vector3.Transform(sides / 2, orientation);
            }
        }

        internal override float Volume { get { return sides.X * sides.Y * sides.Z; } }

        internal override Matrix Inertia(float mass)
        {
            Vector3 s = new Vector3(sides.X * sides.X, sides.Y * sides.Y, sides.Z * sides.Z) * (mass / 12f);
            return Diagonal(s.Y + s.Z, s.X + s.Z, s.X + s.Y);
        }

        internal override RigidBodyShape CreateShape()
        {
            Matrix o = orientation;
            JMatrix rotation = new JMatrix(o.M11, o.M21, o.M31, o.M12, o.M22, o.M32, o.M13, o.M23, o.M33);
            return new TransformedShape(new BoxShape(sides.X, sides.Y, sides.Z), rotation);
        }

        internal static Matrix Diagonal(float x, float y, float z)
        {
            Matrix m = Matrix.Identity;
            m.M11 = x;
            m.M22 = y;
            m.M33 = z;
            return m;
        }
    }

    public class Sphere : Primitive
    {
        readonly Vector3 centre;
        readonly float radius;

        public Sphere(Vector3 pos, float radius)
        {
            centre = pos;
            this.radius = radius;
        }

        internal override Vector3 Centre { get { return centre; } }
        internal override float Volume { get { return 4f / 3f * MathF.PI * radius * radius * radius; } }
        internal override Matrix Inertia(float mass) { float i = 0.4f * mass * radius * radius; return Box.Diagonal(i, i, i); }
        internal override RigidBodyShape CreateShape() { return new SphereShape(radius); }
    }

    public class PrimitiveProperties
    {
        public enum MassDistributionEnum { Solid }
        public enum MassTypeEnum { Mass, Density }

        /// <summary>
        /// The mass distribution is ignored in this stub, so every primitive counts as a solid,
        /// whereas JigLibX also offers shell distributions and uses the choice when it computes
        /// mass properties.
        /// </summary>
        public PrimitiveProperties(MassDistributionEnum massDistribution, MassTypeEnum massType, float massOrDensity)
        {
            MassType = massType;
            MassOrDensity = massOrDensity;
        }

        internal MassTypeEnum MassType { get; private set; }
        internal float MassOrDensity { get; private set; }
    }
}

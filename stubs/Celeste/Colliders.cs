// Stand-in for the engine's colliders (Monocle): Hitbox, Circle and ColliderList with real overlap
// tests between each other and against points.
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle
{
    public abstract class Collider
    {
        public Entity Entity { get; private set; }
        public Vector2 Position;

        internal void Added(Entity entity) => Entity = entity;

        internal void Removed() => Entity = null;

        public abstract float Width { get; }
        public abstract float Height { get; }
        public abstract float Left { get; }
        public abstract float Top { get; }
        public float Right => Left + Width;
        public float Bottom => Top + Height;
        public Vector2 Center => new Vector2(Left + Width / 2f, Top + Height / 2f);

        /// <summary>Where the collider sits in the level: the entity's position plus its own.</summary>
        public Vector2 AbsolutePosition => (Entity?.Position ?? Vector2.Zero) + Position;

        public bool Collide(Entity entity) => entity.Collider != null && Collide(entity.Collider);

        public abstract bool Collide(Vector2 point);

        public abstract bool Collide(Collider other);
    }

    public class Hitbox : Collider
    {
        private float width;
        private float height;

        public Hitbox(float width, float height, float x = 0f, float y = 0f)
        {
            this.width = width;
            this.height = height;
            Position = new Vector2(x, y);
        }

        public override float Width => width;
        public override float Height => height;
        public override float Left => Position.X;
        public override float Top => Position.Y;

        public float AbsoluteLeft => AbsolutePosition.X;
        public float AbsoluteTop => AbsolutePosition.Y;
        public float AbsoluteRight => AbsoluteLeft + width;
        public float AbsoluteBottom => AbsoluteTop + height;

        public override bool Collide(Vector2 point)
        {
            return point.X >= AbsoluteLeft && point.X < AbsoluteRight && point.Y >= AbsoluteTop && point.Y < AbsoluteBottom;
        }

        public override bool Collide(Collider other)
        {
            switch (other)
            {
                case Hitbox box:
                    return AbsoluteLeft < box.AbsoluteRight && AbsoluteRight > box.AbsoluteLeft
                        && AbsoluteTop < box.AbsoluteBottom && AbsoluteBottom > box.AbsoluteTop;
                case Circle circle:
                    return circle.Collide(this);
                case ColliderList list:
                    return list.Collide(this);
            }
            // Colliders of any other type give false here and in Circle; Monocle's own colliders
            // also handle Grid and throw for a type they don't support.
            return false;
        }
    }

    public class Circle : Collider
    {
        public float Radius;

        public Circle(float radius, float x = 0f, float y = 0f)
        {
            Radius = radius;
            Position = new Vector2(x, y);
        }

        public override float Width => Radius * 2f;
        public override float Height => Radius * 2f;
        public override float Left => Position.X - Radius;
        public override float Top => Position.Y - Radius;

        public override bool Collide(Vector2 point) => Vector2.DistanceSquared(AbsolutePosition, point) < Radius * Radius;

        public override bool Collide(Collider other)
        {
            switch (other)
            {
                case Circle circle:
                    float reach = Radius + circle.Radius;
                    return Vector2.DistanceSquared(AbsolutePosition, circle.AbsolutePosition) < reach * reach;
                case Hitbox box:
                    Vector2 centre = AbsolutePosition;
                    Vector2 closest = new Vector2(
                        MathHelper.Clamp(centre.X, box.AbsoluteLeft, box.AbsoluteRight),
                        MathHelper.Clamp(centre.Y, box.AbsoluteTop, box.AbsoluteBottom));
                    return Vector2.DistanceSquared(centre, closest) < Radius * Radius;
                case ColliderList list:
                    return list.Collide(this);
            }
            return false;
        }
    }

    /// <summary>Several colliders that move with one entity; it overlaps when any member does.</summary>
    public class ColliderList : Collider
    {
        public Collider[] colliders;

        public ColliderList(params Collider[] colliders)
        {
            this.colliders = colliders;
        }

        private void Follow()
        {
            foreach (Collider collider in colliders)
            {
                if (collider.Entity != Entity)
                    collider.Added(Entity);
            }
        }

        public override float Width => Right2 - Left;
        public override float Height => Bottom2 - Top;
        public override float Left => colliders.Min(c => c.Left);
        public override float Top => colliders.Min(c => c.Top);
        private float Right2 => colliders.Max(c => c.Right);
        private float Bottom2 => colliders.Max(c => c.Bottom);

        public override bool Collide(Vector2 point)
        {
            Follow();
            return colliders.Any(c => c.Collide(point));
        }

        public override bool Collide(Collider other)
        {
            Follow();
            return colliders.Any(c => c.Collide(other));
        }
    }
}

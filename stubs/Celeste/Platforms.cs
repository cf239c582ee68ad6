// Stand-in for the game's platforms and actors: Solid (moves by Speed, carries a riding player,
// stops at other solids when asked), Actor (moves stop at solids), JumpThru and dash collision
// results.
using System;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste
{
    public enum DashCollisionResults { NormalCollision, NormalOverride, Bounce, Rebound, Ignore }

    public abstract class Platform : Entity
    {
        public bool Safe;
        public Func<Player, Vector2, DashCollisionResults> OnDashCollide;
        protected Vector2 movementCounter;

        protected Platform(Vector2 position, bool safe) : base(position)
        {
            Safe = safe;
        }

        public void MoveH(float moveH)
        {
            movementCounter.X += moveH;
            int move = (int)Math.Round(movementCounter.X);
            if (move != 0)
            {
                movementCounter.X -= move;
                MoveHExact(move);
            }
        }

        public void MoveV(float moveV)
        {
            movementCounter.Y += moveV;
            int move = (int)Math.Round(movementCounter.Y);
            if (move != 0)
            {
                movementCounter.Y -= move;
                MoveVExact(move);
            }
        }

        public abstract void MoveHExact(int move);

        public abstract void MoveVExact(int move);

        /// <summary>Moves pixel by pixel and stops before another solid; true when it was stopped.</summary>
        public bool MoveHCollideSolids(float moveH, bool thruDashBlocks, Action<Vector2, Vector2, Platform> onCollide = null)
        {
            movementCounter.X += moveH;
            int move = (int)Math.Round(movementCounter.X);
            movementCounter.X -= move;
            // thruDashBlocks is ignored, so a DashBlock stops the move like any solid; the game's
            // platform breaks dash blocks in its way when it is true.
            return MoveExactCollideSolids(new Vector2(Math.Sign(move), 0f), Math.Abs(move), onCollide);
        }

        public bool MoveVCollideSolids(float moveV, bool thruDashBlocks, Action<Vector2, Vector2, Platform> onCollide = null)
        {
            movementCounter.Y += moveV;
            int move = (int)Math.Round(movementCounter.Y);
            movementCounter.Y -= move;
            return MoveExactCollideSolids(new Vector2(0f, Math.Sign(move)), Math.Abs(move), onCollide);
        }

        private bool MoveExactCollideSolids(Vector2 step, int count, Action<Vector2, Vector2, Platform> onCollide)
        {
            for (int i = 0; i < count; i++)
            {
                Solid hit = CollideFirst<Solid>(Position + step);
                if (hit != null)
                {
                    movementCounter = Vector2.Zero;
                    onCollide?.Invoke(step * i, step * (count - i), hit);
                    return true;
                }
                if (step.X != 0f)
                    MoveHExact((int)step.X);
                else
                    MoveVExact((int)step.Y);
            }
            return false;
        }
    }

    public class Solid : Platform
    {
        public Vector2 Speed;

        public Solid(Vector2 position, float width, float height, bool safe) : base(position, safe)
        {
            Collider = new Hitbox(width, height);
        }

        public Solid(EntityData data, Vector2 offset) : this(data.Position + offset, data.Width, data.Height, true) { }

        public override void Update()
        {
            base.Update();
            MoveH(Speed.X * Engine.DeltaTime);
            MoveV(Speed.Y * Engine.DeltaTime);
        }

        public bool HasPlayerRider()
        {
            return Scene != null && Scene.Tracker.GetEntities<Player>().Exists(p => ((Player)p).IsRiding(this));
        }

        public override void MoveHExact(int move) => MoveCarrying(new Vector2(move, 0f));

        public override void MoveVExact(int move) => MoveCarrying(new Vector2(0f, move));

        private void MoveCarrying(Vector2 move)
        {
            // Only riding players are carried and nothing in the way is pushed, whereas the game's
            // Solid carries every riding Actor and pushes or squishes the actors it moves into.
            var riders = Scene == null ? new System.Collections.Generic.List<Entity>() : Scene.Tracker.GetEntities<Player>().FindAll(p => ((Player)p).IsRiding(this));
            Position += move;
            Collidable = false;
            foreach (Player rider in riders)
            {
                rider.MoveH(move.X);
                rider.MoveV(move.Y);
            }
            Collidable = true;
        }
    }

    /// <summary>
    /// Derives from Entity rather than Platform as in the game, and Actor moves pass through it,
    /// whereas the game's actors land on a jumpthru when moving down onto it.
    /// </summary>
    public class JumpThru : Entity
    {
        public JumpThru(Vector2 position, int width, bool safe) : base(position)
        {
            Collider = new Hitbox(width, 5f);
        }

        public JumpThru(EntityData data, Vector2 offset) : this(data.Position + offset, data.Width, true) { }
    }

    public class Actor : Entity
    {
        public Actor(Vector2 position) : base(position) { }

        /// <summary>Moves in steps of at most a pixel and stops before a solid; true when stopped.</summary>
        public bool MoveH(float moveH, Action<Solid> onCollide = null) => Move(new Vector2(moveH, 0f), onCollide);

        public bool MoveV(float moveV, Action<Solid> onCollide = null) => Move(new Vector2(0f, moveV), onCollide);

        /// <summary>
        /// Positions stay fractional here; the game's Actor keeps a sub-pixel remainder and moves
        /// only by whole pixels, and its collide callback takes CollisionData rather than the
        /// Solid.
        /// </summary>
        private bool Move(Vector2 amount, Action<Solid> onCollide)
        {
            float remaining = amount.X + amount.Y;
            Vector2 axis = amount.X != 0f ? Vector2.UnitX : Vector2.UnitY;
            while (remaining != 0f)
            {
                float step = Math.Sign(remaining) * Math.Min(1f, Math.Abs(remaining));
                Solid hit = CollideFirst<Solid>(Position + axis * step);
                if (hit != null)
                {
                    onCollide?.Invoke(hit);
                    return true;
                }
                Position += axis * step;
                remaining -= step;
            }
            return false;
        }

        public bool IsRiding(Solid solid) => CollideCheck(solid, Position + Vector2.UnitY) && !CollideCheck(solid);
    }
}

// Stand-in for the game's player and triggers: the player moves by Speed (no gravity or other
// physics), calls a solid's OnDashCollide when it runs into it while dashing, calls the
// PlayerColliders it overlaps and the OnEnter/OnStay/OnLeave of the triggers it overlaps.
using System;
using System.Linq;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste
{
    public enum Facings { Right = 1, Left = -1 }

    /// <summary>
    /// Holds only the state number, unlike the game's StateMachine component, which also runs a
    /// callback for each state every frame.
    /// </summary>
    public class StateMachine
    {
        public int State { get; set; }
    }

    public class PlayerHair : Component
    {
        public float Alpha = 1f;

        public PlayerHair() : base(false, true) { }
    }

    public class PlayerSprite : Sprite
    {
        public PlayerSprite() : base("player") { }
    }

    public class Player : Actor
    {
        public const int StNormal = 0;
        public const int StClimb = 1;
        public const int StDash = 2;
        public const int StBoost = 4;
        public const int StRedDash = 5;
        public const int StLaunch = 7;
        public const int StDreamDash = 9;

        public enum IntroTypes { Transition, Respawn, WalkInRight, WalkInLeft, Jump, WakeUp, Fall, None }

        public Vector2 Speed;
        public int Dashes = 1;
        public int MaxDashes = 1;
        public float Stamina = 110f;
        public bool Dead;
        public Facings Facing = Facings.Right;
        public Vector2 DashDir;
        public StateMachine StateMachine = new StateMachine();
        public PlayerHair Hair;
        public PlayerSprite Sprite;

        public Player(Vector2 position) : base(position)
        {
            Collider = new Hitbox(8f, 11f, -4f, -11f);
            Add(Hair = new PlayerHair());
            Add(Sprite = new PlayerSprite());
        }

        /// <summary>Host call: spends a dash and starts it along the direction at 240 px/s.</summary>
        public bool StartDash(Vector2 direction)
        {
            if (Dashes <= 0 || direction == Vector2.Zero)
                return false;
            Dashes--;
            DashDir = Vector2.Normalize(direction);
            StateMachine.State = StDash;
            Speed = DashDir * 240f;
            foreach (Entity entity in Scene.Entities.ToArray())
            {
                foreach (DashListener listener in entity.Components.OfType<DashListener>().ToArray())
                    listener.OnDash?.Invoke(DashDir);
            }
            return true;
        }

        public bool RefillDash()
        {
            if (Dashes >= MaxDashes)
                return false;
            Dashes = MaxDashes;
            return true;
        }

        /// <summary>
        /// The arguments are ignored and dying only sets Dead, stops the player and removes it; the
        /// game's Player.Die also respects invincibility unless evenIfInvincible is set, and leaves
        /// a dead body behind.
        /// </summary>
        public void Die(Vector2 direction, bool evenIfInvincible = false, bool registerDeathInStats = true)
        {
            if (Dead)
                return;
            Dead = true;
            Speed = Vector2.Zero;
            RemoveSelf();
        }

        /// <summary>
        /// Moves only by Speed; the game's player also applies gravity, its input and its state
        /// logic each frame.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (Dead || Scene == null)
                return;
            MoveH(Speed.X * Engine.DeltaTime, solid => OnCollide(solid, horizontal: true));
            MoveV(Speed.Y * Engine.DeltaTime, solid => OnCollide(solid, horizontal: false));

            foreach (Entity entity in Scene.Entities.ToArray())
            {
                foreach (PlayerCollider collider in entity.Components.OfType<PlayerCollider>().ToArray())
                    collider.Check(this);
            }
            foreach (Trigger trigger in Scene.Entities.OfType<Trigger>().ToArray())
            {
                if (CollideCheck(trigger))
                {
                    if (!trigger.Triggered)
                    {
                        trigger.Triggered = true;
                        trigger.OnEnter(this);
                    }
                    trigger.OnStay(this);
                }
                else if (trigger.Triggered)
                {
                    trigger.Triggered = false;
                    trigger.OnLeave(this);
                }
            }
        }

        private void OnCollide(Solid solid, bool horizontal)
        {
            if (StateMachine.State == StDash && solid.OnDashCollide != null
                && solid.OnDashCollide(this, DashDir) != DashCollisionResults.NormalCollision)
                return;
            if (horizontal)
                Speed.X = 0f;
            else
                Speed.Y = 0f;
        }
    }

    public abstract class Trigger : Entity
    {
        public bool Triggered;

        public Trigger(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Collider = new Hitbox(data.Width, data.Height);
            Active = false;
            Visible = false;
        }

        public virtual void OnEnter(Player player) { }

        public virtual void OnStay(Player player) { }

        public virtual void OnLeave(Player player) { }
    }
}

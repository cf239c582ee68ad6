// Stand-in for the game's own objects that the mod touches. Each is a plain entity, built by the
// loader from its class name; a called method does its plain effect so that a run can see it.
using Monocle;
using Celeste.Mod;
using Microsoft.Xna.Framework;

namespace Celeste
{
    public class Booster : Entity
    {
        public bool Red;

        public Booster(Vector2 position, bool red) : base(position)
        {
            Red = red;
            Collider = new Circle(10f, 0f, 2f);
        }

        public Booster(EntityData data, Vector2 offset) : this(data.Position + offset, data.Bool("red")) { }
    }

    public class Refill : Entity
    {
        public float respawnTimer;

        public Refill(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Collider = new Hitbox(16f, 16f, -8f, -8f);
        }

        /// <summary>Refills the player's dash and waits to respawn.</summary>
        public void OnPlayer(Player player)
        {
            // Refills without condition, unlike the game's Refill, which only takes effect, turns
            // uncollidable and starts the timer when the player's refill succeeds, that is when
            // dashes or stamina are below full.
            player.RefillDash();
            respawnTimer = 2.5f;
        }

        public override void Update()
        {
            base.Update();
            // The timer only counts down here; the game's Refill respawns once it reaches zero.
            if (respawnTimer > 0f)
                respawnTimer -= Engine.DeltaTime;
        }
    }

    public class DashSwitch : Solid
    {
        public Vector2 pressDirection = Vector2.UnitY;
        public bool pressed;

        public DashSwitch(EntityData data, Vector2 offset) : base(data.Position + offset, 16f, 8f, true) { }

        public DashCollisionResults OnDashed(Player player, Vector2 direction)
        {
            // Any dash presses it and rebounds, whereas the game's switch gives a normal collision
            // for a dash that does not match pressDirection or comes after it is pressed.
            pressed = true;
            return DashCollisionResults.Rebound;
        }
    }

    public class DashBlock : Solid
    {
        public DashBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, true) { }

        public void Break(Vector2 from, Vector2 direction, bool playSound = true, bool playDebrisSound = true) => RemoveSelf();
    }

    public class FallingBlock : Solid
    {
        public bool Triggered;

        public FallingBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) { }
    }

    public class LockBlock : Solid
    {
        public bool UnlockingRegistered;

        public LockBlock(EntityData data, Vector2 offset) : base(data.Position + offset, 32f, 32f, false) { }
    }

    public class Seeker : Actor
    {
        public bool Bounced;

        public Seeker(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Collider = new Hitbox(6f, 6f, -3f, -3f);
        }

        public void GotBouncedOn(Entity entity) => Bounced = true;
    }

    public class TheoCrystal : Actor
    {
        public Vector2 Speed;

        public TheoCrystal(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Collider = new Hitbox(8f, 10f, -4f, -10f);
        }
    }

    public class Glider : Actor
    {
        public Vector2 Speed;

        public Glider(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Collider = new Hitbox(8f, 10f, -4f, -10f);
        }
    }

    public class Puffer : Actor
    {
        public Puffer(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Collider = new Hitbox(12f, 10f, -6f, -5f);
        }
    }

    public class FinalBoss : Entity
    {
        public bool Hit;

        public FinalBoss(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Collider = new Circle(14f, 0f, -6f);
        }

        public void OnPlayer(Player player) => Hit = true;
    }

    public class BadelineOldsite : Entity
    {
        public BadelineOldsite(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Collider = new Hitbox(6f, 6f, -3f, -7f);
        }
    }

    /// <summary>The round objects a thrown hook can latch to, each a plain entity with a circle.</summary>
    public class RoundObject : Entity
    {
        public RoundObject(EntityData data, Vector2 offset, float radius) : base(data.Position + offset)
        {
            Collider = new Circle(radius);
        }
    }

    public class BadelineBoost : RoundObject
    {
        public BadelineBoost(EntityData data, Vector2 offset) : base(data, offset, 16f) { }
    }

    public class FlingBird : RoundObject
    {
        public FlingBird(EntityData data, Vector2 offset) : base(data, offset, 8f) { }
    }

    public class Bumper : RoundObject
    {
        public Bumper(EntityData data, Vector2 offset) : base(data, offset, 12f) { }
    }

    public class Snowball : RoundObject
    {
        public Snowball(EntityData data, Vector2 offset) : base(data, offset, 12f) { }
    }

    public class FireBall : RoundObject
    {
        public FireBall(EntityData data, Vector2 offset) : base(data, offset, 6f) { }
    }

    public class FlyFeather : RoundObject
    {
        public FlyFeather(EntityData data, Vector2 offset) : base(data, offset, 10f) { }
    }

    public class CrystalStaticSpinner : RoundObject
    {
        public CrystalStaticSpinner(EntityData data, Vector2 offset) : base(data, offset, 6f) { }
    }

    public class DustStaticSpinner : RoundObject
    {
        public DustStaticSpinner(EntityData data, Vector2 offset) : base(data, offset, 6f) { }
    }

    public class DustRotateSpinner : RoundObject
    {
        public DustRotateSpinner(EntityData data, Vector2 offset) : base(data, offset, 6f) { }
    }

    public class DustTrackSpinner : RoundObject
    {
        public DustTrackSpinner(EntityData data, Vector2 offset) : base(data, offset, 6f) { }
    }
}

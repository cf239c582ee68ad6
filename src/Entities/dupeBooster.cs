/*
 * A booster look-alike. When touched, it drops a standard Booster at its spot, then either jumps
 * by a fixed offset or, after its last use, removes itself. A half-transparent second sprite
 * previews the next spot while more than one use remains. PlayerBoosted starts BoostRoutine, which
 * keeps the sprite on the player until the dash ends or the DashListener clears BoostingPlayer.
 * PlayerReleased then sets the one-second respawn timer that Update counts down to Respawn.
 */
using System;
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections;
using System.Collections.Generic;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.MelbeRel.Entities;

[CustomEntity("MelbeRel/dupeBooster")]
public class DupeBooster : Entity {
    private const float RespawnTime = 1f;

    /// <summary>
    /// This is added to the player's center wherever the sprite follows the player.
    /// </summary>
    public static readonly Vector2 playerOffset = new Vector2(0f, -2f);

    public static ParticleType P_Burst;
    public static ParticleType P_BurstRed;
    public static ParticleType P_Appear;
    public static ParticleType P_RedAppear;

    private Sprite sprite;
    private Sprite ghostsprite;
    private Entity outline;
    private Wiggler wiggler;
    private BloomPoint bloom;
    private VertexLight light;
    private Coroutine dashRoutine;
    private DashListener dashListener;

    private ParticleType particleType;

    private float respawnTimer;
    private float cannotUseTimer;
    private bool red;

    /// <summary>
    /// offset is the shift applied after each use and where the ghost is drawn; iterations is the
    /// number of uses left.
    /// </summary>
    private Vector2 offset;
    private int iterations;
    private SoundSource loopingSfx;

    public bool BoostingPlayer { get; private set; }
    public bool Ch9HubBooster;
    public bool Ch9HubTransition;

    public DupeBooster(Vector2 position, bool red) : base(position) {
        Depth = -8500;
        // A circle of radius 10, moved 2 px down.
        Collider = new Circle(10f);
        Collider.Position.Y += 2f;
        this.red = red;

        Add(sprite = GFX.SpriteBank.Create(red ? "dh_dboosterRed" : "dh_dbooster"));
        // A second copy of the sprite, used only as the ghost preview.
        Add(ghostsprite = GFX.SpriteBank.Create(red ? "dh_dboosterRed" : "dh_dbooster"));
        Add(new PlayerCollider(OnPlayer));
        Add(light = new VertexLight(Color.White, 1f, 16, 32));
        Add(bloom = new BloomPoint(0.1f, 16f));
        // Scales the sprite up by at most 25 % for half a second.
        Add(wiggler = Wiggler.Create(0.5f, 4f, delegate (float f) {
            sprite.Scale = Vector2.One * (1f + f * 0.25f);
        }));
        Add(dashRoutine = new Coroutine());
        Add(dashListener = new DashListener());
        Add(new MirrorReflection());
        Add(loopingSfx = new SoundSource());

        dashListener.OnDash = OnPlayerDashed;
        particleType = red ? P_BurstRed : P_Burst;
    }

    public DupeBooster(EntityData data, Vector2 offset)
        : this(data.Position + offset, data.Bool("red", false)) {
            Ch9HubBooster = data.Bool("ch9_hub_booster", false);
            this.offset = new Vector2(data.Float("offset_x", 0f), data.Float("offset_y", 0f));
            // iterations defaults to 1, so a plain map entry is used once and then removed.
            iterations = data.Int("iterations", 1);
    }

    public override void Added(Scene scene) {
        base.Added(scene);
        Image image = new Image(GFX.Game["objects/booster/outline"]);
        image.CenterOrigin();
        image.Color = Color.White * 0.75f;
        // A separate entity at depth 8999, so the outline is drawn behind other objects. It stays
        // hidden until a boost begins.
        outline = new Entity(Position);
        outline.Depth = 8999;
        outline.Visible = false;
        outline.Add(image);
        outline.Add(new MirrorReflection());
        scene.Add(outline);
    }

    public void Appear() {
        Audio.Play(red ? "event:/game/05_mirror_temple/redbooster_reappear" : "event:/game/04_cliffside/greenbooster_reappear", Position);
        sprite.Play("appear");
        wiggler.Start();
        Visible = true;
        AppearParticles();
    }

    private void AppearParticles() {
        ParticleSystem particlesBG = SceneAs<Level>().ParticlesBG;
        // Twelve particles, one every 30 degrees, converted to radians.
        for (int i = 0; i < 360; i += 30) {
            particlesBG.Emit(red ? P_RedAppear : P_Appear, 1, Center, Vector2.One * 2f, i * (MathF.PI / 180f));
        }
    }

    private void OnPlayer(Player player) {
        // The player overlaps for several frames, so after a touch the booster can't be used
        // for 0.45 s.
        if (cannotUseTimer > 0f) {
            return;
        }
        cannotUseTimer = 0.45f;

        // A starting count of 0 or less never equals 0 after this decrement, so such a booster
        // keeps moving on every use.
        iterations--;

        // this goes through the booster trolling shenanigans
        Scene.Add(new Booster(Position, red));

        if (iterations == 0) {
            RemoveSelf();
        } else {
            // For example, offset (16, 0) with iterations 3 gives two 16 px moves, and the third
            // touch removes it.
            Position.X += offset.X;
            Position.Y += offset.Y;
        }
    }

    public void PlayerBoosted(Player player, Vector2 direction) {
        Audio.Play(red ? "event:/game/05_mirror_temple/redbooster_dash" : "event:/game/04_cliffside/greenbooster_dash", Position);
        if (red) {
            loopingSfx.Play("event:/game/05_mirror_temple/redbooster_move");
            loopingSfx.DisposeOnTransition = false;
        }

        // boosting in ch9's hub booster cutscene bullshit
        if (Ch9HubBooster && direction.Y < 0)
        {
            // This starts true, so a room without any LockBlock counts as all opened.
            bool allLocksOpened = true;
            List<LockBlock> lockBlocks = Scene.Entities.FindAll<LockBlock>();
            if (lockBlocks.Count > 0)
            {
                foreach (LockBlock block in lockBlocks)
                {
                    if (!block.UnlockingRegistered)
                    {
                        allLocksOpened = false;
                        break;
                    }
                }
            }
            if (allLocksOpened)
            {
                Ch9HubTransition = true;
                // The sound is added two seconds later and survives the room transition.
                Add(Alarm.Create(Alarm.AlarmMode.Oneshot, () => Add(new SoundSource("event:/new_content/timeline_bubble_to_remembered")
                {
                    DisposeOnTransition = false
                }), 2f));
            }
        }

        BoostingPlayer = true;
        // These tags keep the booster alive and updating across a room transition while it follows
        // the player. BoostRoutine clears them afterwards.
        Tag = Tags.Persistent | Tags.TransitionUpdate;
        sprite.Play("spin");
        sprite.FlipX = player.Facing == Facings.Left;
        outline.Visible = true;
        wiggler.Start();
        dashRoutine.Replace(BoostRoutine(player, direction));
    }

    private IEnumerator BoostRoutine(Player player, Vector2 dir) {
        float angle = (-dir).Angle();
        while ((player.StateMachine.State == Player.StDash || player.StateMachine.State == Player.StRedDash) && BoostingPlayer) {
            sprite.RenderPosition = player.Center + playerOffset;
            loopingSfx.Position = sprite.Position;

            // Trail particles are emitted every 0.02 s, 3 px behind the player, aimed against the
            // travel direction.
            if (Scene.OnInterval(0.02f)) {
                (Scene as Level).ParticlesBG.Emit(particleType, 2, player.Center - dir * 3f + playerOffset, new Vector2(3f, 3f), angle);
            }

            yield return null;
        }

        PlayerReleased();
        if (player.StateMachine.State == Player.StBoost) {
            sprite.Visible = false;
        }
        // The tag is cleared only after any transition finishes.
        while (SceneAs<Level>().Transitioning) {
            yield return null;
        }

        Tag = 0;
    }

    public void OnPlayerDashed(Vector2 direction) {
        if (BoostingPlayer) {
            BoostingPlayer = false;
        }
    }

    public void PlayerReleased() {
        Audio.Play(red ? "event:/game/05_mirror_temple/redbooster_end" : "event:/game/04_cliffside/greenbooster_end", sprite.RenderPosition);
        sprite.Play("pop");
        // Clearing this lets OnPlayer react as soon as the player touches the booster again.
        cannotUseTimer = 0f;
        // Update counts it down and calls Respawn when it reaches zero.
        respawnTimer = RespawnTime;
        BoostingPlayer = false;
        wiggler.Stop();
        loopingSfx.Stop();
    }

    public void PlayerDied() {
        if (BoostingPlayer) {
            PlayerReleased();
            // Stopping the coroutine keeps BoostRoutine from calling PlayerReleased a second time.
            dashRoutine.Active = false;
            Tag = 0;
        }
    }

    public void Respawn() {
        Audio.Play(red ? "event:/game/05_mirror_temple/redbooster_reappear" : "event:/game/04_cliffside/greenbooster_reappear", Position);
        // Clears the sprite offset left by following the player.
        sprite.Position = Vector2.Zero;
        sprite.Play("loop", true);
        wiggler.Start();
        sprite.Visible = true;
        outline.Visible = false;
        AppearParticles();
    }

    public override void Update() {
        base.Update();
        if (cannotUseTimer > 0f) {
            cannotUseTimer -= Engine.DeltaTime;
        }
        if (respawnTimer > 0f) {
            respawnTimer -= Engine.DeltaTime;
            if (respawnTimer <= 0f) {
                Respawn();
            }
        }
        // While idle, the sprite eases at 80 px/s toward the player's center when they overlap,
        // and back to the booster's center when they don't.
        if (!dashRoutine.Active && respawnTimer <= 0f) {
            Vector2 target = Vector2.Zero;
            Player player = Scene.Tracker.GetEntity<Player>();
            if (player != null && CollideCheck(player)) {
                target = player.Center + playerOffset - Position;
            }
            sprite.Position = Calc.Approach(sprite.Position, target, 80f * Engine.DeltaTime);
        }
        if (sprite.CurrentAnimationID == "inside" && !BoostingPlayer && !CollideCheck<Player>()) {
            sprite.Play("loop");
        }
    }

    public override void Render() {
        Vector2 position = sprite.Position;
        // The sprite is drawn at whole pixels, and the exact position is restored afterwards so
        // Update's drift keeps its fractions.
        sprite.Position = Calc.Floor(position);
        if (sprite.CurrentAnimationID != "pop" && sprite.Visible) {
            sprite.DrawOutline();
        }
        base.Render();
        sprite.Position = position;

        // The ghost's color and position set here are used when base.Render draws it on the next
        // frame. With one use left, it is made transparent.
        if (iterations != 1) {
            ghostsprite.Color = sprite.Color * 0.5f;
            ghostsprite.Position = position + offset;
        } else ghostsprite.Color = Color.Transparent;
    }

    public override void Removed(Scene scene) {
        // After a hub transition boost, bright backdrops go back to normal fading. Bloom is raised
        // by 0.25 over the area default and stored in the session.
        if (Ch9HubTransition) {
            Level level = scene as Level;
            foreach (Backdrop backdrop in level.Background.GetEach<Backdrop>("bright")) {
                backdrop.ForceVisible = false;
                backdrop.FadeAlphaMultiplier = 1f;
            }
            level.Bloom.Base = AreaData.Get(level).BloomBase + 0.25f;
            level.Session.BloomBaseAdd = 0.25f;
        }
        base.Removed(scene);
    }
}

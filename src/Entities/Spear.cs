/*
 * A spear weapon held beside the player. Its single RunLoop coroutine chooses each frame among a
 * left-click stab that lunges the player, a right-click throw charged by slowing time while held,
 * and a right-click lodge that hangs the player from a solid or spinner the spear overlaps. The
 * loop and Render share angle, offset, thrown and locked. Render keeps the spear at the player
 * plus offset unless it is thrown or locked, and Update places the hitbox 28 px out along angle.
 * Two await flags stop the right-button release after a lodge or a recall from starting a throw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Celeste.Mod.WeaponryAPI;
using Celeste.Mod.WeaponryAPI.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.MelbeRel.Entities;

public class Spear : Weapon
{
    private Sprite sprite;
    Player player;
    float angle;
    private Vector2 offset = Vector2.Zero;
    private Vector2 orbitPosition = Vector2.Zero;
    private bool thrown = false;

    private bool awaitRecallRelease = false;
    private bool awaitLodgeRelease = false;
    private bool locked = false;

    /// <summary>
    /// A time-rate component added when RunLoop starts. Its Multiplier drops while right click is
    /// held and returns to 1 on a stab, a lodge, a release, OnChange, or any Render without an
    /// active spear and player.
    /// </summary>
    global::Celeste.Mod.Entities.TimeRateModifier timemodifier = new global::Celeste.Mod.Entities.TimeRateModifier(1f, true);

    public Spear(EntityData data, Vector2 offset) : base(data.Position + offset) {
        // The hitbox offset set here is replaced on every Update by the orbit position.
        Collider = new Hitbox(6f, 6f, -5f, -40f);
        
        sprite = GFX.SpriteBank.Create("dh_spear");

        Add(new Coroutine(RunLoop())); //always runs constantly

        Depth = -1;
    }

    public override void OnChange()
    {
        timemodifier.Multiplier = 1f;
    }

    private IEnumerator RunLoop() {
        Vector2 mouse = Cursor.MousePosition;
        this.Add(timemodifier);

        while (true) {

            thrown = false;
            player = Scene.Tracker.GetEntity<Player>();

            mouse = Cursor.MousePosition;
            // Aim is recomputed on every loop pass; the +8 aims slightly below the cursor.
            angle = Calc.Angle(Position, new(mouse.X, mouse.Y+8));
            offset = Vector2.Zero;

            bool spearTest = (MInput.Mouse.PressedLeftButton || WeaponryAPIModule.Settings.LeftClickAlternative.Pressed) && !(Scene as Level).InCutscene;
            if (spearTest) {

                timemodifier.Multiplier = 1f;

                if (player != null) {
                    // The lunge needs more than 1 stamina and costs 40. Vertical speed is set to
                    // -60, then 270 is added along the aim, so aiming straight right gives (old X
                    // + 270, -60).
                    if (player.Stamina > 1f) {
                        player.Stamina -= 40f;
                        player.Speed.Y = -60f;
                        player.Speed += new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * 270f;
                        Celeste.Freeze(0.02f);
                    }
                }

                Audio.Play("event:/melberel_spear");

                Vector2 spearPosition = mouse;

                // Thrust phase: offset grows at 280 px/s for 0.08 s, about 22 px, and every
                // overlapping enemy is damaged each frame.
                float time = 0.08f;
                bool rebounded = false;

                while(time > 0) {
                    offset.X += (float)Math.Cos(angle) * 280f * Engine.DeltaTime;
                    offset.Y += (float)Math.Sin(angle) * 280f * Engine.DeltaTime;

                    FinalBoss fb = CollideFirst<FinalBoss>(Position);
                    if (fb != null) fb.OnPlayer(player);

                    foreach(Entity entity in Scene.Entities) {
                        if (entity is Enemy enemy) {
                            if (Collider.Collide(enemy.Collider)) {
                                if (enemy.damageCooldown <= 0) Celeste.Freeze(0.05f);
                                enemy.Damage(this, 16, Enemy.DamageType.Stab, 0.1f);
                            }
                        }
                    }

                    // A rebound can only happen while time is above 0.05, the first 0.03 s of the
                    // thrust. It launches the player opposite the aim at 320 px/s, refills stamina
                    // to 110 and ends the thrust.
                    if ((CollideCheck<Solid>() || CollideCheck<CrystalStaticSpinner>()) && player != null && time > 0.05f) {
                        Audio.Play("event:/melberel_spear_rebound");
                        player.Speed = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * -320f;
                        time = 0;
                        player.Stamina = 110f;
                        Celeste.Freeze(0.05f);
                        rebounded = true;
                    }

                    time -= Engine.DeltaTime;
                    yield return null;
                }

                // Retract phase of 0.54 s: offset is divided by 20·dt + 1 each frame, about 1.33
                // at 60 fps. The aim follows a point lerped 13·dt (about 22%) toward the cursor.
                time = 0.54f;
                while(time > 0) {

                    offset.X /= 20 * Engine.DeltaTime + 1;
                    offset.Y /= 20 * Engine.DeltaTime + 1;
                    time -= Engine.DeltaTime;

                    mouse = Cursor.MousePosition;
                    spearPosition.X = MathHelper.Lerp(spearPosition.X, mouse.X, 13f*Engine.DeltaTime);
                    spearPosition.Y = MathHelper.Lerp(spearPosition.Y, mouse.Y, 13f*Engine.DeltaTime);
                    angle = Calc.Angle(Position, new(spearPosition.X, spearPosition.Y+8));

                    // A jump in the first 0.19 s of the retract after a rebound sets -250 vertical
                    // speed and 170 horizontal toward the held direction (0 with no input), and
                    // shortens the retract by 0.15 s.
                    if (rebounded && Input.Jump && time > 0.35f) {
                        rebounded = false;
                        player.Speed.Y = -250;
                        player.Speed.X = Math.Sign(Input.MoveX.Value)*170;
                        time -= 0.15f;
                    }

                    foreach(Entity entity in Scene.Entities) {
                        if (entity is Enemy enemy) {
                            if (Collider.Collide(enemy.Collider)) {
                                if (enemy.damageCooldown <= 0) Celeste.Freeze(0.05f);
                                enemy.Damage(this, 16, Enemy.DamageType.Stab, 0.1f);
                                // Hitting an enemy while retracting ends the phase.
                                time = 0;
                            }
                        }
                    }
                    yield return null;
                }
            }

            if (player != null) {
                // A lodge needs a right-button press, more than 1 stamina and an overlap; a
                // spinner is preferred over a solid.
                bool lodgeTest = (MInput.Mouse.PressedRightButton || WeaponryAPIModule.Settings.RightClickAlternative.Pressed) && player.Stamina > 1f && (CollideCheck<Solid>() || CollideCheck<CrystalStaticSpinner>());
                if (lodgeTest) {
                    Entity stick = CollideFirst<CrystalStaticSpinner>();
                    if (stick == null) stick = CollideFirst<Solid>();

                    if (stick != null) {
                        Audio.Play("event:/melberel_spear_lodge");
                        timemodifier.Multiplier = 1f;

                        // Storing the offset from the stuck entity keeps the spear fixed to it if
                        // that entity moves.
                        Vector2 stickOffset = this.Position - stick.Position;

                        Vector2 playerOffset = Position - player.Position;
                        playerOffset.Y += 11f;

                        awaitLodgeRelease = true;

                        // grace starts at 110 and drains 25 per second, so a hold lasts at most
                        // 4.4 s. Stamina is set to grace each frame and drains with it, and the
                        // hold also ends on release or in a cutscene.
                        float grace = 110;
                        locked = true;

                        // *attaching*
                        while((MInput.Mouse.CheckRightButton || WeaponryAPIModule.Settings.RightClickAlternative.Check) && grace > 0 && player != null && !(Scene as Level).InCutscene) {
                            Position = stick.Position + stickOffset;
                            // The player is moved with MoveH/MoveV, so solids still stop it, and
                            // its speed is zeroed every frame.
                            player.MoveH(Position.X + playerOffset.X - player.Position.X);
                            player.MoveV(Position.Y + playerOffset.Y - player.Position.Y);
                            player.Speed = Vector2.Zero;

                            grace -= Engine.DeltaTime * 25;
                            player.Stamina = grace;
                            yield return null;
                        }

                        locked = false;
                    }
                }
            }

            if (player != null) {
                // Holding right click divides the multiplier by 4·dt + 1 each frame, about 1.067
                // at dt = 1/60, with a floor of 0.2. The await flags keep a lodge or recall hold
                // from slowing time.
                bool holdRM = (MInput.Mouse.CheckRightButton || WeaponryAPIModule.Settings.RightClickAlternative.Check) && player.Stamina > 1f && awaitRecallRelease == false && awaitLodgeRelease == false;
                // The creak marks the start of a throw charge; it only plays when the spear
                // overlaps nothing it could lodge into.
                if ((MInput.Mouse.PressedRightButton || WeaponryAPIModule.Settings.RightClickAlternative.Pressed) && player.Stamina > 1f && !CollideCheck<Solid>() && !CollideCheck<CrystalStaticSpinner>()) {
                    Audio.Play("event:/melberel_spear_creak");
                }
                if (holdRM) {
                    timemodifier.Multiplier /= 4 * Engine.DeltaTime + 1f;
                    if (timemodifier.Multiplier < 0.2f) timemodifier.Multiplier = 0.2f;
                }
            }

            bool hasPlayer = player != null;
            if (hasPlayer && (MInput.Mouse.ReleasedRightButton || WeaponryAPIModule.Settings.RightClickAlternative.Released)){
                // After a lodge, the release only clears the flag.
                if (awaitLodgeRelease) {
                    awaitLodgeRelease = false;
                }
                else {
                    Audio.Play("event:/melberel_spear");
                    timemodifier.Multiplier = 1f;

                    // The release after recalling a thrown spear by pressing right click only
                    // resets the flag and does not throw again; with no stamina left nothing is
                    // thrown.
                    if (awaitRecallRelease) {
                        awaitRecallRelease = false;
                    }
                    else if (player.Stamina > 0f) {
                        Celeste.Freeze(0.04f);

                        thrown = true;
                        Vector2 throwDirection = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));

                        // While free, the spear moves at 600 px/s along throwDirection, whose Y
                        // grows 0.8 per second so the path arcs down. Once it overlaps a solid or
                        // spinner it stops and waits there to be recalled. Each free frame, every
                        // overlapping enemy takes 8 stab damage.
                        while (thrown) {
                            if (!CollideCheck<Solid>() && !CollideCheck<CrystalStaticSpinner>()){
                                angle = Calc.Angle(Position, Position + throwDirection);
                                throwDirection.Y += 0.8f*Engine.DeltaTime;
                                Position += new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * 600f*Engine.DeltaTime;

                                foreach(Entity entity in Scene.Entities) {
                                    if (entity is Enemy enemy) {
                                        if (Collider.Collide(enemy.Collider)) {
                                            enemy.Damage(this, 8, Enemy.DamageType.Stab, 0.3f);
                                        }
                                    }
                                }
                            }
                            

                            FinalBoss fb = CollideFirst<FinalBoss>(Position);
                            // Touching the final boss flips the flight direction, once, while it
                            // still heads into the boss.
                            if (fb != null && Vector2.Dot(throwDirection, fb.Center - Position) > 0f) throwDirection *= -1;

                            // Pressing right click recalls the spear: Render snaps it back to the
                            // player once thrown is false, and the flag swallows the matching
                            // release.
                            if (MInput.Mouse.PressedRightButton || WeaponryAPIModule.Settings.RightClickAlternative.Pressed) {
                                thrown = false;
                                awaitRecallRelease = true;
                            }

                            yield return null;
                        }
                    }
                }
            }

            yield return null;
        }
    }

    public override void Update() {
        // The hitbox orbits 28 px from Position along angle, centered by subtracting half its 6 px
        // size.
        orbitPosition = Calc.AngleToVector(angle, 28f);
        (Collider as Hitbox).Position = orbitPosition - new Vector2(3, 3);
        sprite.Rotation = angle;

        // a bozo way to flip the spear render
        sprite.Scale.Y = MathF.Cos(angle) < 0 ? -1 : 1;
        
        sprite.Update();
        base.Update();
    }

    public override void Render() {
        if (Active && player != null) {
            // A thrown or locked spear keeps the Position set by RunLoop instead of following the
            // player.
            if (!thrown && !locked) {
                Position = player.Position - new Vector2(0f, 6f) + offset;
            }
            sprite.Position = Position;

            sprite.DrawOutline();
            sprite.Render();
        }
        else timemodifier.Multiplier = 1f;

        
        base.Render();
    }
}

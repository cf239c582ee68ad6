/*
 * Runs a half-turn platform: each Grab press swings its sprite by 180 degrees, and while the swing
 * is fast it flings a player who touches it. The constructor reads the map options, builds four
 * sprites and a fixed hitbox, and starts RunLoop. Each frame RunLoop toggles state on Grab, eases
 * sprite.Rotation toward the target with a damped spring, and applies the launch. Render reads
 * state and upsideDown to colour and place the background, the platform and two arrow sprites. The
 * fields state, rotateSpeed and interacted link the input, motion and launch steps, and state also
 * chooses the colours.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Monocle;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Celeste.Mod;


namespace Celeste.Mod.MelbeRel.Entities
{
    [CustomEntity("MelbeRel/spinningPlatformHalfturn_Ver4")]
    public class SpinningPlatformHalfturn_Ver4 : Entity
    {
        /// <summary>
        /// The turning platform sprite is the only sprite added as a component. The background and
        /// arrow sprites are drawn by hand in Render.
        /// </summary>
        private Sprite sprite;
        private Sprite bgsprite;
        private Sprite arrowspriteA;
        private Sprite arrowspriteB;
        /// <summary>
        /// When false, the rotation aims at 0. When true, it aims at 180 degrees, or minus 180 when
        /// upsideDown. Render also uses this flag to choose hueB over hueA.
        /// </summary>
        private bool state;
        /// <summary>
        /// Puts the hitbox above Position, reverses the spin direction, changes which side launches
        /// which way, and flips the arrow layout.
        /// </summary>
        private bool upsideDown;
        private bool hueIgnoresInitState;
        private string hueA;
        private string hueB;
        private string spriteId;
        private string bgSpriteId;
        private float target = 0f;
        /// <summary>
        /// Angular speed in radians per 60 fps frame. It carries over between frames, and its sign
        /// and size decide whether a launch happens.
        /// </summary>
        private float rotateSpeed = 0f;
        /// <summary>
        /// Set after a launch and cleared only by a Grab press, so each toggle throws the player at
        /// most once.
        /// </summary>
        private bool interacted = false;
        public SpinningPlatformHalfturn_Ver4(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            this.state = data.Bool("state", false);
            this.upsideDown = data.Bool("upsideDown", false);
            this.hueIgnoresInitState = data.Bool("hueIgnoresInitState", false);
            // Hues swap only when the platform starts on without hueIgnoresInitState, so it
            // starts in hueA; with the option, hueA is always the colour of state false.
            if (!this.state || this.hueIgnoresInitState)
            {
                this.hueA = data.String("hueA", "#ffffff");
                this.hueB = data.String("hueB", "#ffffff");
            }
            else
            {
                this.hueA = data.String("hueB", "#ffffff");
                this.hueB = data.String("hueA", "#ffffff");
            }
            this.spriteId = data.String("sprite", "dh_spinningPlatform");
            this.bgSpriteId = data.String("bgSprite", "dh_spinningPlatformHalfturnBack");
            this.sprite = GFX.SpriteBank.Create(this.spriteId);
            this.bgsprite = GFX.SpriteBank.Create(this.bgSpriteId);
            this.arrowspriteA = GFX.SpriteBank.Create("dh_spinningPlatformArrows");
            this.arrowspriteB = GFX.SpriteBank.Create("dh_spinningPlatformArrows");

            // bgsprite and the two arrow sprites are never added, so they appear only through the
            // explicit Render calls.
            base.Add(this.sprite);
            // The 48x24 box is centred horizontally on Position and lies just below it, or just
            // above it when upsideDown. It never turns with the sprite.
            if (this.upsideDown == true)
            {
                base.Collider = new Hitbox(48f, 24f, -24f, -24f);
            }
            else
            {
                base.Collider = new Hitbox(48f, 24f, -24f, 0f);
            }
            base.Add(new Coroutine(this.RunLoop(), true));
        }
        private IEnumerator RunLoop()
        {
            while (true)
            {
                // Input.Grab is global, so every such platform in the scene toggles on the same
                // press.
                if (Input.Grab.Pressed)
                {
                    // Zeroing the carried speed makes each swing start from rest instead of adding
                    // leftover motion from the previous swing.
                    rotateSpeed = 0f;
                    this.state = !state;
                    interacted = false;
                    if (this.state == true)
                    {
                        Audio.Play("event:/game/05_mirror_temple/button_depress", this.Position);
                    }
                    else {
                        Audio.Play("event:/game/05_mirror_temple/button_return", Position);
                    }
                }
                if (this.state == false)
                {
                    this.target = 0f;
                }
                else
                {
                    if (this.upsideDown == true)
                    {
                        this.target = MathHelper.ToRadians(-180f);
                    }
                    else
                    {
                        this.target = MathHelper.ToRadians(180f);
                    }
                }
                // Spring toward the target, then damping; both are scaled to 60 fps. At 60 fps,
                // turning on from 0 toward pi gives speed 3.142/4.5 = 0.698, which the next line
                // divides by 1.6 to get 0.436, so rotation becomes 0.436. On the next frame the
                // speed is (0.436 + 2.705/4.5)/1.6 = 0.648, and rotation reaches 1.085.
                this.rotateSpeed += ((this.target - this.sprite.Rotation) / 4.5f) * Engine.DeltaTime * 60f;
                this.rotateSpeed /= 0.6f * Engine.DeltaTime * 60f + 1f;
                this.sprite.Rotation += this.rotateSpeed * Engine.DeltaTime * 60f;
                // GetEntity returns null when no player is tracked, and the launch is then
                // skipped.
                Player player = base.Scene.Tracker.GetEntity<Player>();
                // Contact is tested against the fixed hitbox. The 0.3 thresholds below limit
                // launches to the fast part of a swing.
                if (player != null && player.CollideCheck(this) && interacted == false)
                {
                    // Not upside down: turning on spins positive, from 0 to pi, and turning off
                    // spins negative.
                    if (this.upsideDown == false) {
                        // Negative spin: a player right of Position goes up at -400 in StNormal,
                        // keeping 1.2 times their horizontal speed. A player on the left, or
                        // exactly at Position, is thrown right in StLaunch at (390, -140).
                        if (this.rotateSpeed < -0.3f)
                        {
                            if (player.Position.X > this.Position.X)
                            {
                                player.StateMachine.State = Player.StNormal;
                                player.Speed.Y = -400f;
                                player.Speed.X *= 1.2f;
                                player.RefillDash();
                            }
                            else
                            {
                                player.StateMachine.State = Player.StLaunch;
                                player.Speed.Y = -140f;
                                player.Speed.X = 390f;
                                player.RefillDash();
                            }
                            // Marking the launch stops it from repeating on later frames of the
                            // same swing.
                            interacted = true;
                            Celeste.Freeze(0.04f);
                            Audio.Play("event:/game/03_resort/door_wood_open", Position);
                        }
                        // Positive spin mirrors this. A player left of Position is boosted upward,
                        // and one on the right or at Position is launched left at (-390, -140).
                        if (this.rotateSpeed > 0.3f)
                        {
                            if (player.Position.X < this.Position.X)
                            {
                                player.StateMachine.State = Player.StNormal;
                                player.Speed.Y = -400f;
                                player.Speed.X *= 1.2f;
                                player.RefillDash();
                            }
                            else
                            {
                                player.StateMachine.State = Player.StLaunch;
                                player.Speed.Y = -140f;
                                player.Speed.X = -390f;
                                player.RefillDash();
                            }
                            interacted = true;
                            Celeste.Freeze(0.04f);
                            Audio.Play("event:/game/03_resort/door_wood_open", Position);
                        }
                    }
                    else
                    {
                        // Upside down, turning on spins negative toward minus pi. A player right
                        // of Position is launched left at (-390, -140). One on the left or at
                        // Position is pushed down at 400 in StNormal, and horizontal speed is
                        // kept.
                        if (this.rotateSpeed < -0.3f)
                        {
                            if (player.Position.X > this.Position.X)
                            {
                                player.StateMachine.State = Player.StLaunch;
                                player.Speed.Y = -140f;
                                player.Speed.X = -390f;
                                player.RefillDash();
                            }
                            else
                            {
                                player.StateMachine.State = Player.StNormal;
                                player.Speed.Y = 400f;
                                player.RefillDash();
                            }
                            interacted = true;
                            Celeste.Freeze(0.04f);
                            Audio.Play("event:/game/03_resort/door_wood_open", Position);
                        }
                        // Positive spin: a player left of Position is launched right at (390,
                        // -140), and one on the right or at Position is pushed down at 400.
                        if (this.rotateSpeed > 0.3f)
                        {
                            if (player.Position.X < this.Position.X)
                            {
                                player.StateMachine.State = Player.StLaunch;
                                player.Speed.Y = -140f;
                                player.Speed.X = 390f;
                                player.RefillDash();
                            }
                            else
                            {
                                player.StateMachine.State = Player.StNormal;
                                player.Speed.Y = 400f;
                                player.RefillDash();
                            }
                            interacted = true;
                            Celeste.Freeze(0.04f);
                            Audio.Play("event:/game/03_resort/door_wood_open", Position);
                        }
                    }
                    
                }
                yield return null;
            }
        }
        /// <summary>
        /// Parses RRGGBB with an optional leading '#'; for example "#ff8000" gives (255, 128, 0).
        /// Characters after the first six are ignored. Fewer than six make Substring throw, and
        /// non-hex digits make Convert.ToByte throw. Render calls this on every frame.
        /// </summary>
        public static Color ColorFromHex(string hex)
        {
            if (hex.StartsWith("#")) hex = hex.Substring(1);
            byte r = Convert.ToByte(hex.Substring(0, 2), 16);
            byte g = Convert.ToByte(hex.Substring(2, 2), 16);
            byte b = Convert.ToByte(hex.Substring(4, 2), 16);
            return new Color(r, g, b);
        }
        public override void Render()
        {
            // Rotations are set outright here every frame, so the quarter turns added below never
            // pile up across frames.
            if (this.upsideDown == false)
            {
                this.bgsprite.Rotation = MathHelper.ToRadians(180f);
                this.arrowspriteA.Rotation = MathHelper.ToRadians(0f);
                this.arrowspriteB.Rotation = MathHelper.ToRadians(0f);
            }
            else
            {
                // On this path the background's rotation is never assigned, so it keeps its value
                // from creation.
                this.arrowspriteA.Rotation = MathHelper.ToRadians(180f);
                this.arrowspriteB.Rotation = MathHelper.ToRadians(180f);
            }
            this.bgsprite.RenderPosition = this.Position;
            // Off: everything uses hueA, and the arrows are drawn at 30 percent, since multiplying
            // Color by 0.3 scales alpha too. Arrow B turns a quarter, ending at -90 degrees, or
            // 270 when upside down.
            if (this.state == false)
            {
                this.bgsprite.Color = ColorFromHex(hueA);
                this.sprite.Color = ColorFromHex(hueA);
                this.arrowspriteA.Color = ColorFromHex(hueA) * 0.3f;
                this.arrowspriteB.Color = ColorFromHex(hueA) * 0.3f;
                if (this.upsideDown == true)
                {
                    this.arrowspriteB.Rotation += MathHelper.ToRadians(90f);
                }
                else
                {
                    this.arrowspriteB.Rotation += MathHelper.ToRadians(-90f);
                }
            }
            else {
                // On: everything uses hueB, and arrow A turns instead, ending at 90 degrees in
                // both layouts (0 + 90, or 180 - 90).
                this.bgsprite.Color = ColorFromHex(hueB);
                this.sprite.Color = ColorFromHex(hueB);
                this.arrowspriteA.Color = ColorFromHex(hueB) * 0.3f;
                this.arrowspriteB.Color = ColorFromHex(hueB) * 0.3f;
                if (this.upsideDown == true)
                {
                    this.arrowspriteA.Rotation += MathHelper.ToRadians(-90f);
                }
                else
                {
                    this.arrowspriteA.Rotation += MathHelper.ToRadians(90f);
                }
            }
            // Drawing order puts the background under the platform and the arrows on top.
            this.bgsprite.Render();
            this.sprite.RenderPosition = this.Position;
            this.sprite.Render();
            if (this.upsideDown == false)
            {
                // Arrow A sits 14 pixels left of Position and arrow B 14 pixels right. Both sit 14
                // pixels into the hitbox, on the side where it lies.
                this.arrowspriteA.RenderPosition = new Vector2(this.Position.X - 14, this.Position.Y + 14);
            }
            else
            {
                this.arrowspriteA.RenderPosition = new Vector2(this.Position.X - 14, this.Position.Y - 14);
            }
            this.arrowspriteA.Render();
            if (this.upsideDown == false)
            {
                this.arrowspriteB.RenderPosition = new Vector2(this.Position.X + 14, this.Position.Y + 14);
            }
            else
            {
                this.arrowspriteB.RenderPosition = new Vector2(this.Position.X + 14, this.Position.Y - 14);
            }
            this.arrowspriteB.Render();
        }
    }

}

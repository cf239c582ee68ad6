/*
 * Runs a quarter-turn platform that swings its sprite 90 degrees on each Grab toggle, using a
 * damped spring. Fast swings throw a player who touches the fixed hitbox. The constructor reads
 * the map options, creates three sprites, sets the hitbox and starts RunLoop. RunLoop toggles
 * state, drives rotateSpeed and sprite.Rotation, and applies at most one launch per toggle through
 * interacted. Render colours everything by state and places a single arrow on a 32-pixel circle
 * around its anchor.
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
    [CustomEntity("MelbeRel/spinningPlatform_Ver3")]
    public class SpinningPlatform_Ver3 : Entity
    {
        private Sprite sprite;
        private Sprite bgsprite;
        private Sprite arrowsprite;
        /// <summary>
        /// When false, the rotation aims at 0. When true, it aims at 90 degrees, or minus 90 when
        /// upsideDown. It also selects hueB in Render.
        /// </summary>
        private bool state;
        private bool upsideDown;
        private bool hueIgnoresInitState;
        private string hueA;
        private string hueB;
        private string spriteId;
        private string bgSpriteId;
        /// <summary>
        /// Cleared only on a Grab press, so a touching player is launched at most once per toggle.
        /// </summary>
        private bool interacted = false;
        private float target = 0f;
        /// <summary>
        /// Angular speed that carries over between frames. Its sign and size decide the launch.
        /// </summary>
        private float rotateSpeed = 0f;
        public SpinningPlatform_Ver3(EntityData data, Vector2 offset) : base(data.Position + offset)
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
            this.bgSpriteId = data.String("bgSprite", "dh_spinningPlatformBack");
            this.sprite = GFX.SpriteBank.Create(this.spriteId);
            this.bgsprite = GFX.SpriteBank.Create(this.bgSpriteId);
            this.arrowsprite = GFX.SpriteBank.Create("dh_spinningPlatformArrows");

            // bgsprite and arrowsprite are not added, so they appear only through the explicit
            // Render calls.
            base.Add(this.sprite);
            // The 24x24 box extends right from Position, lying below it, or above it when
            // upsideDown. It keeps this shape while the sprite turns.
            if (this.upsideDown == true)
            {
                base.Collider = new Hitbox(24f, 24f, 0f, -24f);
            }
            else
            {
                base.Collider = new Hitbox(24f, 24f, 0f, 0f);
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
                    // Clearing the carried speed keeps leftover motion from the last swing out of
                    // the new one.
                    rotateSpeed = 0f;
                    this.state = !state;
                    interacted = false;
                    if (this.state == true)
                    {
                        Audio.Play("event:/game/05_mirror_temple/button_depress", this.Position);
                    }
                    else
                    {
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
                        this.target = MathHelper.ToRadians(-90f);
                    }
                    else
                    {
                        this.target = MathHelper.ToRadians(90f);
                    }

                }
                // Spring toward the target. At 60 fps, turning on from rest toward 1.571 rad gives
                // 0.524/1.6 = 0.327, then (0.327 + 1.244/3)/1.6 = 0.463, then 0.452, then 0.351.
                // So about four frames exceed 0.3, and the platform passes 90 degrees slightly
                // before settling.
                this.rotateSpeed += ((this.target - this.sprite.Rotation) / 3f) * Engine.DeltaTime * 60f;
                // The damping divides by a flat 1.6 each frame, while the spring term above scales
                // with Engine.DeltaTime.
                this.rotateSpeed /= 1.6f;
                this.sprite.Rotation += this.rotateSpeed * Engine.DeltaTime * 60f;
                Player player = base.Scene.Tracker.GetEntity<Player>();
                // A null player, an existing launch, or no overlap with the fixed hitbox skips
                // everything below.
                if (player != null && player.CollideCheck(this) && interacted == false)
                {
                    if (this.upsideDown == false)
                    {
                        // Not upside down, negative spin means turning off. The player goes up at
                        // -400 in StNormal with 1.2 times their horizontal speed.
                        if (this.rotateSpeed < -0.3f)
                        {
                            player.StateMachine.State = Player.StNormal;
                            player.Speed.Y = -400f;
                            player.Speed.X *= 1.2f;
                            player.RefillDash();
                            Celeste.Freeze(0.04f);
                            interacted = true;
                            Audio.Play("event:/game/03_resort/door_wood_open", Position);
                        }
                        // Positive spin, while turning on, launches the player left at (-390,
                        // -140) in StLaunch.
                        if (this.rotateSpeed > 0.3f)
                        {
                            player.StateMachine.State = Player.StLaunch;
                            player.Speed.Y = -140f;
                            player.Speed.X = -390f;
                            player.RefillDash();
                            Celeste.Freeze(0.04f);
                            interacted = true;
                            Audio.Play("event:/game/03_resort/door_wood_open", Position);
                        }
                    }
                    else
                    {
                        // Upside down, turning on spins negative and launches the player left at
                        // (-390, -140).
                        if (this.rotateSpeed < -0.3f)
                        {
                            player.StateMachine.State = Player.StLaunch;
                            player.Speed.Y = -140f;
                            player.Speed.X = -390f;
                            player.RefillDash();
                            Celeste.Freeze(0.04f);
                            interacted = true;
                            Audio.Play("event:/game/03_resort/door_wood_open", Position);
                        }
                        // Positive spin here means turning off. It sets StLaunch with a downward
                        // speed of 400 and keeps horizontal speed.
                        if (this.rotateSpeed > 0.3f)
                        {
                            player.StateMachine.State = Player.StLaunch;
                            player.Speed.Y = 400f;
                            player.RefillDash();
                            Celeste.Freeze(0.04f);
                            interacted = true;
                            Audio.Play("event:/game/03_resort/door_wood_open", Position);
                        }
                    }
                }
                yield return null;
            }
        }
        /// <summary>
        /// Parses RRGGBB with an optional '#'; for example "#80ff00" gives (128, 255, 0). Short or
        /// non-hex input throws, and characters past six are ignored.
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
            // The arrow's rotation is reset every frame before the state override below. The
            // background's rotation is set only when upside down.
            if (this.upsideDown == true)
            {
                this.bgsprite.Rotation = MathHelper.ToRadians(-90f);
                this.arrowsprite.Rotation = MathHelper.ToRadians(-180f);
            }
            else
            {
                this.arrowsprite.Rotation = MathHelper.ToRadians(0f);
            }
            this.bgsprite.RenderPosition = this.Position;
            // Off puts the arrow at -90 degrees in either layout. On leaves it at 0, or at -180
            // when upside down.
            if (this.state == false)
            {
                this.bgsprite.Color = ColorFromHex(hueA);
                this.sprite.Color = ColorFromHex(hueA);
                this.arrowsprite.Color = ColorFromHex(hueA) * 0.3f;
                this.arrowsprite.Rotation = MathHelper.ToRadians(-90f);
            }
            else
            {
                this.bgsprite.Color = ColorFromHex(hueB);
                this.sprite.Color = ColorFromHex(hueB);
                this.arrowsprite.Color = ColorFromHex(hueB) * 0.3f;
            }
            // The background is drawn first, then the platform, then the faded arrow on top.
            this.bgsprite.Render();
            this.sprite.RenderPosition = this.Position;
            this.sprite.Render();
            if (this.upsideDown == false)
            {
                this.arrowsprite.RenderPosition = new Vector2(this.Position.X + 14, this.Position.Y + 14);
            }
            else
            {
                this.arrowsprite.RenderPosition = new Vector2(this.Position.X + 14, this.Position.Y - 14);
            }
            // Moves the arrow 32 pixels along its rotation. Since screen Y grows downward, -cos
            // puts rotation 0 above the anchor. For example, off at -90 degrees lands at (X-18,
            // Y+14), and on at 0 lands at (X+14, Y-18).
            this.arrowsprite.RenderPosition += new Vector2((float)(Math.Sin(arrowsprite.Rotation) * 32f), (float)(-Math.Cos(arrowsprite.Rotation) * 32f)); //i don't know why i need - with cos there.
            this.arrowsprite.Render();
        }
    }

}

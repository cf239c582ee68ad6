/*
 * A toggleable flap that swings between rest and a quarter turn whenever Grab is pressed, flinging
 * an overlapping player according to the way it is swinging. The constructor fixes hues, sprites
 * and hitbox. RunLoop runs every frame to flip state, spring the sprite's rotation toward the
 * target angle and launch the player. Render recolours and draws the back, the flap and an arrow
 * from the current state.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System;
using Celeste.Mod.Entities;


namespace Celeste.Mod.MelbeRel.Entities {
    [CustomEntity("MelbeRel/spinningPlatform_Ver4")]
    public class SpinningPlatform_Ver4 : Entity {
        private Sprite sprite;
        private Sprite bgsprite;
        private Sprite arrowsprite;
        /// <summary>
        /// Set when a launch happens and cleared on each toggle, so one swing can fling the player
        /// at most once.
        /// </summary>
        bool interacted = false;
        bool state;
        bool upsideDown;
        bool hueIgnoresInitState;
        /// <summary>
        /// Target angle in radians for sprite.Rotation, which is the only record of how far the
        /// platform has turned.
        /// </summary>
        float target = 0.0f;
        /// <summary>
        /// Angular velocity in radians per 60fps frame; each use is scaled by Engine.DeltaTime *
        /// 60.
        /// </summary>
        float rotateSpeed = 0.0f;
        string hueA;
        string hueB;

        string spriteId;
        string bgSpriteId;

        public SpinningPlatform_Ver4(EntityData data, Vector2 offset) : base(data.Position + offset) {
            state = data.Bool("state");
            upsideDown = data.Bool("upsideDown");
            hueIgnoresInitState = data.Bool("hueIgnoresInitState");
            // Hues swap only when the platform starts on without hueIgnoresInitState, so it
            // starts in hueA; with the option, hueA is always the colour of state false.
            if (!state || hueIgnoresInitState) {
                hueA = data.String("hueA", "#ffffff");
                hueB = data.String("hueB", "#ffffff");
            } else {
                hueA = data.String("hueB", "#ffffff");
                hueB = data.String("hueA", "#ffffff");
            }
			spriteId = data.String("sprite", "dh_spinningPlatform");
			bgSpriteId = data.String("bgSprite", "dh_spinningPlatformBack");
			sprite = GFX.SpriteBank.Create(spriteId);
            bgsprite = GFX.SpriteBank.Create(bgSpriteId);
            arrowsprite = GFX.SpriteBank.Create("dh_spinningPlatformArrows");
            Add(sprite);
            // Upside-down platforms hang their 24x24 box above Position instead of below it.
            if (upsideDown) {
                Collider = new Hitbox(24, 24, 0f, -24f);
            } else {
                Collider = new Hitbox(24f, 24f, 0f, 0f);
            }

            Add(new Coroutine(RunLoop(), true));
        }


        // Toggles platform
        private IEnumerator RunLoop() {
            while (true) {
                // Every platform of this type reads the same Grab press, so they all flip
                // together, wherever the player is.
                if (Input.Grab.Pressed) {
                    // Zeroing the speed makes each swing start from rest.
                    rotateSpeed = 0f;
                    state = !state;
                    interacted = false;

                    if (state) {
                        Audio.Play("event:/game/05_mirror_temple/button_depress", Position);
                    } else {
                        Audio.Play("event:/game/05_mirror_temple/button_return", Position);
                    }
                }

                if (state == false) {
                    target = 0;
                } else {
                    if (upsideDown) {
                        target = Monocle.Calc.ToRad(-90);
                    } else {
                        target = Monocle.Calc.ToRad(90);
                    }
                }
                // Damped spring: speed gains a third of the remaining angle, then is divided by
                // 1.6 at 60fps. Switching on from rest toward 90°: 1.571 / 3 = 0.524, then / 1.6 =
                // 0.327, so the first frame already passes the 0.3 launch threshold.
                rotateSpeed += (target - sprite.Rotation) / 3.0f * Engine.DeltaTime * 60f;
                rotateSpeed /= 0.6f * Engine.DeltaTime * 60f + 1f;
                sprite.Rotation += rotateSpeed * Engine.DeltaTime * 60f;
                Player player = Scene.Tracker.GetEntity<Player>();
                // Only the opening frames of a swing, while rotateSpeed is beyond ±0.3, can fling
                // the player.
                if (player != null && player.CollideCheck(this) && !interacted) {
                    if (!upsideDown) {
                        // Swinging back toward rest (negative speed) bounces the player up at 400,
                        // with 20% more horizontal speed and a dash refill; swinging on launches
                        // them up and to the left instead.
                        if (rotateSpeed < -0.3f) {
                            player.StateMachine.State = Player.StNormal;
                            player.Speed.Y = -400f;
                            player.Speed.X *= 1.2f;
                            player.RefillDash();
                            Celeste.Freeze(0.04f);
                            interacted = true;
                            Audio.Play("event:/game/03_resort/door_wood_open", Position);
                        }

                        if (rotateSpeed > 0.3f) {
                            player.StateMachine.State = Player.StLaunch;
                            player.Speed.Y = -140f;
                            player.Speed.X = -390f;
                            player.RefillDash();
                            Celeste.Freeze(0.04f);
                            interacted = true;
                            Audio.Play("event:/game/03_resort/door_wood_open", Position);
                        }

                    } else {
                        // Upside down the roles change: turning on (toward -90°) launches up and
                        // to the left, and turning off launches straight down at 400 with
                        // horizontal speed kept.
                        if (rotateSpeed < -0.3f) {
                            player.StateMachine.State = Player.StLaunch;
                            player.Speed.Y = -140f;
                            player.Speed.X = -390f;
                            player.RefillDash();
                            Celeste.Freeze(0.04f);
                            interacted = true;
                            Audio.Play("event:/game/03_resort/door_wood_open", Position);
                        }
                        if (rotateSpeed > 0.3f) {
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
        /// Reads six hex digits after an optional #, two per channel; fewer digits make Substring
        /// throw, and non-hex characters make Convert.ToByte throw.
        /// </summary>
        public static Color ColorFromHex(string hex) {
            if (hex.StartsWith("#")) hex = hex.Substring(1);

            byte r = Convert.ToByte(hex.Substring(0, 2), 16);
            byte g = Convert.ToByte(hex.Substring(2, 2), 16);
            byte b = Convert.ToByte(hex.Substring(4, 2), 16);

            return new Color(r, g, b);
        }

        public override void Render() {
            // Only upside-down platforms set bgsprite's rotation; otherwise it keeps whatever
            // rotation it already has.
            if (upsideDown) {
                bgsprite.Rotation = Monocle.Calc.ToRad(-90);
                arrowsprite.Rotation = Monocle.Calc.ToRad(-180);
            } else {
                arrowsprite.Rotation = Monocle.Calc.ToRad(0);
            }

            bgsprite.RenderPosition = Position;
            // Colour comes from hueA when off and hueB when on, so the swap made in the
            // constructor decides which hue the starting state shows.
            if (state == false) {
                bgsprite.Color = ColorFromHex(hueA);
                sprite.Color = ColorFromHex(hueA);
                arrowsprite.Color = ColorFromHex(hueA) * 0.3f;
                // In the off state this overrides the arrow angle chosen above, for both
                // orientations.
                arrowsprite.Rotation = Monocle.Calc.ToRad(-90);
            } else {
                bgsprite.Color = ColorFromHex(hueB);
                sprite.Color = ColorFromHex(hueB);
                arrowsprite.Color = ColorFromHex(hueB) * 0.3f;
            }
            bgsprite.Render();
            sprite.RenderPosition = Position;
            sprite.Render();

            if (!upsideDown) {
                arrowsprite.RenderPosition = new Vector2(Position.X + 14, Position.Y + 14);
            } else {
                arrowsprite.RenderPosition = new Vector2(Position.X + 14, Position.Y - 14);
            }
            // Moves the arrow 32 pixels along its angle: 0 gives (0, -32), above; -90° gives (-32,
            // 0), to the left; -180° gives (0, 32), below.
            arrowsprite.RenderPosition += new Vector2(
                (float) Math.Sin(arrowsprite.Rotation) * 32,
                -(float) Math.Cos(arrowsprite.Rotation) * 32
            );
            arrowsprite.Render();
        }
    }
}

/*
 * A rectangular barrier that kills the player on contact while their stamina is below 20 and
 * otherwise lets them pass. RunLoop checks the player each frame and eases the fill and skull
 * opacities toward bright or faint targets. Render draws the tinted box with a one-pixel border
 * and a centred skull sprite, using those opacities.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.MelbeRel.Entities {
    [CustomEntity("MelbeRel/staminaGate_Ver1")]
    public class StaminaGate_Ver1 : Entity {
        private float width;
        private float height;
        private string colour;
        private Sprite sprite;
        Microsoft.Xna.Framework.Graphics.Effect shader;

        /// <summary>
        /// Current opacities, eased each frame toward the target_ values; the gate starts faint.
        /// </summary>
        float opacity = 0.15f;
        float skullopacity = 0.1f;
        float target_opacity = 0.2f;
        float target_skullopacity = 0.2f;

        public StaminaGate_Ver1(EntityData data, Vector2 offset) : base(data.Position + offset) {
            width = data.Width;
            height = data.Height;
            colour = data.String("colour", "ffaa33");

            shader = GFX.FxDistort;

            sprite = GFX.SpriteBank.Create("dh_staminaGateSkull");

            // Light and bloom sit at the box centre, relative to the entity.
            VertexLight vertexLight = new VertexLight(Color.White, 1, 64, 128);
            vertexLight.Position = new Vector2(width / 2, height / 2);
            BloomPoint bloomPoint = new BloomPoint(0.3f, 16f);
            bloomPoint.Position = new Vector2(width / 2, height / 2);
            Add(vertexLight, bloomPoint);

            Collider = new Hitbox(width, height, 0f, 0f);
            Add(new Coroutine(RunLoop(), true));
        }

        // Controls the blips of power
        private System.Collections.IEnumerator RunLoop() {
            while (true) {
                Player player = Scene.Tracker.GetEntity<Player>();
                if (player != null) {
                    // Below 20 stamina the gate brightens, and only in this state does contact
                    // kill.
                    if (player.Stamina < 20f) {
                        target_opacity = 0.7f;
                        target_skullopacity = 1f;
                        if (player.CollideCheck(this)) {
                            Audio.Play("event:/game/05_mirror_temple/seeker_hit_lightwall", Position);
                            // Flashes the fill fully opaque on death; the easing below fades it
                            // back.
                            opacity = 1f;
                            // Knocks the body back against the player's horizontal movement and
                            // upward; a player with zero horizontal speed gets Math.Sign 0 and
                            // goes straight up.
                            player.Die(new Vector2(-Math.Sign(player.Speed.X) * 3, -3), false, true);
                        };
                    } else {
                        target_opacity = 0.15f;
                        target_skullopacity = 0.1f;
                    }
                }

                // Closes a sixth of the gap each frame: from 0.15 toward 0.7 it goes to 0.242,
                // then 0.318, and so on. No DeltaTime is applied, so the fade speed follows the
                // frame rate.
                opacity += (target_opacity - opacity) / 6;
                skullopacity += (target_skullopacity - skullopacity) / 6;
                yield return null;
            }
        }

        public static Color ColorFromHex(string hex)
        {
            // Accepts colours with or without #, such as the "ffaa33" default; fewer than six
            // digits throws.
            if (hex.StartsWith("#")) hex = hex.Substring(1);

            byte r = Convert.ToByte(hex.Substring(0, 2), 16);
            byte g = Convert.ToByte(hex.Substring(2, 2), 16);
            byte b = Convert.ToByte(hex.Substring(4, 2), 16);

            return new Color(r, g, b);
        }

        /// <summary>
        /// Fills the box, then draws four strips just outside it; the top and bottom strips are
        /// widened by thickness on each side so they cover the corners.
        /// </summary>
        private void DrawOutline(Vector2 position, float width, float height, Color fill, Color outline, float thickness = 2f) {
            Draw.Rect(position.X, position.Y, width, height, fill);
            Draw.Rect(position.X - thickness, position.Y - thickness, width + thickness * 2, thickness, outline);
            Draw.Rect(position.X - thickness, position.Y + height, width + thickness * 2, thickness, outline);
            Draw.Rect(position.X - thickness, position.Y, thickness, height, outline);
            Draw.Rect(position.X + width, position.Y, thickness, height, outline);
        }


        public override void Render() {

            base.Render();
            Color trueFill = ColorFromHex(colour) * opacity;
            Color trueSkull = Color.White * skullopacity;

            // The border uses the fill colour scaled by 1.5, which is brighter and more opaque
            // than the fill.
            DrawOutline(Position, width, height, trueFill, trueFill * 1.5f, 1f);

            sprite.RenderPosition = new Vector2(
                Position.X + width / 2,
                Position.Y + height / 2
            );

            sprite.Color = trueSkull;

            sprite.Render();    
        }
    }
}

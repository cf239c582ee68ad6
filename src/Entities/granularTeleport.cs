/*
 * A spectator free camera. While the Spectator setting is on, the player is frozen, the camera
 * flies with movement input, and a faint player sprite marks where the player will be dropped.
 * Turning the setting off moves the player to that marker, rounded down to whole pixels, and gives
 * control back. One endless coroutine alternates between waiting for the setting and flying the
 * camera, while Render only draws the marker.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using System;
using System.Collections;

namespace Celeste.Mod.MelbeRel.Entities
{
    [CustomEntity("MelbeRel__debug/granularTeleport")]
    public class GranularTeleport : Entity
    {
        public GranularTeleport(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            sprite = GFX.SpriteBank.Create("player");
            Add(sprite);
            // The very low depth draws the marker above everything else.
            Depth = -1000000000;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);

            level = scene as Level;
            camera = level?.Camera;

            Add(new VertexLight
            {
                Color = Color.White,
                Alpha = 10f,
                StartRadius = 32,
                EndRadius = 64
            });

            Add(new Coroutine(RunLoop()));

        }

        private IEnumerator RunLoop()
        {
            while (true)
            {
                velocity = Vector2.Zero;
                while (!MelbeRelModule.Settings.Spectator || level == null || camera == null)
                {
                    sprite.Visible = false;
                    yield return null;
                }

                player = level.Tracker.GetEntity<Player>();
                freeCameraPos = camera.Position;

                if (player != null)
                {
                    frozenPlayerPos = player.Position;

                    // This is the player's position relative to the camera, and both the marker
                    // and the drop point keep this relation. Without a player, offset keeps its
                    // earlier value.
                    offset = frozenPlayerPos - freeCameraPos;
                }

                MouseState mouse;
                int oldScroll;
                mouse = Mouse.GetState();
                oldScroll = mouse.ScrollWheelValue;
                float speed = 1;

                while (MelbeRelModule.Settings.Spectator && level != null && camera != null)
                {
                    if (player != null)
                    {
                        // The player is made inactive so it doesn't update, and is pinned to its
                        // frozen spot each frame.
                        player.Active = false;
                        player.Position = frozenPlayerPos;
                    }

                    mouse = Mouse.GetState();
                    int newScroll = mouse.ScrollWheelValue;

                    // A wheel step up multiplies speed by about 1/0.9, so one step up and one step
                    // down cancel. The limits are checked before each step, so speed can end
                    // slightly above 5 or below 0.1.
                    if (newScroll > oldScroll && speed < 5f)
                    {
                        speed *= 1.1111112f;
                    }
                    else if (newScroll < oldScroll && speed > 0.1)
                    {
                        speed *= 0.9f;
                    }

                    oldScroll = newScroll;

                    // At 60 fps, a held direction adds 0.2 and the damping divides by about 1.067.
                    // Velocity therefore settles at 3, which moves the camera 3 px a frame at
                    // speed 1.
                    velocity += new Vector2(Input.MoveX * 12f, Input.MoveY * 12f) * Engine.DeltaTime;
                    // Frame-rate-aware damping; motion adds a smoothed lag on top of
                    // freeCameraPos.
                    velocity /= 4f * Engine.DeltaTime + 1;
                    freeCameraPos += velocity * Engine.DeltaTime * 60 * speed;
                    motion += velocity / (3f * Engine.DeltaTime * 60 + 1);
                    motion /= 18f * Engine.DeltaTime + 1;

                    Vector2 position = freeCameraPos + motion;

                    if (MelbeRelModule.Settings.SpectatorCameraBounds)
                    {
                        Rectangle bounds = level.Bounds;
                        int camWidth = level.Camera.Viewport.Width;
                        int camHeight = level.Camera.Viewport.Height;

                        // Keeps the whole view inside the room. The offset/60 term is added before
                        // clamping.
                        position.X = MathHelper.Clamp(position.X + offset.X / 60, bounds.Left, bounds.Right - camWidth);
                        position.Y = MathHelper.Clamp(position.Y + offset.Y / 60, bounds.Top, bounds.Bottom - camHeight);
                    }

                    camera.Position = position;

                    sprite.Visible = true;

                    yield return null;
                }

                sprite.Visible = false;

                if (player != null)
                {
                    // The drop point is the marker position rounded down. Speed and hair alpha are
                    // reset as the player resumes.
                    player.Position.X = (float)Math.Floor((freeCameraPos + offset).X);
                    player.Position.Y = (float)Math.Floor((freeCameraPos + offset).Y);

                    player.Active = true;
                    player.Speed = Vector2.Zero;
                    player.Hair.Alpha = 1f;
                }

            }
        }

        public override void Render()
        {
            if (sprite != null && camera != null && sprite.Visible)
            {
                sprite.Color = Color.White * 0.5f;
                // The marker follows freeCameraPos rather than the smoothed camera position, so it
                // sits where the player will land.
                sprite.Position = freeCameraPos + offset;
                sprite.Render();
            }
        }

        private Sprite sprite;

        private Camera camera;

        private Vector2 offset;

        private KeyboardState state;

        private Level level;

        private Player player;

        private Vector2 frozenPlayerPos;
        private Vector2 freeCameraPos;
        private Vector2 velocity = Vector2.Zero;

        private Vector2 motion;
    }
}

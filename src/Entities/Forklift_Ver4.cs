/*
 * A drivable solid that carries the player. Each frame it adds gravity and horizontal input to its
 * own speed, moves, and pins the player at a fixed offset above it with zero speed. A one-shot
 * coroutine first moves the forklift under the player, using the 6 and 25 pixel offsets that
 * Update later subtracts. The sprite is not added as a component, so Render draws it by hand.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Celeste.Mod.MelbeRel.Entities
{
    [CustomEntity("MelbeRel/forklift_Ver4")]
    public class Forklift_Ver4 : Solid
    {

        private Sprite sprite;

        private Player player;

        private Hitbox forkliftPlatform = new Hitbox(20, 2, 12, -16);
        private Hitbox solidHitbox = new Hitbox(40, 25, -27, -25);

        public Forklift_Ver4(EntityData data, Vector2 offset) : base(data.Position + offset, 16, 16, false)
        {
            sprite = GFX.SpriteBank.Create("dh_forklift");

            // These pieces are offsets from Position and replace the 16-by-16 size passed to
            // Solid.
            Collider = new ColliderList(solidHitbox, forkliftPlatform, new Hitbox(4, 48, 12, -48));

            Add(new Coroutine(RunLoop()));
        }

        /// <summary>
        /// Runs on the first update after the entity joins a scene. It places the forklift 6 px
        /// right of and 25 px below the player, then ends.
        /// </summary>
        private IEnumerator RunLoop()
        {
            player = Scene.Tracker.GetEntity<Player>();
            Position = player.Position;
            Position.X += 6;
            Position.Y += 25;

            yield return null;
        }

        /// <summary>
        /// Moves along one axis only: X when speed.X is non-zero, otherwise Y. When blocked, it
        /// tries sideways shifts of 1 to 3 px, positive before negative, and takes the first free
        /// one plus a 1 px step forward, returning false. It returns true only when all six spots
        /// are blocked. For example, with speed.X = 2 against a wall, it checks (1,1), (1,-1),
        /// (1,2) and so on.
        /// </summary>
        private bool MoveCheck(Vector2 speed)
        {
            if (speed.X != 0f)
            {
                if (MoveHCollideSolids(speed.X, false))
                {
                    // handle semi-downhill platforms a bit more lenient
                    for (int i = 1; i <= 3; i++)
                    {
                        for (int dir = 1; dir >= -1; dir -= 2)
                        {
                            Vector2 shift = new Vector2(Math.Sign(speed.X), i * dir);
                            if (!CollideCheck<Solid>(Position + shift))
                            {
                                MoveVExact(i * dir);
                                MoveHExact(Math.Sign(speed.X));
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }
            else if (speed.Y != 0f)
            {
                if (MoveVCollideSolids(speed.Y, false))
                {
                    // handle semi-downhill platforms a bit more lenient
                    for (int i = 1; i <= 3; i++)
                    {
                        for (int dir = 1; dir >= -1; dir -= 2)
                        {
                            Vector2 shift = new Vector2(i * dir, Math.Sign(speed.Y));
                            if (!CollideCheck<Solid>(Position + shift))
                            {
                                MoveHExact(i * dir);
                                MoveVExact(Math.Sign(speed.Y));
                                return false;
                            }
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        public override void Update()
        {
            player = Scene.Tracker.GetEntity<Player>();


            if (player == null || player.Dead)
            {
                return;
            }
            player.StateMachine.State = Player.StNormal;

            // Speed is in pixels per frame. At 60 fps, gravity adds about 0.17 each frame and a
            // held direction adds about 0.067.
            Speed.Y += 10 * Engine.DeltaTime;
            Speed.X += Input.MoveX * 4 * Engine.DeltaTime;
            bool xCol = MoveCheck(new Vector2(Speed.X, 0));
            MoveHCollideSolids(Speed.X, false);
            if (xCol) Speed.X = 0f;
            // At 60 fps the divisor is about 1.042, so horizontal speed loses about 4 % a frame.
            Speed.X /= (2.5f * Engine.DeltaTime + 1);
            bool yCol = MoveCheck(new Vector2(0, Speed.Y));
            if (yCol) Speed.Y = 0f;

            if (Input.Jump.Pressed)
            {
                // This is set after the vertical move, so the jump takes effect on the next frame.
                Speed.Y = -3;
            }

            // The player is placed at the inverse of the RunLoop offset, and its speed is cleared
            // so its own physics can't move it.
            player.Position = Position;
            player.Position.Y -= 25;
            player.Position.X -= 6;
            player.Speed = Vector2.Zero;


        }
        public override void Render()
        {
            sprite.RenderPosition = Position;
            sprite.Render();
        }

    }
}

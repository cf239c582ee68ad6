/*
 * A fan block that blows a rectangular wind zone upward, leftward or rightward. The constructor
 * derives the column length from the entity size, then places the 24x24 fan hitbox, the zone
 * bounds and the push direction according to direction. Each Update scans the tracked players,
 * Theo crystals and gliders and adds speed to those whose Position lies inside the zone. Two
 * coroutines emit dust and spawn drifting WindParticle streaks at the fan's mouth, and Render
 * draws the fan sprite at the hitbox centre, rotated for sideways fans.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Celeste.Mod.MelbeRel;
using Celeste.Mod.MelbeRel.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using Microsoft.Xna.Framework.Content;
using FMOD.Studio;

namespace Celeste.Mod.MelbeRel.Entities {
    [CustomEntity("MelbeRel/windGenerator")]
    public class WindGenerator : Solid {
        /// <summary>
        /// Length of the wind column in pixels: the entity height for upward fans, its width
        /// otherwise.
        /// </summary>
        public float length;
        private Sprite sprite;
        /// <summary>
        /// Corners of the wind zone; membership uses strict comparisons on an entity's Position,
        /// not its hitbox.
        /// </summary>
        public Vector2 boundMin;
        public Vector2 boundMax;
        public Vector2 windForce;
        /// <summary>
        /// A single value per generator, shared by all players it affects, that carries upward
        /// momentum after a player leaves an upward zone.
        /// </summary>
        public float playerBoost = 0f;
        /// <summary>
        /// 0 is up, 1 left, 2 right. Any other value keeps the base 16x16 collider and leaves the
        /// bounds and force at zero, so nothing is pushed.
        /// </summary>
        public int direction = 0;

        /// <summary>
        /// Dust that always rises at 100 to 140 px/s with a slight rightward drift, whichever way
        /// the fan points.
        /// </summary>
        public ParticleType particles = new ParticleType(ParticleTypes.Dust)
        {
            Color = Color.White,
            Color2 = Color.White,

            Size = 0.5f,
            SizeRange = 0.2f,

            SpeedMin = 100,
            SpeedMax = 140,

            LifeMin = 0.3f,
            LifeMax = 0.5f,

            Direction = Calc.ToRad(-90),
            DirectionRange = 0,

            FadeMode = ParticleType.FadeModes.Late,

            Acceleration = new Vector2(10, 0)

        };

        public WindGenerator(EntityData data, Vector2 offset) : base(data.Position + offset, 16, 16, false) {
            float h = data.Height;
            float w = data.Width;
            float dir = data.Int("direction", 0);

            if (dir == 0f) {
                length = h;
            } else {
                length = w;
            }
            
            direction = (int)dir;
            sprite = GFX.SpriteBank.Create("dh_windGenerator");

            if (dir == 0f) {
                // For upward wind the fan body sits at the bottom, below a column length pixels
                // tall.
                Collider = new Hitbox(24, 24, 0f, length + 4);
                boundMin = new Vector2(Position.X - 4, Position.Y);
                boundMax = new Vector2(Position.X + 28, Position.Y + length + 32);
                windForce = new Vector2(0, -1);
            }

            if (dir == 1f) {
                // Left-blowing fans sit at the right end; with length 64 the zone spans X+8 to
                // X+107 and the hitbox X+80 to X+104.
                Collider = new Hitbox(24, 24, length + 16, -4);
                boundMin = new Vector2(Position.X + 8, Position.Y - 4);
                // The zone runs from the left edge out past the fan, which sits at length + 16 on
                // the right.
                boundMax = new Vector2(Position.X + length + (16 + 24 + 3), Position.Y + 20);
                windForce = new Vector2(-1, 0);
            }

            if (dir == 2f) {
                // Right-blowing fans sit at the left end; with length 64 the zone spans X to X+91.
                Collider = new Hitbox(24, 24, 0, -4);
                boundMin = new Vector2(Position.X, Position.Y - 4);
                boundMax = new Vector2(Position.X + length + (16 + 24 - 13), Position.Y + 21);
                windForce = new Vector2(1, 0);
            }

            Add(new Coroutine(EntityParticles(), true));
            Add(new Coroutine(VParticles(), true));
        }

        public override void Added(Scene scene) {
            base.Added(scene);
        }

        public override void Update() {
            base.Update();
            sprite.Update();    

            // Iterate through all players and boost if stuck in wind collider
            foreach (Player p in Scene.Tracker.GetEntities<Player>()) {
                // Boost in these conditions
                if (p.Position.X > boundMin.X && p.Position.X < boundMax.X
                    && p.Position.Y > boundMin.Y && p.Position.Y < boundMax.Y)
                {
                    // Each wind generator keeps its own playerBoost.
                    playerBoost = 2f;
                    // Speed.X + Speed.Y is used as a cap: once the summed speed reaches -200 the
                    // wind stops adding, which limits upward or leftward build-up; the rightward
                    // wind takes the same cap with X turned round.
                    if (direction == 2 ? p.Speed.X - p.Speed.Y < 200 : p.Speed.X + p.Speed.Y > -200) {
                        // Adds 23 px/s per 60fps frame along windForce. Going upward from a speed
                        // of (0, -150), the sum passes the cap, giving -173, then -196, then -219,
                        // after which the check fails and pushing stops.
                        p.Speed += windForce * 23 * Engine.DeltaTime * 60f;
                        if (direction == 0) {
                            // In an upward zone a falling or resting player gets a further 5
                            // upward per frame, so they stop falling sooner.
                            if (p.Speed.Y >= 0) {
                                p.Speed.Y -= 5 * Engine.DeltaTime * 60f;
                            }
                        } else {
                            // Sideways zones divide vertical speed by 1.05 per 60fps frame,
                            // flattening the player's path while they are pushed.
                            p.Speed.Y /= 0.05f * Engine.DeltaTime * 60f + 1f;

                        }
                    }
                // Lose boost in these conditions
                } else {
                    // This branch runs for every player outside this generator's zone. The boost
                    // is cleared only on a frame where vertical speed is exactly 0.
                    if (p.Speed.Y == 0) {
                        playerBoost = 0f;
                    }
                    if (direction == 0) { 
                        // For upward fans the leftover boost keeps lifting: 2 becomes 1.667, then
                        // 1.389 and so on, each value subtracted from Speed.Y; division alone
                        // never brings it to zero.
                        playerBoost /= 0.2f * Engine.DeltaTime * 60f + 1f; 
                        p.Speed.Y -= playerBoost * Engine.DeltaTime * 60f;
                    }
                }
            }

            // Theo crystals get the same push and cap as players but no leftover boost, and their
            // extra lift applies only while they move down.
            foreach (TheoCrystal crystal in Scene.Tracker.GetEntities<TheoCrystal>()) {
                // Boost in these conditions
                if (crystal.Position.X > boundMin.X && crystal.Position.X < boundMax.X
                    && crystal.Position.Y > boundMin.Y && crystal.Position.Y < boundMax.Y)
                {
                    if (direction == 2 ? crystal.Speed.X - crystal.Speed.Y < 200 : crystal.Speed.X + crystal.Speed.Y > -200) {
                        crystal.Speed += windForce * 23 * Engine.DeltaTime * 60f;
                        if ((crystal.Speed.Y > 0) && (direction == 0)) {
                            crystal.Speed.Y -= 5 * Engine.DeltaTime * 60f;
                        }
                    }
                }
            }

            // Gliders come from the Actor list, filtered by type; they get a weaker push of 16 per
            // frame, a cap of 170 and an extra lift of 6.
            foreach (Actor a in Scene.Tracker.GetEntities<Actor>()) {
                if (a is Glider g) {
                    if (g.Position.X > boundMin.X && g.Position.X < boundMax.X
                    && g.Position.Y > boundMin.Y && g.Position.Y < boundMax.Y)
                    {
                        if (direction == 2 ? g.Speed.X - g.Speed.Y < 170 : g.Speed.X + g.Speed.Y > -170) {
                            g.Speed += windForce * 16 * Engine.DeltaTime * 60f;
                            if ((g.Speed.Y > 0) && (direction == 0)) {
                                g.Speed.Y -= 6 * Engine.DeltaTime * 60f;
                            }
                        }
                    }
                }
            }

        }

        private IEnumerator VParticles() {
            // The level and emit point are fixed when the coroutine first runs, so later moves of
            // the entity do not shift them.
            Level level = base.SceneAs<Level>();
            Vector2 pos = new Vector2();
            if (direction == 0) {
                pos = new Vector2(Position.X + 12, Position.Y + length + 0);
            }
            if (direction == 1) {
                pos = new Vector2(Position.X + length + 12, Position.Y - 8);
            }
            
            if (direction == 2) {
                pos = new Vector2(Position.X + 12, Position.Y + 4);
            }
            {
                while (true) {
                    // Emits one dust particle every 0.05 seconds, scattered up to 16 pixels either
                    // way on each axis around the point.
                    level.Particles.Emit(particles, 1, pos, Vector2.One * 16);
                    yield return 0.05f;
                }
            }
        }

        private IEnumerator EntityParticles() {
            while (true) {
                // Waits 0.2 to 0.3 seconds before each streak, including the first.
                yield return 0.2f + Calc.NextFloat(Calc.Random, 0.1f);
                if (direction == 0) {
                    // Each streak starts by the fan and is handed length, so it removes itself
                    // once it has crossed the column.
                    WindParticle windParticle = new WindParticle(
                        new Vector2(Position.X + 12, Position.Y + length + 0),
                        length,
                        direction
                    );
                    Scene.Add(windParticle);
                }
                if (direction == 1) {
                    WindParticle windParticle = new WindParticle(
                        new Vector2(Position.X + length + 12 + 10, Position.Y - 8),
                        length,
                        direction
                    );
                    Scene.Add(windParticle);
                }
                if (direction == 2) {
                    WindParticle windParticle = new WindParticle(
                        new Vector2(Position.X + 12, Position.Y - 8),
                        length,
                        direction
                    );
                    Scene.Add(windParticle);
                }
            }
        }


        public override void Render() {
            sprite.DrawOutline(Calc.HexToColor("722731"));
            sprite.Position = Position;
            // Offsets centre the sprite on the fan hitbox: for upward fans the box spans length+4
            // to length+28 vertically, centre length+16, and 0 to 24 across, centre 12.
            if (direction == 0) {
                sprite.Position.Y += length + 16;
                sprite.Position.X += 12;
            }
            if (direction == 1) {
                sprite.Position.X += length + 16 + 12;
                sprite.Position.Y += 8;
                // Only sideways fans set a rotation; upward fans draw at the sprite's existing
                // rotation.
                sprite.Rotation = Calc.ToRad(-90);
            }
            if (direction == 2) {
                sprite.Position.X += 12;
                sprite.Position.Y += 8;
                sprite.Rotation = Calc.ToRad(90);
            }
            sprite.Render();
            base.Render();
        }




        /// <summary>
        /// A wind streak that drifts one pixel per 60fps frame in the fan's direction and removes
        /// itself after travelling length + 18 pixels.
        /// </summary>
        public class WindParticle : Monocle.Entity {
            private Sprite sprite;
            /// <summary>
            /// Distance still to travel in pixels, counted down by one each 60fps frame.
            /// </summary>
            private float length;
            private int direction;
            public WindParticle(Vector2 position, float length, int direction) {
                Position = position;
                sprite = GFX.SpriteBank.Create("dh_windGenerator");
                sprite.Play("wind");
                sprite.Color = Color.White * 0.3f;

                this.length = length;
                this.direction = direction;

                // Upward streaks are turned 180°, and both sideways kinds 90°.
                if (direction != 0) {
                    sprite.Rotation = Calc.ToRad(90);
                } else {
                    sprite.Rotation = Calc.ToRad(180);
                }
            }

            public override void Update() {
                base.Update();
                sprite.Update();

                if (direction == 0) {
                    Position.Y -= Engine.DeltaTime * 60;
                }
                if (direction == 1) {
                    Position.X -= Engine.DeltaTime * 60;
                }
                if (direction == 2) {
                    Position.X += Engine.DeltaTime * 60;
                }
                length -= Engine.DeltaTime * 60f;


                // With length 64 at 60fps the streak lasts 83 frames: 64 - 83 = -19 is the first
                // value below -18.
                if (length < -18) {
                    RemoveSelf();
                }
            }

            public override void Render() {
                sprite.Position = Position;
                // Drawn 16 pixels below the entity's Position.
                sprite.Position.Y += 16;
                sprite.Render();
                base.Render();
            }
        }
    }
}

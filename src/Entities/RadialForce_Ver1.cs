/*
 * A pull field. While the player is within size pixels of the entity's position, the player's
 * speed is pushed toward that point each frame. The pull grows as the player gets closer, is
 * clamped between the min and max magnitudes, and is scaled by frame time.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;


namespace Celeste.Mod.MelbeRel.Entities
{
    [CustomEntity("MelbeRel/radialForce_Ver1")]
    public class RadialForce_Ver1 : Entity
    {

        /// <summary>
        /// These come from map settings: strength (default 26), size as a radius in pixels (default
        /// 60), maxStrength (default 999) and minStrength (default 0).
        /// </summary>
        private float strength;
        private float size;
        private float max;
        private float min;

        private Vector2 acceleration = Vector2.Zero;


        public RadialForce_Ver1(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            strength = data.Float("strength", 26f);
            size = data.Float("size", 60f);
            max = data.Float("maxStrength", 999f);
            min = data.Float("minStrength", 0f);
            Collider = new Hitbox(16, 16, -8, -8);
        }

        public override void Update()
        {
            base.Update();
            Player player = Scene.Tracker.GetEntity<Player>();

            if (player != null)
            {
                float distance = Vector2.Distance(player.Position, Position);
                Vector2 direction = player.Position - Position;
                Vector2 normalize = direction.SafeNormalize();

                if (distance < size)
                {
                    // The magnitude is strength * size / distance, so it doubles at half the
                    // radius. With strength 26, size 60 and distance 30, the magnitude is 52 along
                    // the unit vector from the center to the player.
                    acceleration = new Vector2(strength * normalize.X * (size / distance), strength * normalize.Y * (size / distance));

                    Vector2 clamped = new Vector2(acceleration.X, acceleration.Y);
                    // The clamp applies max first and then min, so min wins if min is above max.
                    // Max defaults to 999 and min to 0.
                    if (clamped.LengthSquared() > (max * max))
                    {
                        clamped = clamped.SafeNormalize() * max;
                    }
                    if (clamped.LengthSquared() < (min * min))
                    {
                        clamped = clamped.SafeNormalize() * min;
                    }
                    acceleration = clamped;
                    // At 60 fps the factor is 1, so the clamped value is applied per frame as it
                    // is.
                    acceleration *= Engine.DeltaTime * 60;

                    if (direction.X != 0)
                        player.Speed.X -= acceleration.X;

                    if (direction.Y != 0)
                        player.Speed.Y -= acceleration.Y;
                }
            }
        }
    }
}

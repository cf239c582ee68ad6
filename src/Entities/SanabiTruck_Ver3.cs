/*
 * A dashable solid truck with two modes chosen by whether its entity data has any node. Without a
 * node (red), a dash shoves it along the dash direction and spring forces pull it back to where it
 * started. With a node (blue), a dash sends it along an eased path to the node, where it waits and
 * then eases back. OnDashed only sets Speed or bluestate, RunLoop turns them into Speed every
 * frame, and Render draws the outlined sprite, the face and, for blue, the path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using Microsoft.Xna.Framework;
using Celeste;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.MelbeRel.Entities; 

[CustomEntity("MelbeRel/sanabiTruck_Ver3")]
public class SanabiTruck_Ver3 : Solid
{

    Sprite sprite;
    Sprite facesprite;
    Sprite flashsprite;
    Vector2 initPos;
    Vector2 node;
    float hb_x;
    float hb_y;
    float hb_w;
    float hb_h;
    float blueMoveTime;
    bool blue;
    bool bluestate;

    public SanabiTruck_Ver3(EntityData data, Vector2 offset) : base(data.Position + offset, 16f, 16f, false) {
        sprite = GFX.SpriteBank.Create("dh_sanabiTruck");
        facesprite = GFX.SpriteBank.Create("dh_sanabiTruck");
        blueMoveTime = data.Float("blueMoveTime", 2f);
        hb_x = data.Float("hb_x", -48f);
        hb_y = data.Float("hb_y", -32f);
        hb_w = data.Float("hb_w", 96f);
        hb_h = data.Float("hb_h", 64f);
        // Any node makes the truck blue and only the first node is used; node is still
        // room-relative here until RunLoop shifts it.
        if (data.Nodes.Length != 0) {
            sprite.Play("blue_idle");
            facesprite.Play("blue_face");
            blue = true;
            bluestate = false;
            node = data.Nodes[0];
        } else {
            sprite.Play("red_idle");
            facesprite.Play("red_face");
            blue = false;
        }
        // Added so their animations update; Render draws them itself.
        Add(sprite, facesprite);
        Collider = new Hitbox(hb_w, hb_h, hb_x, hb_y);
        OnDashCollide = OnDashed;
        Add(new Coroutine(RunLoop(), true));
    }

    private float bluetime = 0f;
    private float bluetimer = 3f;

    /// <summary>
    /// Dashes whose Y is above 0.3, such as down and down-diagonal dashes (Y about 0.707), get only
    /// a short freeze; all other dashes bounce the player off with a refilled dash.
    /// </summary>
    private DashCollisionResults OnDashed(Player player, Vector2 direction)
    {
        if (direction.Y > 0.3f)
        {
            Celeste.Freeze(0.02f);
        }
        else
        {
            Audio.Play("event:/melberel_sanabiTruckHit", Position);
            Celeste.Freeze(0.12f);
            player.StateMachine.State = Player.StLaunch;
            player.RefillDash();
            if (direction.Y > 0 && !blue)
            {
                Position.Y += 1f;
            }
            // Reverses and scales the player's horizontal speed, e.g. 240 becomes -336, and throws
            // the player upward.
            player.Speed.X *= -1.4f;
            player.Speed.Y = -120f;

            if (!blue)
            {
                Speed = direction * 200;
            }

            else
            {
                bluestate = true;
            }
        }

        return DashCollisionResults.NormalOverride;
    }

    /// <summary>
    /// Cosine ease: t = 0.25 maps to about 0.146 and t = 0.5 to 0.5, so the motion starts and ends
    /// with zero speed.
    /// </summary>
    private static Vector2 SineLerp(Vector2 from, Vector2 to, float t)
    {
        t = (1f - (float)Math.Cos(t * Math.PI)) * 0.5f;
        return from + (to - from) * t;
    }

    private IEnumerator RunLoop()
    {
        // This runs here and not in the constructor because it needs Scene; it moves node into
        // world space and fixes initPos as the rest point.
        node += (Scene as Level).Bounds.Location.ToVector2();
        initPos = Position;
        while (true)
        {
            if (!blue)
            {
                // While ridden, the red truck sinks 1.1 per 60 fps frame, plus 1.6 more while
                // holding down, unless it overlaps another Solid; X is not pulled back while
                // ridden.
                if (HasPlayerRider())
                {
                    if (!CollideCheck<Solid>())
                    {
                        Speed.Y += 1.1f * Engine.DeltaTime * 60f;
                        if (Input.MoveY > 0)
                        {
                            Speed.Y += 1.6f * Engine.DeltaTime * 60f;
                        }
                    }
                    else
                    {
                        Speed.Y += (initPos.Y - Position.Y) / 100f * Engine.DeltaTime * 60f;
                    }
                }
                else
                {
                    // Spring toward the start: 1/100 of the offset per 60 fps frame, e.g. 10 px
                    // below adds -0.1 to Speed.Y.
                    Speed.Y += (initPos.Y - Position.Y) / 100f * Engine.DeltaTime * 60f;
                    Speed.X += (initPos.X - Position.X) / 100f * Engine.DeltaTime * 60f;
                }

                Speed /= 0.03f * Engine.DeltaTime * 60f + 1;

            } else
            {
                if (bluestate)
                {
                    // bluetime goes 0 to 1 in blueMoveTime seconds; 0 would divide by zero.
                    bluetime += Engine.DeltaTime / blueMoveTime;
                    if (bluetime > 1f)
                    {
                        bluetime = 1f;
                    }
                    // The pause only starts within 0.1 (Manhattan distance) of the node; after 3
                    // seconds the truck eases back and bluetimer is reset for the next trip.
                    if (Math.Abs(Position.X - node.X) + Math.Abs(Position.Y - node.Y) < 0.1)
                    {
                        bluetimer -= Engine.DeltaTime;
                        if (bluetimer < 0f)
                        {
                            bluetimer = 3f;
                            bluestate = false;
                        }
                    }
                } else
                {
                    bluetime -= Engine.DeltaTime / blueMoveTime;
                    if (bluetime < 0f)
                    {
                        bluetime = 0f;
                    }
                }

                var target = SineLerp(initPos, node, bluetime);
                // Speed is set so that moving by Speed × DeltaTime lands on target this frame,
                // e.g. 2 px at 1/60 s gives 120.
                Speed = (target - Position) / Engine.DeltaTime;
            }
            
            yield return null;
        }
    }

    /// <summary>
    /// Alternates dash and gap pieces of dashLength and clips the last one; e.g. length 20 with
    /// dash 6 draws 0–6 and 12–18. A zero-length line draws nothing.
    /// </summary>
    public static void DrawDashedLine(Vector2 start, Vector2 end, Color color, float dashLength = 6f)
    {
        Vector2 dir = end - start;
        float length = dir.Length();
        dir.Normalize();

        float drawn = 0f;
        bool draw = true;
        while (drawn < length)
        {
            float segment = Math.Min(dashLength, length - drawn);
            if (draw)
                Monocle.Draw.Line(start + dir * drawn, start + dir * (drawn + segment), color, 2f);

            draw = !draw;
            drawn += segment;
        }
    }

    public override void Render()
    {
        if (blue)
        {
            DrawDashedLine(initPos, node, Color.Yellow * 0.4f, 6f);
        }

        // Four black copies, each offset one pixel, form an outline before the white pass is drawn
        // on top.
        sprite.Color = Color.Black;
        sprite.RenderPosition = new Vector2(Position.X, Position.Y - 1f);
        sprite.Render();
        sprite.RenderPosition = new Vector2(Position.X, Position.Y + 1f);
        sprite.Render();
        sprite.RenderPosition = new Vector2(Position.X - 1f, Position.Y);
        sprite.Render();
        sprite.RenderPosition = new Vector2(Position.X + 1f, Position.Y);
        sprite.Render();

        sprite.RenderPosition = Position;
        sprite.Color = Color.White;
        sprite.Render();

        facesprite.RenderPosition = new Vector2(Position.X + 39f, Position.Y - 10f);
        facesprite.Color = Color.White * 0.8f;
        facesprite.Render();
    }

}

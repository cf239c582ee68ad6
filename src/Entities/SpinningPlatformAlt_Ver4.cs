/*
 * A pivot platform that every grab press swings a quarter turn, throwing any player who overlaps
 * it while the swing is fast. The constructor reads the map options, creates three sprites and
 * starts RunLoop as a coroutine. Each frame RunLoop flips state on a grab press, eases
 * sprite.Rotation toward 0 or a quarter turn with a damped spring, and applies at most one launch
 * per flip, chosen by the sign of rotateSpeed. Render reads state and upsideDown on every call to
 * tint and draw the back piece, the platform and a faint arrow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using Microsoft.Xna.Framework.Input;

namespace Celeste.Mod.MelbeRel.Entities;

[CustomEntity("MelbeRel/spinningPlatformAlt_Ver4")]
public class SpinningPlatformAlt_Ver4 : Entity
{
    /// <summary>
    /// The only sprite added as a component. Its Rotation, in radians, is the platform's current
    /// angle, and it is what RunLoop moves.
    /// </summary>
    private Sprite sprite;
    private Sprite bgsprite;
    private Sprite arrowsprite;

    /// <summary>
    /// False rests at angle 0 and true at a quarter turn; Render also uses it to pick hueA or hueB.
    /// </summary>
    private bool state;
    private bool upsideDown;
    private bool hueIgnoresInitState;
    private string hueA;
    private string hueB;
    private string spriteId;
    private string bgSpriteId;

    /// <summary>
    /// Set by a launch and cleared only on the next grab press, so each flip throws the player at
    /// most once.
    /// </summary>
    private bool interacted = false;

    private float target = 0f;
    /// <summary>
    /// Radians per 60 Hz frame, carried from one frame to the next; only a value above 0.3 or below
    /// -0.3 can trigger a launch.
    /// </summary>
    private float rotateSpeed = 0f;

    public SpinningPlatformAlt_Ver4(EntityData data, Vector2 offset)
        : base(data.Position + offset)
    {
        this.state = data.Bool("state");
        this.upsideDown = data.Bool("upsideDown");
        this.hueIgnoresInitState = data.Bool("hueIgnoresInitState");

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

        this.spriteId = data.String("sprite", "dh_spinningPlatformAlt");
        this.bgSpriteId = data.String("bgSprite", "dh_spinningPlatformAltBack");

        this.arrowsprite = GFX.SpriteBank.Create("dh_spinningPlatformArrows");

        this.sprite = GFX.SpriteBank.Create(spriteId);
        this.bgsprite = GFX.SpriteBank.Create(bgSpriteId);

        this.Add(this.sprite);

        // Hitbox(width, height, x, y) gives a 24 pixel square left of Position, above it when
        // upside down and below it otherwise.
        if (this.upsideDown)
        {
            this.Collider = new Hitbox(24f, 24f, -24f, -24f);
        }
        else
        {
            this.Collider = new Hitbox(24f, 24f, -24f, 0f);
        }

        Add(new Coroutine(RunLoop()));
    }

    IEnumerator RunLoop()
    {
        while (true)
        {
            // Each instance polls the button itself, so one press flips every such platform in the
            // scene. Zeroing rotateSpeed restarts the swing from rest toward the new target, so
            // the sign tested below matches the new direction.
            if (Input.Grab.Pressed)
            {
                this.rotateSpeed = 0f;
                this.state = !this.state;
                this.interacted = false;

                if (this.state)
                {
                    Audio.Play("event:/game/05_mirror_temple/button_depress", this.Position);
                }
                else
                {
                    Audio.Play("event:/game/05_mirror_temple/button_return", this.Position);
                }
            }

            if (!this.state)
            {
                target = 0;
            }
            else
            {
                if (this.upsideDown)
                {
                    target = MathHelper.ToRadians(90f);
                }
                else
                {
                    target = MathHelper.ToRadians(-90f);
                }
            }

            // Damped spring: at 60 fps, where DeltaTime * 60 is 1, the speed gains a third of the
            // remaining angle and is then divided by 1.6. Switching a normal platform on from rest
            // gives -1.571 / 3 = -0.524, then -0.327, already past -0.3 on the first frame.
            rotateSpeed += (target - this.sprite.Rotation) / 3f * Engine.DeltaTime * 60f;
            rotateSpeed /= 0.6f * Engine.DeltaTime * 60f + 1;
            this.sprite.Rotation += rotateSpeed * Engine.DeltaTime * 60f;

            Player player = Scene.Tracker.GetEntity<Player>();
            if (player != null && player.CollideCheck(this))
            {
                if (!upsideDown)
                {
                    // Normally, switching on swings negative and switching off swings positive.
                    // Upside down the target is +90 degrees, so the signs and the two launches
                    // trade places.
                    if (rotateSpeed < -0.3f && !this.interacted)
                    {
                        // Launch state with a fixed speed to the right and slightly up, a dash
                        // refill and a brief freeze.
                        player.StateMachine.State = Player.StLaunch;
                        player.Speed.Y = -140f;
                        player.Speed.X = 390f;
                        player.RefillDash();
                        Celeste.Freeze(0.04f);
                        this.interacted = true;
                        Audio.Play("event:/game/03_resort/door_wood_open", this.Position);
                    }

                    if (rotateSpeed > 0.3f && !this.interacted)
                    {
                        player.StateMachine.State = Player.StNormal;
                        // Stays in the normal state with a strong upward kick and keeps the
                        // horizontal speed, 20% faster.
                        player.Speed.Y = -400f;
                        player.Speed.X *= 1.2f;
                        player.RefillDash();
                        Celeste.Freeze(0.04f);
                        this.interacted = true;
                        Audio.Play("event:/game/03_resort/door_wood_open", this.Position);
                    }
                }
                else
                {
                    if (rotateSpeed < -0.3f && !this.interacted)
                    {
                        player.StateMachine.State = Player.StNormal;
                        // Positive Y points down, so this throws the player downward.
                        player.Speed.Y = 400f;
                        player.RefillDash();
                        Celeste.Freeze(0.04f);
                        this.interacted = true;
                        Audio.Play("event:/game/03_resort/door_wood_open", this.Position);
                    }

                    if (rotateSpeed > 0.3f && !this.interacted)
                    {
                        player.StateMachine.State = Player.StLaunch;
                        player.Speed.Y = -140f;
                        player.Speed.X = 390f;
                        player.RefillDash();
                        Celeste.Freeze(0.04f);
                        this.interacted = true;
                        Audio.Play("event:/game/03_resort/door_wood_open", this.Position);
                    }
                }
            }
            yield return null;
        }
    }

    public static Color ColorFromHex(string hex)
    {
        // Reads the first six hex digits after an optional '#' as red, green and blue, and ignores
        // anything after them. Fewer digits throw from Substring, and a non-hex pair throws from
        // Convert.ToByte. Example: "#ff8000" gives (255, 128, 0).
        if (hex.StartsWith("#")) hex = hex.Substring(1);
        byte r = Convert.ToByte(hex.Substring(0, 2), 16);
        byte g = Convert.ToByte(hex.Substring(2, 2), 16);
        byte b = Convert.ToByte(hex.Substring(4, 2), 16);
        return new Color(r, g, b);
    }

    /// <summary>
    /// base.Render is not called, so all three sprites, including the added one, are drawn here
    /// with the back piece first. The hex strings are parsed again on every call.
    /// </summary>
    public override void Render()
    {
        if (this.upsideDown)
        {
            this.bgsprite.Rotation = MathHelper.ToRadians(90f);
            this.arrowsprite.Rotation = MathHelper.ToRadians(-180f);
        }
        else
        {
            this.arrowsprite.Rotation = MathHelper.ToRadians(0f);
        }
        
        this.bgsprite.RenderPosition = this.Position;

        if (!state)
        {
            this.bgsprite.Color = ColorFromHex(this.hueA);
            this.sprite.Color = ColorFromHex(this.hueA);
            // Multiplying a Color scales alpha as well, so the arrow is faint and see-through.
            this.arrowsprite.Color = ColorFromHex(this.hueA) * 0.3f;
            // Overrides the rotation set above, so when the platform is off the arrow sits at 90
            // degrees either way up.
            this.arrowsprite.Rotation = MathHelper.ToRadians(90f);

        }
        else
        {
            this.bgsprite.Color = ColorFromHex(this.hueB);
            this.sprite.Color = ColorFromHex(this.hueB);
            this.arrowsprite.Color = ColorFromHex(this.hueB) * 0.3f;
        }

        bgsprite.Render();
        
        this.sprite.RenderPosition = this.Position;
        this.sprite.Render();

        if (!upsideDown)
        {
            this.arrowsprite.RenderPosition = new Vector2(this.Position.X - 14, this.Position.Y + 14);
        }
        else
        {
            this.arrowsprite.RenderPosition = new Vector2(this.Position.X - 14, this.Position.Y - 14);
        }
        // Moves the arrow 32 pixels along its own facing. Off, at 90 degrees, this adds (32, 0),
        // giving (X + 18, Y + 14) on a normal platform. On, at 0 degrees, it adds (0, -32), giving
        // (X - 14, Y - 18).
        this.arrowsprite.RenderPosition += new Vector2(((float)Math.Sin(arrowsprite.Rotation) * 32), -((float)Math.Cos(arrowsprite.Rotation) * 32));
        arrowsprite.Render();
    }
}

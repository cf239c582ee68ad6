/*
 * A platform that each grab press flips a half turn about its centre, throwing a player who
 * touches it during the fast part of the swing. The constructor reads the map options, builds four
 * sprites and starts RunLoop. Each frame RunLoop toggles state on a grab press, moves
 * sprite.Rotation toward 0 or 180 degrees, and fires one launch per flip, chosen by the swing
 * direction and by which side of centre the player is on. Render tints and places the back piece,
 * the platform and one arrow over each half, using state and upsideDown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.MelbeRel.Entities;

[CustomEntity("MelbeRel/spinningPlatformHalfturn_Ver1")]
public class SpinningPlatformHalfturn_Ver1 : Entity
{
    /// <summary>
    /// The only sprite added as a component. Its Rotation, in radians, is the current angle that
    /// RunLoop moves.
    /// </summary>
    private Sprite sprite;
    private Sprite bgsprite;
    /// <summary>
    /// Arrow A is drawn over the left half and B over the right; Render picks their tint and angle
    /// from state.
    /// </summary>
    private Sprite arrowspriteA;
    private Sprite arrowspriteB;

    private bool state;
    private bool upsideDown;
    private bool hueIgnoresInitState;
    private string hueA;
    private string hueB;
    private string spriteId;
    private string bgSpriteId;

    private float target = 0f;
    private float rotateSpeed = 0f;

    /// <summary>
    /// Set by a launch and cleared only by the next grab press, so one flip can throw the player
    /// only once.
    /// </summary>
    private bool interacted = false;

    public SpinningPlatformHalfturn_Ver1(EntityData data, Vector2 offset)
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

        this.spriteId = data.String("sprite", "dh_spinningPlatform");
        this.bgSpriteId = data.String("bgSprite", "dh_spinningPlatformHalfturnBack");

        this.sprite = GFX.SpriteBank.Create(spriteId);
        this.bgsprite = GFX.SpriteBank.Create(bgSpriteId);
        this.arrowspriteA = GFX.SpriteBank.Create("dh_spinningPlatformArrows");
        this.arrowspriteB = GFX.SpriteBank.Create("dh_spinningPlatformArrows");

        this.Add(this.sprite);

        if (this.upsideDown)
        {
            // 48 wide and centred on X; 24 tall, above Position when upside down and below it
            // otherwise.
            this.Collider = new Hitbox(48f, 24f, -24f, -24f);
        }
        else
        {
            this.Collider = new Hitbox(48f, 24f, -24f, 0f);
        }

        Add(new Coroutine(RunLoop()));
    }

    IEnumerator RunLoop()
    {
        while (true)
        {
            // Every instance polls the button, so a single press flips all of these platforms in
            // the scene together.
            if (Input.Grab.Pressed)
            {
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
                // Upside down the half turn goes the other way, so the sign tests below swap which
                // launch each direction gives.
                if (this.upsideDown)
                {
                    target = MathHelper.ToRadians(-180f);
                }
                else
                {
                    target = MathHelper.ToRadians(180f);
                }
            }

            // The speed is a quarter of the remaining angle and is reassigned every frame, so it
            // has no momentum and needs no reset on a toggle. It passes 0.3 only while more than
            // 1.2 radians remain. At 60 fps a switch-on gives 0.785, 0.589, 0.442, 0.331 and then
            // 0.249, so only the first four frames of a swing can launch.
            rotateSpeed = (target - this.sprite.Rotation) / 4f;
            this.sprite.Rotation += rotateSpeed * Engine.DeltaTime * 60f;

            Player player = Scene.Tracker.GetEntity<Player>();
            if (player != null && player.CollideCheck(this))
            {
                if (!upsideDown)
                {
                    if (rotateSpeed < -0.3f && !this.interacted)
                    {
                        // On a negative swing, a player right of centre is bounced up and one at
                        // or left of centre is launched right. The positive branch mirrors this,
                        // with the launch going left.
                        if (player.Position.X > this.Position.X)
                        {
                            player.StateMachine.State = Player.StNormal;
                            player.Speed.Y = -400f;
                            // Keeps the horizontal speed, 20% faster, alongside the upward kick.
                            player.Speed.X *= 1.2f;
                            player.RefillDash();
                        }
                        else
                        {
                            // Launch state with a fixed speed to the right and slightly up.
                            player.StateMachine.State = Player.StLaunch;
                            player.Speed.Y = -140f;
                            player.Speed.X = 390f;
                            player.RefillDash();
                        }
                        this.interacted = true;
                        // A brief freeze marks the hit.
                        Celeste.Freeze(0.04f);
                        Audio.Play("event:/game/03_resort/door_wood_open", this.Position);
                    }

                    if (rotateSpeed > 0.3f && !this.interacted)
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
                        this.interacted = true;
                        Celeste.Freeze(0.04f);
                        Audio.Play("event:/game/03_resort/door_wood_open", this.Position);
                    }
                }
                else
                {
                    // Upside down, a negative swing launches a player right of centre to the left
                    // and drives one at or left of centre downward at 400, since positive Y points
                    // down. The positive branch mirrors this.
                    if (rotateSpeed < -0.3f && !this.interacted)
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
                        this.interacted = true;
                        Celeste.Freeze(0.04f);
                        Audio.Play("event:/game/03_resort/door_wood_open", this.Position);
                    }

                    if (rotateSpeed > 0.3f && !this.interacted)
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
                        this.interacted = true;
                        Celeste.Freeze(0.04f);
                        Audio.Play("event:/game/03_resort/door_wood_open", this.Position);
                    }
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Takes the first six hex digits after an optional '#' as red, green and blue and ignores any
    /// extra characters. Fewer digits, or a non-hex pair, throw.
    /// </summary>
    public static Color ColorFromHex(string hex)
    {
        if (hex.StartsWith("#")) hex = hex.Substring(1);
        byte r = Convert.ToByte(hex.Substring(0, 2), 16);
        byte g = Convert.ToByte(hex.Substring(2, 2), 16);
        byte b = Convert.ToByte(hex.Substring(4, 2), 16);
        return new Color(r, g, b);
    }

    /// <summary>
    /// The arrow angles, and the back piece's angle where it is set, are reassigned at the top of
    /// every call, so the += steps below never build up across frames. base.Render is not called,
    /// so every sprite is drawn here, back piece first.
    /// </summary>
    public override void Render()
    {
        if (!this.upsideDown)
        {
            // Upside down the back piece keeps rotation 0, as nothing else sets it.
            this.bgsprite.Rotation = MathHelper.ToRadians(180f);
            this.arrowspriteA.Rotation = MathHelper.ToRadians(0f);
            this.arrowspriteB.Rotation = MathHelper.ToRadians(0f);
        }
        else
        {
            this.arrowspriteA.Rotation = MathHelper.ToRadians(180f);
            this.arrowspriteB.Rotation = MathHelper.ToRadians(180f);
        }
        this.bgsprite.RenderPosition = this.Position;

        if (!state)
        {
            this.bgsprite.Color = ColorFromHex(this.hueA);
            this.sprite.Color = ColorFromHex(this.hueA);
            // Multiplying a Color scales alpha too, so both arrows are faint and see-through.
            this.arrowspriteA.Color = ColorFromHex(this.hueA) * 0.3f;
            this.arrowspriteB.Color = ColorFromHex(this.hueA) * 0.3f;
            // Resulting angles when off: A 0 and B -90 degrees normally, A 180 and B 270 upside
            // down. When on: A 90 and B 0 normally, A 90 and B 180 upside down.
            if (this.upsideDown)
            {
                this.arrowspriteB.Rotation += MathHelper.ToRadians(90f);
            }
            else
            {
                this.arrowspriteB.Rotation += MathHelper.ToRadians(-90f);
            }
        }
        else
        {
            this.bgsprite.Color = ColorFromHex(this.hueB);
            this.sprite.Color = ColorFromHex(this.hueB);
            this.arrowspriteA.Color = ColorFromHex(this.hueB) * 0.3f;
            this.arrowspriteB.Color = ColorFromHex(this.hueB) * 0.3f;

            if (this.upsideDown)
            {
                this.arrowspriteA.Rotation += MathHelper.ToRadians(-90f);
            }
            else
            {
                this.arrowspriteA.Rotation += MathHelper.ToRadians(90f);
            }
        }

        bgsprite.Render();

        this.sprite.RenderPosition = this.Position;
        this.sprite.Render();

        // The arrows sit 14 pixels either side of centre and 14 pixels into the hitbox, below
        // Position normally and above it upside down.
        if (this.upsideDown)
        {
            this.arrowspriteA.RenderPosition = new Vector2(this.Position.X - 14, this.Position.Y - 14);
        }
        else
        {
            this.arrowspriteA.RenderPosition = new Vector2(this.Position.X - 14, this.Position.Y + 14);
        }
        this.arrowspriteA.Render();

        if (this.upsideDown)
        {
            this.arrowspriteB.RenderPosition = new Vector2(this.Position.X + 14, this.Position.Y - 14);
        }
        else
        {
            this.arrowspriteB.RenderPosition = new Vector2(this.Position.X + 14, this.Position.Y + 14);
        }
        this.arrowspriteB.Render();
    }
}

/*
 * A rotating door that flips between two angles each time Grab is pressed and throws the player if
 * they overlap its hitbox while it is turning fast enough. RunLoop toggles state, eases
 * sprite.Rotation toward the angle for that state and uses the resulting per-frame turn as the
 * launch trigger. Render colours the door, its backdrop and an arrow by state and parses the hue
 * strings every frame.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Microsoft.Xna.Framework;
using Celeste;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.MelbeRel.Entities; 

[CustomEntity("MelbeRel/spinningPlatformAlt_Ver1")]
public class SpinningPlatformAlt_Ver1 : Entity
{
	private Sprite sprite;
	private Sprite bgsprite;
	private Sprite arrowsprite;

	/// <summary>
	/// Limits each toggle to one launch; every Grab press clears it.
	/// </summary>
	private bool interacted = false;
	private bool state;
	private bool upsideDown;
	private bool hueIgnoresInitState;
	private string hueA;
	private string hueB;
	private string spriteId;
	private string bgSpriteId;
	private float target = 0f;
	private float rotateSpeed = 0f;

	public SpinningPlatformAlt_Ver1(EntityData data, Vector2 offset)
		: base(data.Position + offset)
	{
		state = data.Bool("state", false);
		upsideDown = data.Bool("upsideDown", false);
		hueIgnoresInitState = data.Bool("hueIgnoresInitState", false);
		// Hues swap only when the platform starts on without hueIgnoresInitState, so it
		// starts in hueA; with the option, hueA is always the colour of state false.
		if (!state || hueIgnoresInitState)
		{
			hueA = data.String("hueA", "#ffffff");
			hueB = data.String("hueB", "#ffffff");
		}
		else
		{
			hueA = data.String("hueB", "#ffffff");
			hueB = data.String("hueA", "#ffffff");
		}
		spriteId = data.String("sprite", "dh_spinningPlatformAlt");
		bgSpriteId = data.String("bgSprite", "dh_spinningPlatformAltBack");
		arrowsprite = GFX.SpriteBank.Create("dh_spinningPlatformArrows");
		sprite = GFX.SpriteBank.Create(spriteId);
		bgsprite = GFX.SpriteBank.Create(bgSpriteId);
		Add(sprite);
		if (upsideDown)
        {
			Collider = new Hitbox(24f, 24f, -24f, -24f);
        } else
        {
			// The hitbox is 24 by 24 to the left of Position, below it normally or above it when
			// upsideDown.
			Collider = new Hitbox(24f, 24f, -24f);
		}
		Add(new Coroutine(RunLoop(), true));
	}

	private IEnumerator RunLoop()
	{
		while (true)
		{
			// Grab is read from global input, so a press toggles the platform wherever the player
			// is.
			if (Input.Grab.Pressed)
			{
				state = !state;
				interacted = false;
				if (state)
				{
					Audio.Play("event:/game/05_mirror_temple/button_depress", Position);
				}
				else
				{
					Audio.Play("event:/game/05_mirror_temple/button_return", Position);
				}
			}

			if (!state)
			{
				target = 0f;
			}
			else
            {
				if (upsideDown)
                {
					target = MathHelper.ToRadians(90);
                } else
                {
					target = MathHelper.ToRadians(-90);
				}
            }

			// Each 60 fps frame turns a third of the remaining angle. From 0 to -90° the first
			// frame turns about -0.52 rad and the second about -0.35, both past the 0.3 threshold,
			// while the third turns about -0.23, so a launch can only happen in the first two
			// frames after a press.
			rotateSpeed = (target - sprite.Rotation) / 3f;

			sprite.Rotation += rotateSpeed * Engine.DeltaTime * 60f;

			var player = Scene.Tracker.GetEntity<Player>();
			if (player != null && player.CollideCheck(this) && !interacted)
			{
				// Upright, turning toward -90° gives the sideways launch and turning back to 0
				// gives the upward one; upside down, turning toward 90° gives the sideways launch
				// and turning back gives the downward one.
				if (!upsideDown)
				{
					if (rotateSpeed < -0.3f)
					{
						// StLaunch is set for the sideways launch and StNormal for the
						// vertical one.
						player.StateMachine.State = Player.StLaunch;
						player.Speed.Y = -140f;
						player.Speed.X = 390f;
						player.RefillDash();
						Celeste.Freeze(0.04f);
						interacted = true;
						Audio.Play("event:/game/03_resort/door_wood_open", Position);
					}

					if (rotateSpeed > 0.3f)
					{
						player.StateMachine.State = Player.StNormal;
						player.Speed.Y = -400f;
						player.Speed.X *= 1.2f;
						player.RefillDash();
						Celeste.Freeze(0.04f);
						interacted = true;
						Audio.Play("event:/game/03_resort/door_wood_open", Position);
					}
				}
				else
				{
					if (rotateSpeed < -0.3f)
					{
						player.StateMachine.State = Player.StNormal;
						player.Speed.Y = 400f;
						player.RefillDash();
						Celeste.Freeze(0.04f);
						interacted = true;
						Audio.Play("event:/game/03_resort/door_wood_open", Position);
					}

					if (rotateSpeed > 0.3f)
					{
						player.StateMachine.State = Player.StLaunch;
						player.Speed.Y = -140f;
						player.Speed.X = 390f;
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
	/// Reads the first six hex digits after an optional '#', e.g. "#ff8000" gives (255, 128, 0);
	/// extra digits are ignored, and shorter or non-hex strings throw.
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
		// The arrow points at 90° while off, and while on at 0° (upright) or -180° (upside down).
		if (upsideDown)
		{
			bgsprite.Rotation = MathHelper.ToRadians(90);
			arrowsprite.Rotation = MathHelper.ToRadians(-180);
		}
		else
		{
			arrowsprite.Rotation = MathHelper.ToRadians(0);
		}

		bgsprite.RenderPosition = Position;

		if (!state)
		{
			bgsprite.Color = ColorFromHex(hueA);
			sprite.Color = ColorFromHex(hueA);
			arrowsprite.Color = ColorFromHex(hueA) * 0.3f;
			arrowsprite.Rotation = MathHelper.ToRadians(90);
		}
		else
		{
			bgsprite.Color = ColorFromHex(hueB);
			sprite.Color = ColorFromHex(hueB);
			arrowsprite.Color = ColorFromHex(hueB) * 0.3f;
		}

		bgsprite.Render();
		sprite.RenderPosition = Position;
		sprite.Render();

		if (upsideDown)
		{
			arrowsprite.RenderPosition = new Vector2(Position.X - 14f, Position.Y - 14f);
		} else
        {
			arrowsprite.RenderPosition = new Vector2(Position.X - 14f, Position.Y + 14f);
		}
		// Pushes the arrow 32 px along (sin r, -cos r): 0° moves it up, 90° moves it right and
		// -180° moves it down.
		arrowsprite.RenderPosition += new Vector2((float)Math.Sin(arrowsprite.Rotation) * 32f, -(float)Math.Cos(arrowsprite.Rotation) * 32f);

		arrowsprite.Render();
	}
}

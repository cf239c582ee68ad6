/*
 * While the player stands in this trigger, it eases the camera toward centring on the player,
 * leads it slightly along their motion, and keeps it inside the level bounds.
 */
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod;

namespace Celeste.Mod.MelbeRel.Triggers;

[CustomEntity("MelbeRel/autoCam_Ver3")]
public class AutoCam_Ver3 : Trigger
{
	private float width;
	private float height;
	private Vector2 target;
	private Vector2 position;
	private Vector2 offset;

	public AutoCam_Ver3(EntityData data, Vector2 offset) : base(data, offset)
	{
	}

	public override void OnEnter(Player player)
	{
		Level level = SceneAs<Level>();
		// Easing starts from wherever the camera is on entry, with no lead.
		position = level.Camera.Position;
		offset = Vector2.Zero;
		base.OnEnter(player);
	}

	public override void OnStay(Player player)
	{
		base.OnStay(player);
		if (player.Speed.X * player.Speed.X > 1f)
		{
			// Each frame the lead moves 1/20 of the way toward the player's speed, but only while
			// horizontal speed exceeds 1.
			offset += (player.Speed - offset) / 20f;
		}
		Level level = SceneAs<Level>();
		int width = level.Camera.Viewport.Width;
		int height = level.Camera.Viewport.Height;
		target = new Vector2(player.Position.X - width / 2, player.Position.Y - height / 2);
		// Example: with target X 300 and position 0, the camera moves to 10 this frame.
		position += (target - position) / 30f;
		Rectangle bounds = level.Bounds;
		position.X = MathHelper.Clamp(position.X + offset.X / 60f, bounds.Left, bounds.Right - width);
		position.Y = MathHelper.Clamp(position.Y + offset.Y / 60f, bounds.Top, bounds.Bottom - height);
		level.Camera.Position = position;
	}
}

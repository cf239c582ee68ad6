/*
 * On entry this trigger switches the game to a fixed timestep at the map-set framerate and raises
 * the module's FPSOverride flag, which level load and exit clear.
 */
using System;
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod;

namespace Celeste.Mod.MelbeRel.Triggers;

[CustomEntity("MelbeRel/changeFramerate")]
public class ChangeFramerate : Trigger
{
	private float width;
	private float height;
	private Vector2 target;
	private Vector2 position;
	private Vector2 offset;

    private int framerate;

	public ChangeFramerate(EntityData data, Vector2 offset) : base(data, offset)
	{
        framerate = data.Int("framerate", 60);
	}

	public override void OnEnter(Player player)
	{
		Engine.Instance.IsFixedTimeStep = true;
		// Example: framerate 30 gives 1/30 s per update.
		Engine.Instance.TargetElapsedTime = TimeSpan.FromSeconds(1.0 / framerate);
		base.OnEnter(player);
		MelbeRelModule.FPSOverride = true;
	}
}

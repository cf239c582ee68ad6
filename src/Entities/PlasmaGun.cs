/*
 * A mouse-aimed gun that rides on the player and fires plasma pellets. The constructor starts the
 * LeftClick coroutine, which polls the left button or its alternative binding each frame. Update
 * turns the sprite toward the cursor and Render snaps the gun 6 px above the player, so a shot
 * takes its direction from the rotation Update set. Each shot spawns a PlasmaPellet, pushes the
 * player back and then waits out a cooldown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Celeste.Mod.WeaponryAPI;
using Celeste.Mod.WeaponryAPI.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.MelbeRel.Entities;

public class PlasmaGun : Weapon
{
    private Sprite sprite;

    public PlasmaGun(EntityData data, Vector2 offset) : base(data.Position + offset) {
        sprite = GFX.SpriteBank.Create("dh_plasma");

        Add(new Coroutine(LeftClick()));

        Depth = -1;
    }

    private IEnumerator LeftClick() {
        float timer = 0f;

        // Player and level are read once, on the coroutine's first step, and kept; if no player
        // exists then, this coroutine never fires.
        Player player = Scene.Tracker.GetEntity<Player>();
        Level level = Scene as Level;

        while (true) {
            if (player != null && !level.InCutscene) {
                if (MInput.Mouse.CheckLeftButton || WeaponryAPIModule.Settings.LeftClickAlternative.Check) {
                    Audio.Play("event:/melberel_plasmagun");
                    timer = 0.2f;

                    PlasmaPellet pellet = new(new EntityData(), new Vector2(player.Position.X, player.Position.Y - 8f));

                    // Recoil subtracts the aim unit vector times 90. Aiming right (rotation 0)
                    // takes 90 px/s off the player's horizontal speed while the pellet flies right
                    // at 450 px/s.
                    player.Speed -= new Vector2((float)Math.Cos(sprite.Rotation), (float)Math.Sin(sprite.Rotation)) * 90f;
                    pellet.Speed = new Vector2((float)Math.Cos(sprite.Rotation), (float)Math.Sin(sprite.Rotation)) * 450f;

                    level.Add(pellet);

                    // Cooldown: a held button fires again only after 0.2 s has drained, about 12
                    // frames at 60 fps plus the outer yield.
                    while (timer > 0) {
                        timer -= Engine.DeltaTime;
                        yield return null;
                    }
                }
            }
            yield return null;
        }
    }

    public override void Update() {
        Vector2 mouse = Cursor.MousePosition;
        float angle = Calc.Angle(Position, new(mouse.X, mouse.Y));
        sprite.Rotation = angle;

        // Flipping the Y scale when aiming left keeps the sprite from drawing upside down.
        sprite.Scale.Y = MathF.Cos(angle) < 0 ? -1 : 1;
        
        base.Update();
    }

    public override void Render() {
        Player player = Scene.Tracker.GetEntity<Player>();

        if (Active && player != null) {
            Position = player.Position - new Vector2(0f, 6f);
            sprite.Position = Position;

            sprite.DrawOutline();
            sprite.Render();
        }
        
        base.Render();
    }
}

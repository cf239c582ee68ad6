/*
 * A weapon entity whose constructor starts two coroutines. Each coroutine reads the mouse once on
 * its first frame, may pause, then finishes and is removed. Render draws nothing.
 */
using System.Collections;
using System.Collections.Generic;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Celeste.Mod.MelbeRel;
using Microsoft.Xna.Framework;
using Monocle;
using Microsoft.Xna.Framework.Content;
using Celeste.Mod.WeaponryAPI;

namespace Celeste.Mod.MelbeRel.Entities {
    public class Boilerplate : Weapon {
        public Boilerplate(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Add(new Coroutine(LeftMouse(), true));
            Add(new Coroutine(RightMouse(), true));
        }

        /// <summary>
        /// If the left button went down on this coroutine's first frame, it waits 0.4 seconds, then
        /// one more frame, and ends.
        /// </summary>
        private IEnumerator LeftMouse() {
            if (MInput.Mouse.PressedLeftButton) {
                yield return 0.4f;
            }
            yield return null;
        }

        /// <summary>
        /// Same shape as LeftMouse, but with a 1 second pause.
        /// </summary>
        private IEnumerator RightMouse() {
            if (MInput.Mouse.PressedLeftButton) {
                yield return 1f;
            }
            yield return null;
        }

        public override void Render() {
            Player player = Scene.Tracker.GetEntity<Player>();
            if (player != null && Active) {

            }
        }
    }
}

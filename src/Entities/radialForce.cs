/*
 * A map placeholder that, once added to a scene, spawns the versioned implementation that best
 * fits its DHVersion setting at its own position, then removes itself.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Celeste.Mod.MelbeRel;

namespace Celeste.Mod.MelbeRel.Entities {
    [CustomEntity("MelbeRel/radialForce")]
    public class RadialForce : Entity {
        int version;
        EntityData parameters;
        public RadialForce(EntityData data, Vector2 offset) : base(data.Position + offset) {
            // A missing DHVersion defaults to 1; -1 is turned into a very large number in Added so
            // that it selects the newest version.
            version = data.Int("DHVersion", 1);
            parameters = data;
        }

        public override void Added(Scene scene) {
            base.Added(scene);
            Entity ent = null;
            if (version == -1) {
                version = 999999999;
            }
            Dictionary<int, Func<Entity>> versionMap = new Dictionary<int, Func<Entity>>
            {
                {1, () => new RadialForce_Ver1(parameters, Position)},
            };

            // Picks the highest key not above version: with only key 1, version 5 picks 1, while
            // version 0 finds none and only logs an error.
            int bestMatch = -1;
            foreach (int v in versionMap.Keys) {
                if (v <= version && v > bestMatch)
                    bestMatch = v;
            }

            if (bestMatch != -1) {
                ent = versionMap[bestMatch]();
                ent.Position = Position;
                scene.Add(ent);
            } else {
                Logger.Log("ERROR", $"[MelbeRel] No valid version found for MelbeRel Version {version}. RadialForce failed to spawn.");
            }

            // Runs on both paths, so the placeholder never stays in the scene.
            RemoveSelf();
        }
    }
}

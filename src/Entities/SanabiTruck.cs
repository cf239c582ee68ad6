/*
 * A placeholder that swaps itself for a versioned truck. Once added to a scene, it builds the
 * entity for the highest registered version not above DHVersion (default 1), adds it at its own
 * position and removes itself. A value of -1 selects the newest registered version. Only version 3
 * is registered, so the default of 1 logs an error and spawns nothing.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Celeste.Mod.MelbeRel.Entities
{
    [CustomEntity("MelbeRel/sanabiTruck")]
    public class SanabiTruck : Entity
    {
        private int version;
        private EntityData parameters;

        public SanabiTruck(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            version = data.Int("DHVersion", 1);
            parameters = data;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);

            Entity toAdd = null;

            if (version == -1)
                version = 999999999; // Note: each integer of DHVersion is a simple patch. Not even just the latest version may work in all occasions.

            Dictionary<int, Func<Entity>> versionWrapper = new Dictionary<int, Func<Entity>>
        {   { 3, () => new SanabiTruck_Ver3(parameters, Position) }
        };

            // Find the highest compatible version
            int chosenVersion = -1;
            foreach (int v in versionWrapper.Keys)
            {
                // For example, DHVersion 5 picks 3, while DHVersion 2 leaves chosenVersion at -1.
                if (v <= version && v > chosenVersion)
                    chosenVersion = v;
            }

            // Spawn the appropriate version
            if (chosenVersion != -1)
            {
                toAdd = versionWrapper[chosenVersion]();
                // This position already includes the room offset.
                toAdd.Position = Position;
                scene.Add(toAdd);
            }
            else
            {
                Logger.Log(LogLevel.Error, "MelbeRel", $"[MelbeRel] No valid version found for MelbeRel Version {version}. SanabiTruck failed to spawn.");
            }

            // The placeholder is removed in both branches, so it never stays in the level.
            RemoveSelf();
        }
    }
}

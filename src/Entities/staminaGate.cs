/*
 * A placeholder that replaces itself with a versioned stamina gate. DHVersion from the map
 * (default 1) picks the highest registered version not above it, and -1 picks the newest. The
 * chosen entity is added at this position before the placeholder removes itself. Only version 1 is
 * registered, so any value of 0 or below, other than -1, logs an error and spawns nothing.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;
using System;
using System.Collections.Generic;

namespace Celeste.Mod.MelbeRel.Entities
{
    [CustomEntity("MelbeRel/staminaGate")]
    public class StaminaGate : Entity
    {

        private int version;
        private EntityData parameters;

        public StaminaGate(EntityData data, Vector2 offset) : base(data.Position + offset)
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
        {
            { 1, () => new StaminaGate_Ver1(parameters, Position) }
        };

            // Find the highest compatible version
            int chosenVersion = -1;
            foreach (int v in versionWrapper.Keys)
            {
                if (v <= version && v > chosenVersion)
                    chosenVersion = v;
            }

            // Spawn the appropriate version
            if (chosenVersion != -1)
            {
                // The factory runs only here, so nothing is built when no version matches.
                toAdd = versionWrapper[chosenVersion]();
                toAdd.Position = Position;
                scene.Add(toAdd);
            }
            else
            {
                Logger.Log(LogLevel.Error, "MelbeRel", $"[MelbeRel] No valid version found for MelbeRel Version {version}. StaminaGate failed to spawn.");
            }

            // The placeholder is removed whether or not a gate was spawned.
            RemoveSelf();
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.MelbeRel;
using Celeste.Mod.WeaponryAPI;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelbeRel.Tests;

/// <summary>
/// Plays the host's part for a test, as the loader does: the engine, WeaponryAPI then MelbeRel
/// loaded from its everest.yaml, a room built from EntityData, frames stepped with input.
/// </summary>
public sealed class Game : IDisposable
{
    public readonly Celeste.Celeste Engine = new Celeste.Celeste();
    public readonly StringWriter Log = new StringWriter();
    public Level Level;

    public Game(Action<MelbeRelModuleSettings> configure = null)
    {
        Logger.Output = Log;
        Audio.Played.Clear();
        Everest.Loader.Register(typeof(WeaponryAPIModule), new EverestModuleMetadata { Name = "WeaponryAPI" });
        Everest.Loader.LoadMod(Path.Combine(AppContext.BaseDirectory, "everest.yaml"), module => configure?.Invoke((MelbeRelModuleSettings)module._Settings));
    }

    public Player Player => Level.Tracker.GetEntity<Player>();

    public static EntityData Data(string name, float x, float y, int width = 0, int height = 0, object values = null, params Vector2[] nodes)
    {
        EntityData data = new EntityData { Name = name, Position = new Vector2(x, y), Width = width, Height = height, Nodes = nodes };
        foreach (var property in values?.GetType().GetProperties() ?? [])
            data.Values[property.Name] = property.GetValue(values);
        return data;
    }

    /// <summary>Loads a 320x180 room at (0, 0) named "a-01" in area "Test/Area" with the player at spawn.</summary>
    public Level Load(Vector2 spawn, IEnumerable<EntityData> entities = null, IEnumerable<Rectangle> solids = null, IEnumerable<EntityData> triggers = null)
    {
        AreaData.Register(new AreaData { SID = "Test/Area", Name = "Test Area" });
        LevelData room = new LevelData { Name = "a-01", Spawn = spawn };
        room.Entities.AddRange(entities ?? []);
        room.Solids.AddRange(solids ?? []);
        room.Triggers.AddRange(triggers ?? []);
        Level = new Level(new Session(new AreaKey("Test/Area"), room));
        Level.LoadLevel(Player.IntroTypes.Respawn, true);
        return Level;
    }

    public void Step(int frames = 1)
    {
        for (int i = 0; i < frames; i++)
            Engine.Step();
    }

    public T Find<T>() where T : Entity => Level.Entities.FindFirst<T>();

    /// <summary>Holds a binding for one frame and lets it go on the next.</summary>
    public void Press(VirtualButton button)
    {
        button.Held = true;
        Step();
        button.Held = false;
        Step();
    }

    public void Dispose()
    {
        MInput.Mouse.LeftHeld = MInput.Mouse.RightHeld = false;
        MInput.Mouse.Position = Vector2.Zero;
        Input.Grab.Held = Input.Jump.Held = false;
        Input.MoveX.Value = Input.MoveY.Value = 0;
        Monocle.Engine.Scene = null;
        Engine.Step();
        Everest.Loader.UnloadAll();
        Logger.Output = Console.Out;
    }
}

// Start: plays the mod loader's part on the stand-ins. Loads WeaponryAPI and MelbeRel with the
// scenario's settings, builds the scenario's room, steps its frames with its input and prints what
// the jobs change at the frames it names and at the end.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.WeaponryAPI;
using Celeste.Mod.MelbeRel;
using Microsoft.Xna.Framework;
using Monocle;
using SDL2;

// Reads the JSON scenario whose path is the first argument and drives everything from it: module
// settings through Configure, the room through Rect, Vec and Data, the input for each frame, the
// frames to print and an optional exit. Logger output is captured in a StringWriter, so Print can
// show it and then empty it, and the audio list is read on from the index held in heard. Each
// frame first resets every input the loop can set, then applies each input entry whose from–to
// range holds the frame, and only then steps the engine once. The culture is made invariant first,
// so the decimals that are printed use a point on any machine.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
JsonElement scenario = JsonDocument.Parse(File.ReadAllText(args[0])).RootElement;
StringWriter log = new StringWriter();
Logger.Output = log;

// The loader's part: WeaponryAPI first, then MelbeRel from its everest.yaml; each module's
// settings are set from the scenario before its Load.
Everest.Loader.Register(typeof(WeaponryAPIModule), new EverestModuleMetadata { Name = "WeaponryAPI" }, Configure);
// LoadMod throws if any dependency named in that everest.yaml is not already in Everest.Modules,
// so every module it needs has to be registered above this line.
Everest.Loader.LoadMod(Path.Combine(AppContext.BaseDirectory, "everest.yaml"), Configure);
// Creating the engine sets Engine.Instance, which Print reads for the window and the frame time.
Celeste.Celeste engine = new Celeste.Celeste();

JsonElement area = scenario.GetProperty("area");
JsonElement room = scenario.GetProperty("room");
AreaData.Register(new AreaData { SID = area.GetProperty("sid").GetString(), Name = area.GetProperty("name").GetString() });
LevelData levelData = new LevelData
{
    Name = room.GetProperty("name").GetString(),
    Bounds = Rect(room.GetProperty("bounds")),
    Spawn = Vec(room.GetProperty("spawn")),
};
levelData.Solids.AddRange(Items(room, "solids").Select(Rect));
levelData.Entities.AddRange(Items(room, "entities").Select(Data));
levelData.Triggers.AddRange(Items(room, "triggers").Select(Data));
Level level = new Level(new Session(new AreaKey(area.GetProperty("sid").GetString()), levelData));
level.LoadLevel(Player.IntroTypes.Respawn, true);
Player player = level.Tracker.GetEntity<Player>();

// Collects the ButtonBinding objects that every loaded module's settings return now, so the loop
// can release all of them before it applies input; Binding looks these up by name.
List<ButtonBinding> bindings = Everest.Modules.SelectMany(m => m._Settings.GetType().GetProperties()
    .Where(p => p.PropertyType == typeof(ButtonBinding)).Select(p => (ButtonBinding)p.GetValue(m._Settings))).ToList();
List<int> prints = Items(scenario, "print").Select(e => e.GetInt32()).ToList();
int frames = scenario.GetProperty("frames").GetInt32();
int heard = 0;

for (int frame = 1; frame <= frames; frame++)
{
    // Inputs are reset every frame, so an entry holds a key only inside its range: from 10 to 12
    // with jump true gives jump held on frames 10, 11 and 12 and released on 13.
    MInput.Mouse.LeftHeld = MInput.Mouse.RightHeld = Input.Grab.Held = Input.Jump.Held = false;
    Input.MoveX.Value = Input.MoveY.Value = 0;
    bindings.ForEach(b => b.Held = false);
    foreach (JsonElement entry in Items(scenario, "input"))
    {
        // Both ends of the range are inclusive.
        if (frame < entry.GetProperty("from").GetInt32() || frame > entry.GetProperty("to").GetInt32())
            continue;
        foreach (JsonProperty held in entry.EnumerateObject())
        {
            switch (held.Name)
            {
                case "from": case "to": break;
                case "mouse": MInput.Mouse.Position = Vec(held.Value); break;
                case "left": MInput.Mouse.LeftHeld = held.Value.GetBoolean(); break;
                case "right": MInput.Mouse.RightHeld = held.Value.GetBoolean(); break;
                case "grab": Input.Grab.Held = held.Value.GetBoolean(); break;
                case "jump": Input.Jump.Held = held.Value.GetBoolean(); break;
                case "moveX": Input.MoveX.Value = held.Value.GetInt32(); break;
                case "moveY": Input.MoveY.Value = held.Value.GetInt32(); break;
                // Unlike the held keys, dash calls StartDash on every frame of its range, so a
                // dash of one frame needs from and to set to the same value; the value is an [x,
                // y] direction.
                case "dash": player.StartDash(Vec(held.Value)); break;
                // Any other key names a ButtonBinding property of some module's settings, matched
                // without regard to case; if none matches, First throws.
                default: Binding(held.Name).Held = held.Value.GetBoolean(); break;
            }
        }
    }
    // The step runs after the input is set, so this frame's Update already sees it.
    engine.Step();
    if (prints.Contains(frame))
        Print($"frame {frame}");
}
// Exit is optional, and the final print comes after it, so it shows the state left by the exit.
if (scenario.TryGetProperty("exit", out JsonElement exit) && exit.GetBoolean())
    level.Exit();
Print("end");

// Register runs this after the settings objects exist and before Load, so Load sees the scenario's
// values. Each key under settings that names a public property of this module's settings type is
// deserialized into that property's type. Keys that match no property are skipped, so one settings
// block can serve both modules.
void Configure(EverestModule module)
{
    if (!scenario.TryGetProperty("settings", out JsonElement settings))
        return;
    foreach (JsonProperty setting in settings.EnumerateObject())
    {
        if (module._Settings.GetType().GetProperty(setting.Name) is PropertyInfo property)
            property.SetValue(module._Settings, setting.Value.Deserialize(property.PropertyType));
    }
}

// Modules without the property give null, and OfType drops those nulls along with values of any
// other type.
ButtonBinding Binding(string name) => Everest.Modules
    .Select(m => m._Settings.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.GetValue(m._Settings))
    .OfType<ButtonBinding>().First();

void Print(string when)
{
    uint flags = SDL.SDL_GetWindowFlags(Engine.Instance.Window.Handle);
    bool borderless = (flags & (uint)SDL.SDL_WindowFlags.SDL_WINDOW_BORDERLESS) != 0;
    Console.WriteLine($"== {when}");
    Console.WriteLine($"window \"{Engine.Instance.Window.Title}\" borderless={borderless} frameTime={Engine.Instance.TargetElapsedTime.TotalMilliseconds:0.###}ms FPSOverride={MelbeRelModule.FPSOverride}");
    Console.WriteLine($"camera {V(level.Camera.Position)}");
    Console.WriteLine($"player {V(player.Position)} speed={V(player.Speed)} state={player.StateMachine.State} dashes={player.Dashes} stamina={player.Stamina:0.##} dead={player.Dead} active={player.Active}");
    foreach (Entity entity in level.Entities)
        Console.WriteLine($"  {entity.GetType().Name} {V(entity.Position)}{Fields(entity)}");
    // Prints only the events played since the previous print, then moves heard to the current
    // count.
    foreach (string played in Audio.Played.Skip(heard))
        Console.WriteLine($"  audio {played}");
    heard = Audio.Played.Count;
    // Log lines are trimmed and blank ones dropped; the buffer is then cleared, so each print
    // shows only what was logged since the last one.
    foreach (string line in log.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        Console.WriteLine($"  log {line}");
    log.GetStringBuilder().Clear();
}

// Every instance field of a plain type (number, bool, string, Vector2) an entity's own classes
// declare, public or private, below Entity.
string Fields(Entity entity)
{
    string text = "";
    // Walks from the concrete type up to Entity but stops before it; with DeclaredOnly each field
    // is listed once, under the class that declares it.
    for (Type type = entity.GetType(); type != typeof(Entity); type = type.BaseType)
    {
        foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
            object value = field.GetValue(entity);
            // Enum fields are not primitive and are skipped; strings and Vector2 are tested by
            // their value, so a string field that holds null is skipped as well.
            if (field.Name.Contains('<') || !(field.FieldType.IsPrimitive || value is string || value is Vector2))
                continue;
            // Floats and doubles show at most two decimals (1.005f prints as 1 or 1.01 depending
            // on rounding); other values use their own ToString under the invariant culture.
            text += $" {field.Name}=" + value switch { Vector2 v => V(v), float f => f.ToString("0.##"), double d => d.ToString("0.##"), _ => value };
        }
    }
    return text;
}

string V(Vector2 v) => $"({v.X:0.##}, {v.Y:0.##})";

// Expects an array whose first two items are x and y.
Vector2 Vec(JsonElement e) => new Vector2(e[0].GetSingle(), e[1].GetSingle());

// Expects an array of x, y, width and height, in the order of the Rectangle constructor.
Rectangle Rect(JsonElement e) => new Rectangle(e[0].GetInt32(), e[1].GetInt32(), e[2].GetInt32(), e[3].GetInt32());

// A missing property gives an empty sequence, so print, input, solids, entities, triggers and
// nodes can all be left out; a property that is present but not an array throws.
IEnumerable<JsonElement> Items(JsonElement e, string name)
    => e.TryGetProperty(name, out JsonElement list) ? list.EnumerateArray() : Enumerable.Empty<JsonElement>();

EntityData Data(JsonElement e)
{
    // Width and height default to 0 when they are absent.
    EntityData data = new EntityData
    {
        Name = e.GetProperty("name").GetString(),
        Position = new Vector2(e.GetProperty("x").GetSingle(), e.GetProperty("y").GetSingle()),
        Width = e.TryGetProperty("width", out JsonElement width) ? width.GetInt32() : 0,
        Height = e.TryGetProperty("height", out JsonElement height) ? height.GetInt32() : 0,
        Nodes = Items(e, "nodes").Select(Vec).ToArray(),
    };
    if (e.TryGetProperty("attributes", out JsonElement attributes))
    {
        foreach (JsonProperty attribute in attributes.EnumerateObject())
        {
            // Numbers are stored as double, so the EntityData getters convert from double; arrays,
            // objects and null are stored as the text that JsonElement.ToString gives.
            data.Values[attribute.Name] = attribute.Value.ValueKind switch
            {
                JsonValueKind.String => attribute.Value.GetString(),
                JsonValueKind.Number => attribute.Value.GetDouble(),
                JsonValueKind.True or JsonValueKind.False => attribute.Value.GetBoolean(),
                _ => attribute.Value.ToString(),
            };
        }
    }
    return data;
}

// Stand-in for the game's level: a Scene with bounds, camera, session, particle systems (which
// count what is emitted), backdrops and bloom. LoadLevel builds the room from its EntityData the
// way the mod loader does and fires Everest's OnLoadLevel; Exit fires OnExit.
using System;
using System.Collections.Generic;
using System.Linq;
using Celeste.Mod;
using Monocle;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Celeste
{
    /// <summary>One room: its name and bounds, solid tiles as rectangles, entities, triggers, spawn.</summary>
    public class LevelData
    {
        public string Name = "a-00";
        public Rectangle Bounds = new Rectangle(0, 0, 320, 180);
        public List<Rectangle> Solids = new List<Rectangle>();
        public List<EntityData> Entities = new List<EntityData>();
        public List<EntityData> Triggers = new List<EntityData>();
        public Vector2 Spawn;
    }

    public class AreaKey
    {
        public string SID;

        public AreaKey(string sid) => SID = sid;

        public string GetSID() => SID;
    }

    public class Session
    {
        public AreaKey Area;
        public string Level;
        public LevelData LevelData;
        public float BloomBaseAdd;

        public Session(AreaKey area, LevelData levelData)
        {
            Area = area;
            LevelData = levelData;
            Level = levelData.Name;
        }
    }

    public class AreaData
    {
        private static readonly Dictionary<string, AreaData> areas = new Dictionary<string, AreaData>();

        public string SID;
        public string Name;
        public float BloomBase;

        /// <summary>Host call: makes the area known by its SID.</summary>
        public static void Register(AreaData area) => areas[area.SID] = area;

        public static AreaData Get(Session session) => areas.TryGetValue(session.Area.SID, out AreaData area) ? area : new AreaData { SID = session.Area.SID, Name = session.Area.SID };

        /// <summary>
        /// A scene that is not a Level throws here, with an invalid cast, or with a null reference
        /// for null, where the game's AreaData.Get returns null.
        /// </summary>
        public static AreaData Get(Scene scene) => Get(((Level)scene).Session);
    }

    public static class Dialog
    {
        public static readonly Dictionary<string, string> Language = new Dictionary<string, string>();

        public static string Get(string name) => Language.TryGetValue(name, out string text) ? text : name;
    }

    public class Camera
    {
        public Vector2 Position;
        public Viewport Viewport;

        public Camera(int width, int height)
        {
            Viewport = new Viewport(0, 0, width, height);
        }
    }

    public class ParticleSystem
    {
        public int Emitted;

        public void Emit(ParticleType type, Vector2 position) => Emitted++;

        public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange) => Emitted += amount;

        public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange, float direction) => Emitted += amount;
    }

    public class ParticleType
    {
        public enum FadeModes { None, Linear, Late, InAndOut }

        public Color Color = Color.White;
        public Color Color2 = Color.White;
        public float Size = 1f;
        public float SizeRange;
        public float LifeMin;
        public float LifeMax;
        public float SpeedMin;
        public float SpeedMax;
        public float Direction;
        public float DirectionRange;
        public FadeModes FadeMode;
        public Vector2 Acceleration;

        public ParticleType() { }

        public ParticleType(ParticleType copy)
        {
            Color = copy.Color;
            Color2 = copy.Color2;
            Size = copy.Size;
            SizeRange = copy.SizeRange;
            LifeMin = copy.LifeMin;
            LifeMax = copy.LifeMax;
            SpeedMin = copy.SpeedMin;
            SpeedMax = copy.SpeedMax;
            Direction = copy.Direction;
            DirectionRange = copy.DirectionRange;
            FadeMode = copy.FadeMode;
            Acceleration = copy.Acceleration;
        }
    }

    public static class ParticleTypes
    {
        public static ParticleType Dust = new ParticleType { LifeMin = 0.4f, LifeMax = 0.8f, SpeedMin = 10f, SpeedMax = 20f };
    }

    public class Backdrop
    {
        public HashSet<string> Tags = new HashSet<string>();
        public bool ForceVisible;
        public float FadeAlphaMultiplier = 1f;
    }

    public class BackdropRenderer
    {
        public List<Backdrop> Backdrops = new List<Backdrop>();

        public IEnumerable<T> GetEach<T>(string tag) where T : Backdrop => Backdrops.OfType<T>().Where(b => b.Tags.Contains(tag));
    }

    public class BloomRenderer
    {
        public float Base;
    }

    public class HiresSnow { }

    public class HudRenderer { }

    public class LevelExit : Scene
    {
        public enum Mode { SaveAndQuit, GiveUp, Restart, GoldenBerryRestart, Completed, CompletedInterlude }

        public LevelExit(Mode mode, Session session) { }
    }

    public static class Tags
    {
        public static readonly BitTag Persistent = new BitTag("persistent");
        public static readonly BitTag TransitionUpdate = new BitTag("transition_update");
    }

    public class Level : Scene
    {
        public Session Session;
        public Camera Camera = new Camera(320, 180);
        public bool InCutscene;
        public bool Transitioning;
        public ParticleSystem Particles = new ParticleSystem();
        public ParticleSystem ParticlesBG = new ParticleSystem();
        public ParticleSystem ParticlesFG = new ParticleSystem();
        public BackdropRenderer Background = new BackdropRenderer();
        public BloomRenderer Bloom = new BloomRenderer();

        public Level(Session session)
        {
            Session = session;
        }

        public Rectangle Bounds => Session.LevelData.Bounds;

        /// <summary>
        /// Makes this the engine's scene and builds the room: solid tiles, then each entity and
        /// trigger from its EntityData (the mod's by [CustomEntity] id, the game's own by class
        /// name), offset by the room's position; then the player at the spawn, then OnLoadLevel.
        /// </summary>
        public void LoadLevel(Player.IntroTypes playerIntro, bool isFromLoader = false)
        {
            Engine.Scene = this;
            LevelData room = Session.LevelData;
            Vector2 offset = new Vector2(room.Bounds.Left, room.Bounds.Top);
            Camera.Position = offset;
            foreach (Rectangle solid in room.Solids)
                Add(new Solid(new Vector2(solid.X, solid.Y) + offset, solid.Width, solid.Height, true));
            foreach (EntityData data in room.Entities.Concat(room.Triggers))
            {
                data.Level = room;
                Entity entity = Everest.Loader.CreateEntity(data, offset);
                if (entity == null)
                    Logger.Log(LogLevel.Warn, "LevelLoader", $"Failed loading entity {data.Name}. Room: {room.Name}");
                else
                    Add(entity);
            }
            Entities.UpdateLists();
            Add(new Player(room.Spawn + offset));
            Entities.UpdateLists();
            Everest.Events.Level.LoadLevel(this, playerIntro, isFromLoader);
            Entities.UpdateLists();
        }

        /// <summary>Leaves the level for the menus: the engine's scene becomes a LevelExit.</summary>
        public void Exit(LevelExit.Mode mode = LevelExit.Mode.SaveAndQuit)
        {
            LevelExit exit = new LevelExit(mode, Session);
            Everest.Events.Level.Exit(this, exit, mode, Session, null);
            Engine.Scene = exit;
        }
    }
}

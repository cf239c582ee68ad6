// Stand-in for the engine's and the game's graphics (Monocle.Draw, Image, Sprite, MTexture,
// Calc; Celeste.GFX). The sprite bank reads each loaded mod's Graphics/Sprites.xml (and a short
// list of the game's own sprite ids); an unknown id, or playing an animation a sprite does not
// define, throws. Textures are blank and drawing draws nothing: the renderer is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle
{
    public class MTexture
    {
        public string AtlasPath;

        public MTexture(string path) => AtlasPath = path;
    }

    public class Atlas
    {
        public MTexture this[string path] => new MTexture(path);
    }

    public class GraphicsComponent : Component
    {
        public Vector2 Position;
        public Vector2 Origin;
        public Vector2 Scale = Vector2.One;
        public float Rotation;
        public Color Color = Color.White;
        public bool FlipX;

        public GraphicsComponent(bool active) : base(active, true) { }

        /// <summary>The position in the level: the entity's position plus this one's.</summary>
        public Vector2 RenderPosition
        {
            get => (Entity?.Position ?? Vector2.Zero) + Position;
            set => Position = value - (Entity?.Position ?? Vector2.Zero);
        }

        public void DrawOutline(int offset = 1) { }

        public void DrawOutline(Color color, int offset = 1) { }
    }

    public class Image : GraphicsComponent
    {
        public MTexture Texture;

        public Image(MTexture texture) : base(false) => Texture = texture;

        protected Image(bool active) : base(active) { }

        public Image CenterOrigin()
        {
            // Sets the origin to zero, where the engine's Image puts it at half the texture's
            // width and height; textures here have no size.
            Origin = Vector2.Zero;
            return this;
        }
    }

    public class Sprite : Image
    {
        public readonly string SpriteID;
        public readonly HashSet<string> Animations;
        public string CurrentAnimationID { get; private set; } = "";

        internal Sprite(string id) : base(true)
        {
            SpriteID = id;
            Animations = global::Celeste.SpriteBank.AnimationsOf(id, out string start);
            if (start != null)
                Play(start);
        }

        public void Play(string id, bool restart = false, bool randomizeFrame = false)
        {
            if (!Animations.Contains(id))
                throw new Exception($"No Animation defined for ID: {id} in sprite {SpriteID}");
            // randomizeFrame is ignored, whereas the engine's Play starts on a random frame when
            // it is true.
            CurrentAnimationID = id;
        }
    }

    public static class Draw
    {
        public static void Line(Vector2 start, Vector2 end, Color color) { }

        public static void Line(Vector2 start, Vector2 end, Color color, float thickness) { }

        public static void Rect(float x, float y, float width, float height, Color color) { }

        public static void Rect(Collider collider, Color color) { }

        public static void Circle(Vector2 position, float radius, Color color, float thickness, int resolution) { }
    }

    public static class Calc
    {
        public static Random Random = new Random();

        public static float NextFloat(this Random random, float max) => (float)random.NextDouble() * max;

        public static float Angle(Vector2 from, Vector2 to) => (float)Math.Atan2(to.Y - from.Y, to.X - from.X);

        public static float Angle(this Vector2 vector) => (float)Math.Atan2(vector.Y, vector.X);

        public static Vector2 AngleToVector(float angle, float length) => new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * length;

        public static Vector2 SafeNormalize(this Vector2 vector) => vector == Vector2.Zero ? Vector2.Zero : Vector2.Normalize(vector);

        public static Vector2 Floor(this Vector2 vector) => new Vector2((float)Math.Floor(vector.X), (float)Math.Floor(vector.Y));

        public static float ToRad(float degrees) => MathHelper.ToRadians(degrees);

        public static Vector2 Approach(Vector2 value, Vector2 target, float maxMove)
        {
            if (maxMove == 0f || value == target)
                return value;
            Vector2 difference = target - value;
            if (difference.Length() < maxMove)
                return target;
            return value + Vector2.Normalize(difference) * maxMove;
        }

        public static Color HexToColor(string hex)
        {
            hex = hex.TrimStart('#');
            return new Color(Convert.ToByte(hex.Substring(0, 2), 16), Convert.ToByte(hex.Substring(2, 2), 16), Convert.ToByte(hex.Substring(4, 2), 16));
        }
    }
}

namespace Celeste
{
    using Monocle;

    public static class GFX
    {
        public static Atlas Game = new Atlas();
        public static SpriteBank SpriteBank = new SpriteBank();
        public static Effect FxDistort;
    }

    public class SpriteBank
    {
        /// <summary>Sprite ids the game itself holds, with their animations.</summary>
        private static readonly Dictionary<string, string[]> gameSprites = new Dictionary<string, string[]>
        {
            ["player"] = new[] { "idle", "walk", "dash", "held" },
        };

        public Sprite Create(string id) => new Sprite(id);

        internal static HashSet<string> AnimationsOf(string id, out string start)
        {
            start = null;
            if (gameSprites.TryGetValue(id, out string[] own))
                return new HashSet<string>(own);
            foreach (EverestModule module in Everest.Modules)
            {
                string file = module.Metadata.PathDirectory == null ? null : Path.Combine(module.Metadata.PathDirectory, "Graphics", "Sprites.xml");
                if (file == null || !File.Exists(file))
                    continue;
                XElement sprite = XDocument.Load(file).Root.Element(id);
                if (sprite == null)
                    continue;
                start = (string)sprite.Attribute("start");
                return new HashSet<string>(sprite.Elements().Where(e => e.Name == "Anim" || e.Name == "Loop").Select(e => (string)e.Attribute("id")));
            }
            throw new Exception($"Missing sprite: {id}");
        }
    }
}

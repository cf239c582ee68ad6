// Stand-in for the game's engine loop (Monocle.Engine), the game class (Celeste.Celeste) and the
// generated hook namespace On.Celeste. A frame is stepped by the host with Celeste.Step().
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using SDL2;

namespace Monocle
{
    public class Engine
    {
        public static Engine Instance { get; private set; }
        public static Scene Scene { get; set; }
        public static float RawDeltaTime { get; private set; }
        public static float DeltaTime { get; private set; }
        public static float TimeRate = 1f;
        public static float FreezeTimer;

        /// <summary>
        /// IsFixedTimeStep is never read here, and each frame advances by TargetElapsedTime; in
        /// FNA, setting it to false makes frame time follow the real clock.
        /// </summary>
        public bool IsFixedTimeStep = true;
        public TimeSpan TargetElapsedTime = TimeSpan.FromSeconds(1.0 / 60);
        public EngineWindow Window { get; }

        private TimeSpan totalTime;

        public Engine()
        {
            Instance?.Window.Close();
            Window = new EngineWindow("Celeste");
            Instance = this;
            Scene = null;
            FreezeTimer = 0f;
            TimeRate = 1f;
        }

        /// <summary>Host call: runs one frame, the game's Update then its Draw.</summary>
        public void Step()
        {
            totalTime += TargetElapsedTime;
            GameTime gameTime = new GameTime(totalTime, TargetElapsedTime);
            Update(gameTime);
            Draw(gameTime);
        }

        /// <summary>Renders the scene's entities; what they draw goes nowhere.</summary>
        protected virtual void Draw(GameTime gameTime) => Scene?.Entities.Render();

        protected virtual void Update(GameTime gameTime)
        {
            RawDeltaTime = (float)TargetElapsedTime.TotalSeconds;
            DeltaTime = RawDeltaTime * TimeRate;
            if (Scene != null)
            {
                foreach (Entity entity in Scene.Entities)
                {
                    foreach (Component component in entity.Components)
                    {
                        if (component is global::Celeste.Mod.Entities.TimeRateModifier modifier && modifier.Enabled)
                            DeltaTime *= modifier.Multiplier;
                    }
                }
            }

            if (FreezeTimer > 0f)
            {
                FreezeTimer = Math.Max(FreezeTimer - RawDeltaTime, 0f);
            }
            else if (Scene != null)
            {
                Scene.BeforeUpdate();
                Scene.Update();
                Scene.AfterUpdate();
            }
            MInput.EndFrame();
        }
    }

    /// <summary>The game window: a real SDL window when a display is there, else handle zero.</summary>
    public class EngineWindow
    {
        private string title = "";

        static EngineWindow()
        {
            NativeLibrary.SetDllImportResolver(typeof(SDL).Assembly, (name, assembly, path) =>
                name == "SDL2" ? NativeLibrary.Load("libSDL2-2.0.so.0") : IntPtr.Zero);
        }

        public EngineWindow(string title)
        {
            if (SDL.SDL_Init(SDL.SDL_INIT_VIDEO) == 0)
            {
                Handle = SDL.SDL_CreateWindow(title, SDL.SDL_WINDOWPOS_UNDEFINED, SDL.SDL_WINDOWPOS_UNDEFINED, 320, 180, SDL.SDL_WindowFlags.SDL_WINDOW_SHOWN);
            }
            Title = title;
        }

        public IntPtr Handle { get; private set; }

        public string Title
        {
            get => Handle != IntPtr.Zero ? SDL.SDL_GetWindowTitle(Handle) : title;
            set
            {
                title = value;
                if (Handle != IntPtr.Zero)
                    SDL.SDL_SetWindowTitle(Handle, value);
            }
        }

        internal void Close()
        {
            if (Handle != IntPtr.Zero)
                SDL.SDL_DestroyWindow(Handle);
            Handle = IntPtr.Zero;
        }
    }
}

namespace Celeste
{
    using Monocle;

    public class Celeste : Engine
    {
        public static void Freeze(float time)
        {
            if (FreezeTimer < time)
                FreezeTimer = time;
        }

        protected override void Update(GameTime gameTime)
        {
            global::On.Celeste.Celeste.Run((self, time) => self.UpdateCore(time), this, gameTime);
        }

        private void UpdateCore(GameTime gameTime) => base.Update(gameTime);
    }
}

namespace On.Celeste
{
    /// <summary>Hook chain for Celeste.Update: the last hook added runs first and calls orig.</summary>
    public static class Celeste
    {
        public delegate void orig_Update(global::Celeste.Celeste self, GameTime gameTime);
        public delegate void hook_Update(orig_Update orig, global::Celeste.Celeste self, GameTime gameTime);

        private static readonly List<hook_Update> updateHooks = new List<hook_Update>();

        public static event hook_Update Update
        {
            add => updateHooks.Add(value);
            remove => updateHooks.Remove(value);
        }

        internal static void Run(orig_Update core, global::Celeste.Celeste self, GameTime gameTime)
        {
            orig_Update chain = core;
            foreach (hook_Update hook in updateHooks.ToArray())
            {
                orig_Update inner = chain;
                chain = (s, t) => hook(inner, s, t);
            }
            chain(self, gameTime);
        }
    }
}

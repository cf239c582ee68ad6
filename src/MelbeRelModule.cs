/*
 * Everest module entry point. The constructor stores the single instance that the static Settings,
 * Session and SaveData accessors read through, and Load registers three weapons and subscribes to
 * level load and exit. Entering a level refreshes weapon previews, may add a spectator entity, and
 * applies the level framerate, window title and border state from settings. Leaving a level
 * applies the menu framerate and a menu title. The update hook only forwards to the game.
 */
using System;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Celeste.Mod.WeaponryAPI;
using Celeste.Mod.MelbeRel.Entities;
using Celeste.Mod.MelbeRel.Triggers;
using System.Linq.Expressions;
using System.Data.SqlTypes;
using Microsoft.Xna.Framework.Input;
using System.IO;
using Monocle;
using Microsoft.Xna.Framework.Graphics;
using System.IO.Compression;
using SDL2;


namespace Celeste.Mod.MelbeRel
{
    public class MelbeRelModule : EverestModule
    {
        public static MelbeRelModule Instance { get; private set; }

        public override Type SettingsType => typeof(MelbeRelModuleSettings);
        /// <summary>
        /// Casts the base settings object to this module's type, so it is valid only after the
        /// constructor has set Instance.
        /// </summary>
        public static MelbeRelModuleSettings Settings => (MelbeRelModuleSettings)Instance._Settings;

        public override Type SessionType => typeof(MelbeRelModuleSession);
        public static MelbeRelModuleSession Session => (MelbeRelModuleSession)Instance._Session;

        public override Type SaveDataType => typeof(MelbeRelModuleSaveData);
        public static MelbeRelModuleSaveData SaveData => (MelbeRelModuleSaveData)Instance._SaveData;

        public static bool FPSOverride = false;
        public Level gamelevel;
        public bool isMenu = false;

        private bool grappleEverywhereOld = false;

        public MelbeRelModule()
        {
            // Must run before any static accessor is read, since they all dereference Instance.
            Instance = this;

            Logger.SetLogLevel(nameof(MelbeRelModule), LogLevel.Verbose);
        }

        static public WeaponWrapper grapple;
        static public WeaponWrapper plasmagun;
        static public WeaponWrapper spear;

        private void Celeste_Update(On.Celeste.Celeste.orig_Update orig, Celeste self, GameTime gameTime)
        {
            orig(self, gameTime);
        }

        public override void Load()
        {
            isMenu = true;
            // Each weapon is created under an id string. The grapple gets a list of entity types
            // it may lock onto, each with a vector offset, and the plasma gun only locks onto
            // Enemy.
            grapple = WeaponRegistry.New<GrappleHook>("dh_grapple");
            grapple.RegisterLockon(typeof(FinalBoss), new Vector2(0f, -7f));
            grapple.RegisterLockon(typeof(FlyFeather), Vector2.Zero);
            grapple.RegisterLockon(typeof(Bumper), Vector2.Zero);
            grapple.RegisterLockon(typeof(Booster), Vector2.Zero);
            grapple.RegisterLockon(typeof(BadelineBoost), new Vector2(0f, 5f));
            grapple.RegisterLockon(typeof(FlingBird), Vector2.Zero);
            grapple.RegisterLockon(typeof(TheoCrystal), new Vector2(0f, -10f));
            grapple.RegisterLockon(typeof(Seeker), Vector2.Zero);
            grapple.RegisterLockon(typeof(Snowball), Vector2.Zero);
            grapple.RegisterLockon(typeof(Puffer), Vector2.Zero);
            grapple.RegisterLockon(typeof(GrappleHookPoint), Vector2.Zero);
            grapple.RegisterLockon(typeof(FireBall), Vector2.Zero);
            grapple.RegisterLockon(typeof(WarpHook), Vector2.Zero);
            grapple.RegisterLockon(typeof(Enemy), Vector2.Zero);
            plasmagun = WeaponRegistry.New<PlasmaGun>("dh_plasmagun");
            plasmagun.RegisterLockon(typeof(Enemy), Vector2.Zero);
            spear = WeaponRegistry.New<Spear>("dh_spear");
            // Unload removes exactly these three subscriptions.
            Everest.Events.Level.OnLoadLevel += OnLoadLevel;
            Everest.Events.Level.OnExit += OnExitLevel;
            On.Celeste.Celeste.Update += Celeste_Update;
        }

        public override void Unload()
        {
            Everest.Events.Level.OnLoadLevel -= OnLoadLevel;
            Everest.Events.Level.OnExit -= OnExitLevel;
            On.Celeste.Celeste.Update -= Celeste_Update;
        }

        private void OnLoadLevel(Level level, Player.IntroTypes playerIntro, bool isFromLoader)
        {
            isMenu = false;

            gamelevel = level;
            // Preview sprites are created anew on every level load and replace the previous ones.
            grapple.weaponPreview = GFX.SpriteBank.Create("dh_grapple_preview");
            plasmagun.weaponPreview = GFX.SpriteBank.Create("dh_plasma_preview");
            spear.weaponPreview = GFX.SpriteBank.Create("dh_spear_preview");
            FPSOverride = false;

            // The spectator entity is built from an EntityData holding only a zero position, and
            // it is added at the origin.
            if (Settings.EnableSpectator)
            {
                EntityData entityData = new EntityData
                {
                    Position = Vector2.Zero
                };
                GranularTeleport entity = new GranularTeleport(entityData, Vector2.Zero);
                level.Add(entity);
            }
            // Both branches force a fixed timestep and differ only in tick length. Example:
            // LevelFPS 120 gives a target of 1/120 s, about 8.3 ms per update, while the other
            // branch always uses 1/60 s.
            if (Settings.UnlockFPS)
            {
                Engine.Instance.IsFixedTimeStep = true;
                Engine.Instance.TargetElapsedTime = TimeSpan.FromSeconds(1.0 / Settings.LevelFPS);
            }
            else
            {
                Engine.Instance.IsFixedTimeStep = true;
                Engine.Instance.TargetElapsedTime = TimeSpan.FromSeconds(1.0 / 60);
            }

            // With TitleStatus on, the title reads like "Everest | Playing: <area name> (<room
            // name>)". With it off, only the configured title plus a trailing space remains.
            Engine.Instance.Window.Title = $"{Settings.WindowTitle} {(Settings.TitleStatus ? $"| Playing: {Dialog.Get(AreaData.Get(gamelevel.Session).Name)} ({gamelevel.Session.Level})" : "")}";

            // Equality here means the window disagrees with the setting (decorations wanted but
            // the window is borderless, or the reverse), so only then is the border flipped.
            if (Settings.WindowDecorations == WindowUtil.IsBorderless())
            {
                WindowUtil.SetBorderless(!Settings.WindowDecorations);
            }
        }

        private void OnExitLevel(Level level, LevelExit exit, LevelExit.Mode mode, Session session, HiresSnow snow)
        {
            isMenu = true;
            FPSOverride = false;
            // Same scheme as on level load but using MenuFPS; the default 180 gives about 5.6 ms
            // per update.
            if (Settings.UnlockFPS)
            {
                Engine.Instance.IsFixedTimeStep = true;
                Engine.Instance.TargetElapsedTime = TimeSpan.FromSeconds(1.0 / Settings.MenuFPS);
            }
            else
            {
                Engine.Instance.IsFixedTimeStep = true;
                Engine.Instance.TargetElapsedTime = TimeSpan.FromSeconds(1.0 / 60);
            }
            Engine.Instance.Window.Title = $"{Settings.WindowTitle} {(Settings.TitleStatus ? "| In Menus" : "")}";

            if (Settings.WindowDecorations == WindowUtil.IsBorderless())
            {
                WindowUtil.SetBorderless(!Settings.WindowDecorations);
            }
        }

        private void OnRenderGui(HudRenderer renderer)
        {

        }

        public static class WindowUtil
        {

            /// <summary>
            /// Reads the SDL window flags and tests the borderless bit.
            /// </summary>
            public static bool IsBorderless()
            {
                IntPtr windowHandle = Engine.Instance.Window.Handle;
                uint flags = SDL.SDL_GetWindowFlags(windowHandle);

                return (flags & (uint)SDL.SDL_WindowFlags.SDL_WINDOW_BORDERLESS) != 0;
            }

            public static void SetBorderless(bool borderless)
            {
                IntPtr windowHandle = Engine.Instance.Window.Handle;
                // SDL's call takes "bordered", so the requested borderless value is inverted.
                SDL.SDL_SetWindowBordered(windowHandle, borderless ? SDL.SDL_bool.SDL_FALSE : SDL.SDL_bool.SDL_TRUE);
            }

        }
    };


    internal class RenderHiResShader
    {

        public RenderHiResShader()
        {
        }
    }
}

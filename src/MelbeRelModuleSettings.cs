using Monocle;
using Celeste;
using Celeste.Mod;
using Microsoft.Xna.Framework.Input;

namespace Celeste.Mod.MelbeRel;

// Settings in this class will automatically be used in the in-game MelbeRel settings menu.
public class MelbeRelModuleSettings : EverestModuleSettings
{
    // Define custom keybinds
    [DefaultButtonBinding(Buttons.Start, Keys.RightAlt)]
    public ButtonBinding Spectator { get; set; }



    // Some useful settings for test things
    public bool UnlockFPS {get; set;} = true;

    /// <summary>
    /// Lowest allowed value is 10, which gives a 100 ms frame time in levels.
    /// </summary>
    [SettingRange(10, 500)]
    public int LevelFPS {get; set;} = 60;

    /// <summary>
    /// Menus have a higher floor of 30 fps than levels.
    /// </summary>
    [SettingRange(30, 500)]
    public int MenuFPS {get; set;} = 180;

    public string WindowTitle {get; set;} = "Everest";

    public bool TitleStatus {get; set;} = false;

    /// <summary>
    /// True means the window keeps its borders; the module compares this against SDL's borderless
    /// flag.
    /// </summary>
    public bool WindowDecorations {get; set;} = true;

    // Grapple Hook
    public bool GrappleUseToggle {get; set;} = false;
    /// <summary>
    /// When true, each loaded level gets a GranularTeleport entity added at the origin.
    /// </summary>
    public bool EnableSpectator {get; set;} = false;

    public bool SpectatorCameraBounds {get; set;} = true;

}

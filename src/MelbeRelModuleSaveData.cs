/*
 * Empty per-save data type that the module registers with Everest.
 */
using Monocle;
using Celeste.Mod;
using Celeste;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.MelbeRel;

public class MelbeRelModuleSaveData : EverestModuleSaveData
{
}

/*
 * Empty per-session data type that the module registers with Everest.
 */
using Monocle;
using Celeste;
using Celeste.Mod;

namespace Celeste.Mod.MelbeRel;

public class MelbeRelModuleSession : EverestModuleSession
{
}

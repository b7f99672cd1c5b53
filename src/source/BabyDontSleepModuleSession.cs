/*
 * Empty per-session state class registered for the module.
 */
namespace Celeste.Mod.BabyDontSleep;

public class BabyDontSleepModuleSession : EverestModuleSession
{
}

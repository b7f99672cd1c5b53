/*
 * Empty settings class registered for the module.
 */
namespace Celeste.Mod.BabyDontSleep;

public class BabyDontSleepModuleSettings : EverestModuleSettings
{
}

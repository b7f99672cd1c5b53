/*
 * Empty save-data class registered for the module.
 */
namespace Celeste.Mod.BabyDontSleep;

public class BabyDontSleepModuleSaveData : EverestModuleSaveData
{
}

// Stand-in for Everest, the mod loader: only what BabyDontSleep calls. Not the real Everest.
namespace Celeste.Mod;

public abstract class EverestModule { public abstract void Load(); public abstract void Unload(); }
public class EverestModuleSettings { }
public class EverestModuleSaveData { }
public class EverestModuleSession { }
public enum LogLevel { Verbose }
public static class Logger
{
    public static readonly Dictionary<string, LogLevel> Levels = new();
    public static void SetLogLevel(string tag, LogLevel level) => Levels[tag] = level;
}

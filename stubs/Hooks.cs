// Stand-in for MonoMod's generated hooks (MMHOOK_Celeste): each event keeps its hook, which gets the game's method as orig.
using System.Collections;

namespace On.Celeste;

public static class LevelLoader
{
    public delegate void orig_StartLevel(global::Celeste.LevelLoader self);
    public delegate void hook_StartLevel(orig_StartLevel orig, global::Celeste.LevelLoader self);
    public static event hook_StartLevel StartLevel;
    internal static void RunStartLevel(orig_StartLevel orig, global::Celeste.LevelLoader self) => (StartLevel ?? ((o, s) => o(s)))(orig, self);
}

public static class Player
{
    public delegate void orig_DashBegin(global::Celeste.Player self);
    public delegate void hook_DashBegin(orig_DashBegin orig, global::Celeste.Player self);
    public static event hook_DashBegin DashBegin;
    internal static void RunDashBegin(orig_DashBegin orig, global::Celeste.Player self) => (DashBegin ?? ((o, s) => o(s)))(orig, self);
    public delegate IEnumerator orig_DashCoroutine(global::Celeste.Player self);
    public delegate IEnumerator hook_DashCoroutine(orig_DashCoroutine orig, global::Celeste.Player self);
    public static event hook_DashCoroutine DashCoroutine;
    /// <summary>
    /// When several hooks subscribe to one event here, each gets the game's method as orig and only
    /// the last result counts, unlike MonoMod, which chains them.
    /// </summary>
    internal static IEnumerator RunDashCoroutine(orig_DashCoroutine orig, global::Celeste.Player self) => (DashCoroutine ?? ((o, s) => o(s)))(orig, self);
    public delegate int orig_NormalUpdate(global::Celeste.Player self);
    public delegate int hook_NormalUpdate(orig_NormalUpdate orig, global::Celeste.Player self);
    public static event hook_NormalUpdate NormalUpdate;
    internal static int RunNormalUpdate(orig_NormalUpdate orig, global::Celeste.Player self) => (NormalUpdate ?? ((o, s) => o(s)))(orig, self);
}

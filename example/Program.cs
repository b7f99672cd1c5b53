// Does Everest's and the game's part: loads the mod, starts a level on a map and runs the player through one dash.
using System;
using System.Collections;
using Celeste;
using Celeste.Mod.BabyDontSleep;
using Microsoft.Xna.Framework;
using Monocle;

var module = new BabyDontSleepModule();
module.Load();
var loader = new LevelLoader(new Session(args[0]));
loader.StartLevel();
// args[0] names the map; args[1] and args[2] give the starting speed's X and Y.
var player = new Player(Vector2.Zero) { Speed = new Vector2(float.Parse(args[1]), float.Parse(args[2])) };
loader.Level.Add(player);

player.StateMachine.State = Player.StDash;
player.DashBegin();
Print(nameof(Player.DashBegin));
Run(player.DashCoroutine());
Print(nameof(Player.DashCoroutine));
player.StateMachine.State = player.NormalUpdate();
Print(nameof(Player.NormalUpdate));
module.Unload();

void Print(string step) => Console.WriteLine($"{step}: state {player.StateMachine.State}, speed {player.Speed}, freeze {Engine.FreezeTimer}");

static void Run(IEnumerator routine)
{
    // Runs the routine to its end in one go, running any routine handed over in a SwapImmediately
    // before going on.
    while (routine.MoveNext())
    {
        if (routine.Current is SwapImmediately swap)
        {
            Run(swap.Inner);
        }
    }
}

/*
 * Exercises BabyDontSleepModule against the stubbed game: xUnit builds a fresh instance per test,
 * whose constructor loads the module, and Dispose unloads it and resets the static engine, input
 * and save fields the stubs share, which is also why test parallelization is turned off. Start
 * makes a session for a map name, starts the level through the hooked StartLevel, then adds a
 * player at the origin and any extra entities to that level. Tests call the hooked DashBegin,
 * DashCoroutine and NormalUpdate and check speeds, states and side effects; when the map is not
 * the mod's or the module is unloaded, the stub game's plain methods decide the results.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Celeste.Mod.BabyDontSleep.Tests;

public class ModuleTests : IDisposable
{
    private const string Map = "Someone/BabyDontSleep";
    private readonly BabyDontSleepModule module = new();

    public ModuleTests() => module.Load();

    public void Dispose()
    {
        module.Unload();
        Engine.FreezeTimer = 0f;
        Engine.DashAssistFreeze = false;
        SaveData.Instance = new SaveData();
        Input.Jump = new VirtualButton();
        Input.MoveY = new VirtualIntegerAxis();
        Input.GrabCheck = false;
        Input.Rumbles = 0;
    }

    private static Player Start(string map, Vector2 speed = default, params Entity[] entities)
    {
        var loader = new LevelLoader(new Session(map));
        loader.StartLevel();
        var player = new Player(Vector2.Zero) { Speed = speed };
        loader.Level.Add(player);
        Array.ForEach(entities, loader.Level.Add);
        return player;
    }

    /// <summary>
    /// Sits 9 px to the side: the player's 8 px box centred at X 0 misses it, since |0 - 9| * 2 =
    /// 18 is not under 8 + 8, while a check 3 px over, as WallJumpCheck makes, hits with 12 &lt;
    /// 16.
    /// </summary>
    private static Solid Wall(int dir) => new(new Vector2(9 * dir, 0), 8, 20);

    /// <summary>
    /// Drives a coroutine to its end, running any SwapImmediately it yields at once as a nested
    /// routine.
    /// </summary>
    private static void Run(IEnumerator routine)
    {
        while (routine.MoveNext())
        {
            if (routine.Current is SwapImmediately swap)
            {
                Run(swap.Inner);
            }
        }
    }

    [Fact]
    public void UnloadHandsTheHooksBackToTheGame()
    {
        var player = Start(Map, new Vector2(100, 0));
        module.Unload();
        player.DashBegin();
        // 0.05 is the stub DashBegin's freeze, so the game's own method ran after Unload.
        Assert.Equal(0.05f, Engine.FreezeTimer);
        player.NormalUpdate();
        // 15 is 900 gravity times a DeltaTime of 1/60, the stub NormalUpdate's only effect.
        Assert.Equal(15f, player.Speed.Y, 3);
    }

    [Fact]
    public void OnlyTheBabyDontSleepMapGetsTheModsMoves()
    {
        var player = Start("BabyDontSleep/1-Other", new Vector2(100, 0));
        Assert.Same(player.Scene, Engine.Scene);
        Assert.False(module.IsCurrentMap);
        player.DashBegin();
        Assert.Equal(0.05f, Engine.FreezeTimer);
        Run(player.DashCoroutine());
        // The game's coroutine sets the speed to lastAim, which starts as UnitX, times 240.
        Assert.Equal(new Vector2(240, 0), player.Speed);
        player.NormalUpdate();
        Assert.Equal(15f, player.Speed.Y, 3);

        // Starting a level on the mod's map flips IsCurrentMap, so it follows the level started
        // last.
        Start(Map);
        Assert.True(module.IsCurrentMap);
    }

    [Fact]
    public void DashBeginHasNoFreezeNorCooldownAndKeepsTheSpeed()
    {
        var player = Start(Map, new Vector2(90, -40));
        player.dashCooldownTimer = 1f;
        player.dashRefillCooldownTimer = 1f;
        player.DashBegin();
        Assert.Equal(0f, Engine.FreezeTimer);
        Assert.Equal(0f, player.dashCooldownTimer + player.dashRefillCooldownTimer);
        Assert.Equal(new Vector2(90, -40), player.beforeDashSpeed);
        Assert.Equal(Vector2.Zero, player.Speed);
        Assert.Equal(1, Input.Rumbles);
    }

    [Fact]
    public void DashBeginRumblesOnlyWithoutDashAssistAndDucksByTheRules()
    {
        SaveData.Instance.Assists.DashAssist = true;
        var player = Start(Map);
        player.Ducking = true;
        player.DashBegin();
        Assert.Equal(0, Input.Rumbles);
        Assert.True(Engine.DashAssistFreeze);
        Assert.False(player.Ducking);

        player.onGround = true;
        Input.MoveY.Value = 1;
        player.DashBegin();
        Assert.True(player.Ducking);
    }

    [Theory]
    [InlineData(50f, 0f, 0f, -185f)]
    [InlineData(300f, -400f, 535f, 0f)]
    public void DashGoes35FasterThanTheSpeedBefore(float speedX, float speedY, float dashX, float dashY)
    {
        var player = Start(Map, new Vector2(speedX, speedY));
        // Only the row with no vertical speed is forced to dash straight up; the other row leaves
        // the direction unset.
        player.OverrideDashDirection = speedY == 0f ? -Vector2.UnitY : null;
        player.StateMachine.State = Player.StDash;
        player.DashBegin();
        var dash = player.DashCoroutine();
        Assert.True(dash.MoveNext());
        // After the first step the speed is still the zero that DashBegin left.
        Assert.Equal(Vector2.Zero, player.Speed);
        Run(dash);
        Assert.Equal(dashX, player.Speed.X, 3);
        Assert.Equal(dashY, player.Speed.Y, 3);
        Assert.Equal(Player.StNormal, player.StateMachine.State);
        Assert.True(player.calledDashEvents);
        Assert.Single(player.level.Displacement.Bursts);
    }

    [Fact]
    public void NormalUpdateHasNoGravityAndDashesAsSoonAsItCan()
    {
        var player = Start(Map, new Vector2(100, 0));
        Assert.Equal(Player.StNormal, player.NormalUpdate());
        // The speed is unchanged, where the game's NormalUpdate would have added 15 to Y.
        Assert.Equal(new Vector2(100, 0), player.Speed);

        player.CanDash = true;
        player.wasOnGround = true;
        player.LiftBoost = new Vector2(10, -20);
        Assert.Equal(Player.StDash, player.NormalUpdate());
        Assert.Equal(new Vector2(110, -40), player.Speed);
    }

    [Fact]
    public void NormalUpdateJumpsFromTheGroundTheWallsAndTheWater()
    {
        Player Jump(Action<Player> setup, params Entity[] entities)
        {
            var player = Start(Map, default, entities);
            setup(player);
            player.NormalUpdate();
            return player;
        }

        Input.Jump.Pressed = true;
        Assert.Equal(new Vector2(0, -105), Jump(player => player.jumpGraceTimer = 0.1f).Speed);
        Assert.Equal(new Vector2(-130, -105), Jump(_ => { }, Wall(1)).Speed);
        Assert.Equal(new Vector2(130, -105), Jump(_ => { }, Wall(-1)).Speed);
        Assert.Equal(new Vector2(-170, -160), Jump(player => (player.dashAttackTimer, player.DashDir) = (0.1f, -Vector2.UnitY), Wall(1)).Speed);
        var water = new Water(new Vector2(0, 20), 32, 19);
        // The ripple is expected at the jumping player's own position.
        Assert.Equal([Jump(_ => { }, water).Position], water.TopSurface.Ripples);

        Input.GrabCheck = true;
        var climber = Jump(player => player.Speed.Y = -1, Wall(1));
        // 82.5 is the starting stamina of 110 less the 27.5 that ClimbJump takes.
        Assert.Equal((new Vector2(0, -105), 82.5f), (climber.Speed, climber.Stamina));
        // A ClimbBlocker over the wall turns the grabbing jump into a plain wall jump.
        Assert.Equal(new Vector2(-130, -105), Jump(player => player.Speed.Y = -1, Wall(1), new ClimbBlocker(Wall(1).Position, 8, 20)).Speed);
    }

    [Fact]
    public void NormalUpdateClimbsAGrabbedWallOrLedgeUnlessNoGrabbing()
    {
        Input.GrabCheck = true;
        var player = Start(Map, default, Wall(1));
        Assert.Equal(Player.StClimb, player.NormalUpdate());
        var ledge = Start(Map, default, new Solid(new Vector2(9, -11), 8, 20));
        // The ledge spans Y -31 to -11 and the player's box spans Y - 11 to Y, so at Y 0 they only
        // touch edges and Collides is false, while one pixel up they overlap; the player is
        // expected to end at -1.
        Assert.Equal((Player.StClimb, -1f), (ledge.NormalUpdate(), ledge.Position.Y));

        SaveData.Instance.Assists.NoGrabbing = true;
        Assert.Equal(Player.StNormal, player.NormalUpdate());
        // With NoGrabbing the player stays normal, but the climb trigger toward the wall is still
        // recorded.
        Assert.Equal(1, player.climbTriggerDir);
    }

    [Fact]
    public void NormalUpdatePicksUpAndThrows()
    {
        var theo = new Entity(Vector2.Zero, 8, 8);
        theo.Add(new Holdable());
        var player = Start(Map, default, theo);
        Input.GrabCheck = true;
        // Theo's 8 px box at the origin overlaps the player's, so Holdable.Check passes and the
        // grab picks it up.
        Assert.Equal(Player.StPickup, player.NormalUpdate());
        Assert.Same(theo, player.Holding.Entity);

        Input.GrabCheck = false;
        player.NormalUpdate();
        Assert.Null(player.Holding);
    }

    [Fact]
    public void NormalUpdateDucksAndSlidesOutFromUnderACeiling()
    {
        // The ceiling spans X -20 to -1 and Y -20 to -8: a ducked player 6 px tall reaches only to
        // -6 and misses it, but standing at 11 px it would reach -11 and collide, so the player
        // cannot unduck.
        var ceiling = new Solid(new Vector2(-10.5f, -8), 19, 12);
        var player = Start(Map);
        player.onGround = true;
        Input.MoveY.Value = 1;
        player.NormalUpdate();
        Assert.Equal((true, new Vector2(1.4f, 0.6f)), (player.Ducking, player.Sprite.Scale));

        Input.MoveY.Value = 0;
        player.Scene.Add(ceiling);
        player.NormalUpdate();
        // Kept ducked under the ceiling, the player slides right at 50 px per second for one
        // frame, about 0.83 px.
        Assert.Equal((true, 50f * Engine.DeltaTime), (player.Ducking, player.Position.X));

        player.Scene.Entities.Remove(ceiling);
        player.NormalUpdate();
        Assert.Equal((false, new Vector2(0.8f, 1.2f)), (player.Ducking, player.Sprite.Scale));
    }
}

// Stand-in for Celeste, the game: only what BabyDontSleep calls, with the game's hooked methods in their plainest form.
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public class Celeste { public static void Freeze(float time) => Engine.FreezeTimer = Math.Max(Engine.FreezeTimer, time); }
public enum Facings { Left = -1, Right = 1 }
public enum RumbleStrength { Medium }
public enum RumbleLength { Medium }
public struct Assists { public bool DashAssist, SuperDashing, NoGrabbing; }
public class SaveData { public static SaveData Instance = new(); public Assists Assists; }
public class AreaData { public string Name; }
public class MapData { public AreaData Data; }
public class Session(string map) { public MapData MapData = new() { Data = new() { Name = map } }; }
public class DisplacementRenderer { public readonly List<Vector2> Bursts = new(); public void AddBurst(Vector2 position, float duration, float radiusFrom, float radiusTo, float alpha, Ease.Easer alphaEaser, Ease.Easer radiusEaser) => Bursts.Add(position); }
public class Level : Scene { public Session Session; public DisplacementRenderer Displacement = new(); public Vector2 Wind; }
public class Solid(Vector2 position, float width, float height) : Entity(position, width, height);
public class TalkComponent : Component { public static TalkComponent PlayerOver; }
public class Holdable : Component { public bool Check(Player player) => player.Collides(Entity, player.Position); }
public class ClimbBlocker(Vector2 position, float width, float height) : Entity(position, width, height) { public static bool Check(Scene scene, Entity entity, Vector2 at) => scene.Entities.OfType<ClimbBlocker>().Any(b => entity.Collides(b, at)); }

public class Water(Vector2 position, float width, float height) : Entity(position, width, height)
{
    public class Surface { public readonly List<Vector2> Ripples = new(); public void DoRipple(Vector2 position, float multiplier) => Ripples.Add(position); }
    public Surface TopSurface = new();
}

public static class Input
{
    public static VirtualButton Jump = new(), Talk = new();
    public static VirtualIntegerAxis MoveY = new();
    public static bool GrabCheck;
    public static int Rumbles;
    /// <summary>
    /// Only counts calls, where the game's Input.Rumble drives controller vibration.
    /// </summary>
    public static void Rumble(RumbleStrength strength, RumbleLength length) => Rumbles++;
}

public class LevelLoader(Session session)
{
    public Level Level = new() { Session = session };
    public void StartLevel() => On.Celeste.LevelLoader.RunStartLevel(loader => Engine.Scene = loader.Level, this);
}

public class Player(Vector2 position) : Entity(position, 8, 11)
{
    public const int StNormal = 0, StClimb = 1, StDash = 2, StPickup = 8;
    public bool calledDashEvents, dashStartedOnGround, onGround, wasOnGround, launched, canCurveDash, StartedDashing, demoDashed, holdCannotDuck, AutoJump, CanDash;
    public float dashCooldownTimer, dashRefillCooldownTimer, wallSlideTimer, dashTrailTimer, dashAttackTimer, gliderBoostTimer, minHoldTimer, varJumpTimer, varJumpSpeed, jumpGraceTimer, Stamina = 110;
    public int dashTrailCounter, climbTriggerDir;
    public Vector2 Speed, DashDir, beforeDashSpeed, LiftBoost, lastAim = Vector2.UnitX;
    public Vector2? OverrideDashDirection;
    public Facings Facing = Facings.Right;
    public Holdable Holding;
    public StateMachine StateMachine = new();
    public Sprite Sprite = new();
    public Level level => Scene as Level;
    public bool Ducking { get => Height < 11; set => Height = value ? 6 : 11; }
    public bool IsTired => Stamina < 20;
    public bool DashAttacking => dashAttackTimer > 0;
    public bool SuperWallJumpAngleCheck => Math.Abs(DashDir.X) <= 0.2f && DashDir.Y <= -0.75f;
    public bool CanUnDuck => CanUnDuckAt(Position);
    public bool CanUnDuckAt(Vector2 at) { var ducking = Ducking; Ducking = false; var free = !CollideCheck<Solid>(at); Ducking = ducking; return free; }
    public bool ClimbCheck(int dir, int yAdd = 0) => CollideCheck<Solid>(Position + new Vector2(2 * dir, yAdd));
    public bool WallJumpCheck(int dir) => CollideCheck<Solid>(Position + Vector2.UnitX * 3 * dir);
    public void ClimbTrigger(int dir) => climbTriggerDir = dir;
    /// <summary>
    /// Shifts the position with no collision, unlike the game's MoveH, which stops at solids.
    /// </summary>
    public void MoveH(float move) => Position.X += move;
    public void MoveVExact(int move) => Position.Y += move;
    public Vector2 CorrectDashPrecision(Vector2 dir) => dir;
    public void DashAssistInit() => Engine.DashAssistFreeze = SaveData.Instance.Assists.DashAssist;
    public void DashEnd() { calledDashEvents = true; demoDashed = false; }
    public int StartDash() => StDash;
    public bool Pickup(Holdable holdable) { Holding = holdable; return true; }
    public void Throw() => Holding = null;
    public void Drop() => Holding = null;
    public void Jump() => Speed.Y = -105;
    public void ClimbJump() { Stamina -= 27.5f; Jump(); }
    public void WallJump(int dir) => Speed = new Vector2(130 * dir, -105);
    public void SuperWallJump(int dir) => Speed = new Vector2(170 * dir, -160);
    /// <summary>
    /// Keeps only the freeze, cooldown and speed steps of the game's DashBegin.
    /// </summary>
    public void DashBegin() => On.Celeste.Player.RunDashBegin(player => { Celeste.Freeze(0.05f); player.dashCooldownTimer = 0.2f; player.beforeDashSpeed = player.Speed; player.Speed = Vector2.Zero; }, this);
    public IEnumerator DashCoroutine() => On.Celeste.Player.RunDashCoroutine(player => player.GameDashCoroutine(), this);
    /// <summary>
    /// Applies only gravity of 900 per second and stays normal, where the game's NormalUpdate also
    /// handles running, jumping, climbing and dashing.
    /// </summary>
    public int NormalUpdate() => On.Celeste.Player.RunNormalUpdate(player => { player.Speed.Y += 900 * Engine.DeltaTime; return StNormal; }, this);
    /// <summary>
    /// Skips the game coroutine's direction setup and dash timing: after one frame it moves at 240
    /// along lastAim.
    /// </summary>
    private IEnumerator GameDashCoroutine() { yield return null; Speed = lastAim * 240; StateMachine.State = StNormal; }
}

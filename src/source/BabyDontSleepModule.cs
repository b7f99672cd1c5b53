/*
 * Changes dashing on one map, chosen by the last segment of its path. StartLevel records the map
 * name, and IsCurrentMap compares it against MAPNAME. On any other map, each player hook passes
 * straight to the game's original method. On the matching map, DashBegin prepares the dash without
 * a freeze. DashCoroutine then waits one frame, sets a speed built from the pre-dash speed, and
 * drops back to the normal state. PlayerNormalUpdate handles grabbing, climbing, ducking, dashing
 * and jumps.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BabyDontSleep;

public class BabyDontSleepModule : EverestModule
{
    // Constants
    private const string MAPNAME = "BabyDontSleep";
    /// <summary>
    /// Floor for the pre-dash speed magnitude used in DashCoroutine.
    /// </summary>
    private const float minDashSpeed = 150f;
    /// <summary>
    /// Added on top of the floored pre-dash speed when a dash is applied.
    /// </summary>
    private const float speedIncrease = 35f;
    /// <summary>
    /// Written by StartLevel and read by IsCurrentMap, so StartLevel must run before any player
    /// hook uses it, because it starts out null.
    /// </summary>
    private string currentMapName;
    // Only one alive module instance can exist at any given time.
    public static BabyDontSleepModule Instance { get; private set; }

    /// <summary>
    /// Publishes this instance through Instance and turns on verbose logging under the module's
    /// name.
    /// </summary>
    public BabyDontSleepModule()
    {
        Instance = this;
        Logger.SetLogLevel(nameof(BabyDontSleepModule), LogLevel.Verbose);
    }

    /// <summary>
    /// Keeps only the text after the last '/', so "Levels/Mine/BabyDontSleep" matches, while
    /// "BabyDontSleepX" or a name without that exact segment does not.
    /// </summary>
    public bool IsCurrentMap =>
        currentMapName.Split('/').Last() == MAPNAME;

    /// <summary>
    /// Attaches the four hooks; Unload detaches the same four, so the two lists must stay in step.
    /// </summary>
    public override void Load()
    {
        On.Celeste.LevelLoader.StartLevel += StartLevel;
        On.Celeste.Player.DashCoroutine += DashCoroutine;
        On.Celeste.Player.NormalUpdate += PlayerNormalUpdate;
        On.Celeste.Player.DashBegin += DashBegin;
    }

    public override void Unload()
    {
        On.Celeste.LevelLoader.StartLevel -= StartLevel;
        On.Celeste.Player.DashCoroutine -= DashCoroutine;
        On.Celeste.Player.NormalUpdate -= PlayerNormalUpdate;
        On.Celeste.Player.DashBegin -= DashBegin;
    }

    /// <summary>
    /// Stores the map name before calling orig, so IsCurrentMap is already correct when the level
    /// begins updating the player.
    /// </summary>
    private void StartLevel(On.Celeste.LevelLoader.orig_StartLevel orig, LevelLoader self)
    {
        var session = self.Level.Session;
        var areaData = session.MapData.Data;
        currentMapName = areaData.Name;
        orig.Invoke(self);
    }

    /// <summary>
    /// On the matching map orig is not called; this body sets up the player's dash fields itself.
    /// </summary>
    private void DashBegin(On.Celeste.Player.orig_DashBegin orig, Player self)
    {
        if (!IsCurrentMap)
        {
            orig.Invoke(self);
            return;
        }

        self.calledDashEvents = false;
        self.dashStartedOnGround = self.onGround;
        self.launched = false;
        self.canCurveDash = true;
        if (Engine.TimeRate > 0f)
        {
            // The freeze duration is zero, so the dash starts with no hit-stop.
            Celeste.Freeze(0f);
        }

        self.dashCooldownTimer = 0f;
        self.dashRefillCooldownTimer = 0f;
        self.StartedDashing = true;
        self.wallSlideTimer = 1.2f;
        self.dashTrailTimer = 0f;
        self.dashTrailCounter = 0;
        if (!SaveData.Instance.Assists.DashAssist)
        {
            Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
        }

        self.dashAttackTimer = 0f;
        self.gliderBoostTimer = 0f;
        if (SaveData.Instance.Assists.SuperDashing)
        {
            self.dashAttackTimer += 0f;
        }

        // The pre-dash speed is saved before Speed is cleared, because DashCoroutine reads it to
        // size the new dash.
        self.beforeDashSpeed = self.Speed;
        self.Speed = Vector2.Zero;
        self.DashDir = Vector2.Zero;
        // An airborne ducking player stands up if there is room. Otherwise, holding down or a demo
        // dash makes the player duck.
        if (!self.onGround && self.Ducking)
        {
            if (self.CanUnDuck)
            {
                self.Ducking = false;
            }
        }
        else if (!self.Ducking && (self.demoDashed || Input.MoveY.Value == 1))
        {
            self.Ducking = true;
        }

        self.DashAssistInit();
    }

    /// <summary>
    /// Returns the coroutine that runs while the player is in the dash state.
    /// </summary>
    private System.Collections.IEnumerator DashCoroutine(On.Celeste.Player.orig_DashCoroutine orig, Player self)
    {
        if (!IsCurrentMap)
        {
            // SwapImmediately hands control to the original coroutine on other maps.
            yield return new SwapImmediately(orig.Invoke(self));
            yield break;
        }

        // Waits one frame before applying speed.
        yield return null;
        if (SaveData.Instance.Assists.DashAssist)
        {
            Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
        }

        self.level.Displacement.AddBurst(self.Center, 0.4f, 8f, 64f, 0.5f, Ease.QuadOut, Ease.QuadOut);
        var vector = self.lastAim;
        if (self.OverrideDashDirection.HasValue)
        {
            vector = self.OverrideDashDirection.Value;
        }

        // Example: with a pre-dash speed of 90 the magnitude becomes max(90,150)+35 = 185. With
        // 300 it becomes 335. The result is then multiplied by the corrected direction.
        vector = self.CorrectDashPrecision(vector);
        var newSpeed = vector * (MathF.Max(self.beforeDashSpeed.Length(), minDashSpeed) + speedIncrease);
        self.beforeDashSpeed = newSpeed;
        if (Math.Sign(self.beforeDashSpeed.X) == Math.Sign(newSpeed.X) &&
            Math.Abs(self.beforeDashSpeed.X) > Math.Abs(newSpeed.X))
        {
            newSpeed.X = self.beforeDashSpeed.X;
        }

        self.Speed = newSpeed;
        // Setting the state directly to StNormal ends the dash after that single frame. DashEnd
        // then runs the player's end-of-dash handling.
        self.StateMachine.State = Player.StNormal;
        self.DashEnd();
    }

    /// <summary>
    /// Returns the state number the player machine should switch to; StNormal means stay.
    /// </summary>
    private int PlayerNormalUpdate(On.Celeste.Player.orig_NormalUpdate orig, Player self)
    {
        if (!IsCurrentMap)
        {
            return orig.Invoke(self);
        }

        // When leaving the ground on a platform with upward lift, the lift speed replaces a
        // non-upward vertical speed.
        if (self.LiftBoost.Y < 0f && self.wasOnGround && !self.onGround && self.Speed.Y >= 0f)
        {
            self.Speed.Y = self.LiftBoost.Y;
        }

        // Empty-handed branch: pickups, climbing, dashing and ducking, in that order of priority.
        if (self.Holding == null)
        {
            if (Input.GrabCheck && !self.IsTired && !self.Ducking)
            {
                foreach (var component in self.Scene.Tracker.GetComponents<Holdable>())
                {
                    var holdable = component as Holdable;
                    if (holdable.Check(self) && self.Pickup(holdable))
                    {
                        return Player.StPickup;
                    }
                }

                // Grabbing only attaches to a wall when not moving upward and not moving away from
                // the facing side.
                if (self.Speed.Y >= 0f &&
                    Math.Sign(self.Speed.X) != -(int)self.Facing)
                {
                    if (self.ClimbCheck((int)self.Facing))
                    {
                        self.Ducking = false;
                        if (!SaveData.Instance.Assists.NoGrabbing)
                        {
                            return Player.StClimb;
                        }

                        self.ClimbTrigger((int)self.Facing);
                    }

                    if (!SaveData.Instance.Assists.NoGrabbing && Input.MoveY < 1f && self.level.Wind.Y <= 0f)
                    {
                        // Looks 1 then 2 pixels up for a climbable spot with no solid in the way,
                        // and snaps the player up to it.
                        for (var i = 1; i <= 2; i++)
                        {
                            if (!self.CollideCheck<Solid>(self.Position + (Vector2.UnitY * -i)) &&
                                self.ClimbCheck((int)self.Facing, -i))
                            {
                                self.MoveVExact(-i);
                                self.Ducking = false;
                                return Player.StClimb;
                            }
                        }
                    }
                }
            }

            // LiftBoost is added before StartDash, so DashBegin stores it as part of the pre-dash
            // speed.
            if (self.CanDash)
            {
                self.Speed += self.LiftBoost;
                return self.StartDash();
            }

            if (self.Ducking)
            {
                if (self.onGround && Input.MoveY != 1f)
                {
                    if (self.CanUnDuck)
                    {
                        self.Ducking = false;
                        self.Sprite.Scale = new Vector2(0.8f, 1.2f);
                    }
                    else if (self.Speed.X == 0f)
                    {
                        // When stuck ducking under a ceiling with no horizontal speed, this checks
                        // offsets 4 down to 1, right before left. It nudges 50 px/s toward the
                        // first side with room to stand.
                        for (var j = 4; j > 0; j--)
                        {
                            if (self.CanUnDuckAt(self.Position + (Vector2.UnitX * j)))
                            {
                                self.MoveH(50f * Engine.DeltaTime);
                                break;
                            }

                            if (!self.CanUnDuckAt(self.Position - (Vector2.UnitX * j))) continue;
                            self.MoveH(-50f * Engine.DeltaTime);
                            break;
                        }
                    }
                }
            }
            else if (self.onGround && Input.MoveY == 1f && self.Speed.Y >= 0f)
            {
                self.Ducking = true;
                self.Sprite.Scale = new Vector2(1.4f, 0.6f);
            }
        }
        else
        {
            // Holding branch: releasing grab throws only after minHoldTimer runs out.
            if (!Input.GrabCheck && self.minHoldTimer <= 0f)
            {
                self.Throw();
            }

            if (!self.Ducking && self.onGround && Input.MoveY == 1f && self.Speed.Y >= 0f &&
                !self.holdCannotDuck)
            {
                self.Drop();
                self.Ducking = true;
                self.Sprite.Scale = new Vector2(1.4f, 0.6f);
            }
            else if (self.onGround && self.Ducking && self.Speed.Y >= 0f)
            {
                if (self.CanUnDuck)
                {
                    self.Ducking = false;
                }
                else
                {
                    self.Drop();
                }
            }
            else if (self.onGround && Input.MoveY != 1f && self.holdCannotDuck)
            {
                self.holdCannotDuck = false;
            }
        }

        // While the variable-jump window lasts, holding jump keeps upward speed at least
        // varJumpSpeed. Releasing jump closes the window.
        if (self.varJumpTimer > 0f)
        {
            if (self.AutoJump || Input.Jump.Check)
            {
                self.Speed.Y = Math.Min(self.Speed.Y, self.varJumpSpeed);
            }
            else
            {
                self.varJumpTimer = 0f;
            }
        }

        // Jump is ignored when the same press is a talk press over a talk target.
        if (Input.Jump.Pressed && (TalkComponent.PlayerOver == null || !Input.Talk.Pressed))
        {
            if (self.jumpGraceTimer > 0f)
            {
                self.Jump();
            }
            else if (self.CanUnDuck)
            {
                // A wall on the right gives a climb jump if facing it while grabbing with stamina
                // and empty hands. Otherwise it gives a super wall jump from a dash, or a plain
                // wall jump to the left.
                if (self.WallJumpCheck(1))
                {
                    if (self.Facing == Facings.Right && Input.GrabCheck &&
                        !SaveData.Instance.Assists.NoGrabbing && self.Stamina > 0f && self.Holding == null &&
                        !ClimbBlocker.Check(self.Scene, self, self.Position + (Vector2.UnitX * 3f)))
                    {
                        self.ClimbJump();
                    }
                    else if (self.DashAttacking && self.SuperWallJumpAngleCheck)
                    {
                        self.SuperWallJump(-1);
                    }
                    else
                    {
                        self.WallJump(-1);
                    }
                }
                else if (self.WallJumpCheck(-1))
                {
                    if (self.Facing == Facings.Left && Input.GrabCheck &&
                        !SaveData.Instance.Assists.NoGrabbing && self.Stamina > 0f && self.Holding == null &&
                        !ClimbBlocker.Check(self.Scene, self, self.Position + (Vector2.UnitX * -3f)))
                    {
                        self.ClimbJump();
                    }
                    else if (self.DashAttacking && self.SuperWallJumpAngleCheck)
                    {
                        self.SuperWallJump(1);
                    }
                    else
                    {
                        self.WallJump(1);
                    }
                }
                else if (self.CollideFirst<Water>(self.Position + (Vector2.UnitY * 2f)) is
                         { } water)
                {
                    self.Jump();
                    water.TopSurface.DoRipple(self.Position, 1f);
                }
            }
        }

        return Player.StNormal;
    }
}

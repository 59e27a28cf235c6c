/*
 * Checks the dozer drive train through the example's helpers: each test builds a fresh dozer with
 * Program.CreateDozer, sets its inputs, runs frames with Program.Frames and reads private fields
 * with Program.Field. The power-line test walks the units from the engine through their recorded
 * outputs, so it pins the exact chain and the order of the sides. Most other tests compare track
 * inputs, side gear ratios, clutches and brake-hinge forces after a frame. The simulation is one
 * static object shared by every dozer and every test, so assertions look for particular objects in
 * it rather than counting its contents.
 */
using System;
using System.Linq;
using agxDriveTrain;
using agxPowerLine;
using AGXUnity;
using UnityEngine;
using VehicleDynamics;
using Xunit;
using Lever = VehicleDynamics.XEGearBox.LeverGears;

public class DozerDriveTrainTests
{
    /// <summary>
    /// Brake force of each hinge at full brake; the tests scale it, so pedal 0.5 expects 525000.
    /// </summary>
    private const double FullBrake = 1.05e6;

    private static T Part<T>(DozerDriveTrain dozer)
    {
        return dozer.gameObject.GetComponent<T>();
    }

    /// <summary>
    /// Sets engine, lever, throttle and steering on a new dozer, then runs one frame so that Update
    /// applies them.
    /// </summary>
    private static DozerDriveTrain Drive(Lever lever, float throttle = 0, float steer = 0, bool engine = true)
    {
        DozerDriveTrain dozer = Program.CreateDozer();
        if (engine)
        {
            dozer.StartEngine(true);
        }
        Part<DozerGearBox>(dozer).leverGear = lever;
        dozer.NormalizedThrotle = throttle;
        dozer.NormalizedSidewaysInput = steer;
        Program.Frames(dozer, 1);
        return dozer;
    }

    /// <summary>
    /// Track inputs are compared exactly. A clutch counts as in only above 0.01, so a track of
    /// 0.005 needs gear ratio 0.005 with its clutch out.
    /// </summary>
    private static void AssertTracks(DozerDriveTrain dozer, float left, float right)
    {
        Assert.Equal((left, right), (dozer.LeftTrackInput, dozer.RightTrackInput));
        foreach ((string side, float track) in new[] { ("left", left), ("right", right) })
        {
            // A side gear keeps its ratio where the track stays at 0: its clutch is out.
            Assert.All(Program.Field<Gear[]>(dozer, "_" + side + "Gears"), gear => Assert.True(track == 0 || Math.Abs(track - gear.gearRatio) < 1e-6));
            Assert.Equal(Math.Abs(track) > 0.01f, Program.Field<DryClutch>(dozer, "_" + side + "Clutch").engaged);
        }
    }

    /// <summary>
    /// Every hinge of a side must match: a positive force needs an enabled motor with that upper
    /// force, rounded to the unit; 0 needs a disabled motor whose upper force is also 0.
    /// </summary>
    private static void AssertBrakes(DozerDriveTrain dozer, double left, double right)
    {
        foreach ((string side, double force) in new[] { ("_leftBrakeHinges", left), ("_rightBrakeHinges", right) })
        {
            Assert.All(Program.Field<agx.Hinge[]>(dozer, side).Select(hinge => hinge.getMotor1D()), motor =>
                Assert.Equal((force > 0, Math.Round(force)), (motor.enable, Math.Round(motor.forceRange.upper))));
        }
    }

    private static agx.Hinge[] BrakeHinges(DozerDriveTrain dozer)
    {
        return Program.Field<agx.Hinge[]>(dozer, "_leftBrakeHinges").Concat(Program.Field<agx.Hinge[]>(dozer, "_rightBrakeHinges")).ToArray();
    }

    /// <summary>
    /// Each type is one step down the chain: the unit must drive exactly one output, of that type,
    /// or Assert.Single or Assert.IsType fails. Returns the last unit reached, or the start unit
    /// when no types are given.
    /// </summary>
    private static Unit Follow(Unit unit, params Type[] types)
    {
        foreach (Type type in types)
        {
            unit = Assert.Single(unit.outputs);
            Assert.IsType(type, unit);
        }
        return unit;
    }

    [Fact]
    public void StartBuildsThePowerLineWithEveryWheelBraked()
    {
        DozerDriveTrain dozer = Program.CreateDozer();
        PowerLine line = Program.Field<PowerLine>(dozer, "_powerLine");
        Assert.Contains(line, ScriptComponent.GetSimulation().contents);
        // The power line holds only the engine; every other unit is reached through connect.
        Unit gear = Follow(Assert.IsType<CombustionEngine>(Assert.Single(line.units)), typeof(Shaft), typeof(TorqueConverter), typeof(Shaft), typeof(Gear));
        Assert.Same(Part<DozerGearBox>(dozer).gear, gear);
        Unit differential = Follow(gear, typeof(Shaft), typeof(Differential));
        // Output 0 of the main differential leads to the right side, output 1 to the left.
        foreach ((int output, string side) in new[] { (0, "right"), (1, "left") })
        {
            Assert.Same(Program.Field<DryClutch>(dozer, "_" + side + "Clutch"), Follow(differential.outputs[output], typeof(DryClutch)));
            Unit sideDifferential = Follow(differential.outputs[output], typeof(DryClutch), typeof(Shaft), typeof(Differential));
            // Wheel order is kept: the n-th output of a side differential ends at the hinge of
            // that side's n-th wheel.
            Assert.Equal(Program.Field<AGXUnity.Constraint[]>(dozer, side + "Wheels").Select(wheel => wheel.Native),
                sideDifferential.outputs.Select(shaft => ((RotationalActuator)Follow(shaft, typeof(Gear), typeof(Shaft), typeof(RotationalActuator))).hinge));
        }
        Assert.Subset(ScriptComponent.GetSimulation().contents.ToHashSet(), BrakeHinges(dozer).ToHashSet<object>());
        // A new dozer, before any frame, has every brake at full force.
        AssertBrakes(dozer, FullBrake, FullBrake);
        Assert.Equal(38000, dozer.mass);
    }

    [Fact]
    public void StoppingTheEngineRebuildsTheDriveTrainStoppedAndBraked()
    {
        DozerDriveTrain dozer = Drive(Lever.F, 1);
        AssertTracks(dozer, 1, 1);
        PowerLine running = Program.Field<PowerLine>(dozer, "_powerLine");
        dozer.StartEngine(false);
        Program.Frames(dozer, 1);
        Assert.DoesNotContain(running, ScriptComponent.GetSimulation().contents);
        Assert.False(dozer.IsEngineStarted());
        AssertTracks(dozer, 0, 0);
        AssertBrakes(dozer, FullBrake, FullBrake);
    }

    [Fact]
    public void TheLeverSetsTheTracksAndThePedalTheBrakeForce()
    {
        // Reverse gives -1 on both tracks even at throttle 0.
        DozerDriveTrain dozer = Drive(Lever.R);
        Part<XEBrakes>(dozer).NormalizedBrake = 0.5f;
        Program.Frames(dozer, 1);
        AssertTracks(dozer, -1, -1);
        AssertBrakes(dozer, 0.5 * FullBrake, 0.5 * FullBrake);
    }

    [Fact]
    public void SteeringStopsTheInnerTrack()
    {
        DozerDriveTrain dozer = Drive(Lever.F, 1, -0.9f);
        // Set after the first frame: 1.1 m/s is 3.96 km/h, rounded to 4.0, and 4.0 over the 11
        // km/h of _maxSpeedKmh gives the right animator's 4/11.
        Part<AGXUnity.RigidBody>(dozer).LinearVelocity = new Vector3(0, 0, 1.1f);
        Program.Frames(dozer, 2);
        AssertTracks(dozer, 0, 1);
        Assert.True(Part<DozerGearBox>(dozer).isTurning);
        // Math.Sign(left - right) = Math.Sign(0 - 1) = -1, the side of the stopped track.
        Assert.Equal(-1, Part<ExcavatorWheelsSteering>(dozer).steerDirection);
        Assert.Equal((0, 4.0f / 11), (dozer.leftTrackAnim.GetFloat("Speed"), dozer.rightTrackAnim.GetFloat("Speed")));
    }

    [Fact]
    public void SteeringWithinTheDeadZoneGoesStraightAndInReverseStopsTheInnerTrack()
    {
        DozerDriveTrain straight = Drive(Lever.F, 1, 0.5f);
        AssertTracks(straight, 1, 1);
        Assert.Equal((false, 0), (Part<DozerGearBox>(straight).isTurning, Part<ExcavatorWheelsSteering>(straight).steerDirection));
        DozerDriveTrain reverse = Drive(Lever.R, 1, 0.9f);
        // In reverse, steering 0.9 stops the left track: Math.Sign(0 - (-1)) = 1.
        AssertTracks(reverse, 0, -1);
        Assert.Equal(1, Part<ExcavatorWheelsSteering>(reverse).steerDirection);
    }

    [Fact]
    public void NeutralAndAStoppedEngineBrakeFullyWhateverTheThrottleAndSteering()
    {
        foreach (DozerDriveTrain dozer in new[] { Drive(Lever.N, 1, 1), Drive(Lever.F, 1, 1, false) })
        {
            // The frame after SetBrake(0) puts full force back, so Update overrides a direct brake
            // call in these states.
            dozer.SetBrake(0);
            Program.Frames(dozer, 1);
            AssertTracks(dozer, 0, 0);
            AssertBrakes(dozer, FullBrake, FullBrake);
            Assert.False(Part<DozerGearBox>(dozer).isTurning);
        }
    }

    [Fact]
    public void TheThrottleDrivesTheEngineAndTheRpmGaugeFollows()
    {
        DozerDriveTrain dozer = Drive(Lever.F, 0.5f);
        Assert.Equal(0.5, Program.Field<CombustionEngine>(dozer, "_combustionEngine").throttle);
        // 1050 × 0.02 / 0.5 = 42 after one frame, compared to three decimals.
        Assert.Equal(1050 * 0.02f / dozer.rpmAnimModifier, dozer.customRPM, 3);
    }

    [Fact]
    public void TurtleModeTopsAtTheMiddleRpmRabbitModeAtTheMaximumAndAStoppedEngineAtZero()
    {
        DozerDriveTrain dozer = Drive(Lever.F, 1);
        // _middleRpms is 1400 from CreateDozer; rabbit mode gives _maxRPM's 2000 and a stopped
        // engine 0.
        Assert.Equal(Program.Field<float>(dozer, "_middleRpms"), dozer.desiredRPM);
        Part<RabbitTurtleComponent>(dozer).IsRabbitModeActive = true;
        Program.Frames(dozer, 1);
        Assert.Equal(2000, dozer.desiredRPM);
        dozer.StartEngine(false);
        Program.Frames(dozer, 1);
        Assert.Equal(0, dozer.desiredRPM);
    }

    [Fact]
    public void SetBrakeBrakesAllWheelsEachSideOrAtTwiceTheFullForceWithTheParkingBrake()
    {
        DozerDriveTrain dozer = Program.CreateDozer();
        // No frame runs here, so the forces come straight from SetBrake; the parking brake doubles
        // the full force even with value 0.
        dozer.SetBrake(0.4f);
        AssertBrakes(dozer, 0.4 * FullBrake, 0.4 * FullBrake);
        dozer.SetBrake(0.3f, 0);
        AssertBrakes(dozer, 0.3 * FullBrake, 0);
        Part<XEBrakes>(dozer).ParkingBrake = true;
        dozer.SetBrake(0);
        AssertBrakes(dozer, 2 * FullBrake, 2 * FullBrake);
    }

    [Fact]
    public void TheSpeedIsTheChassisSpeedRoundedToATenthOfAKmh()
    {
        DozerDriveTrain dozer = Program.CreateDozer();
        // |(0.5, 0, 1.2)| = 1.3 m/s; × 3.6 = 4.68 km/h, rounded to 4.7.
        Part<AGXUnity.RigidBody>(dozer).LinearVelocity = new Vector3(0.5f, 0, 1.2f);
        Assert.Equal(1.3f, dozer.GetSpeedMeterPerSecond(), 5);
        Assert.Equal(4.7f, dozer.GetCurrentSpeed());
    }

    [Fact]
    public void RespawnBuildsANewDriveTrainOnce()
    {
        DozerDriveTrain dozer = Program.CreateDozer();
        PowerLine old = Program.Field<PowerLine>(dozer, "_powerLine");
        agx.Hinge[] oldBrakes = BrakeHinges(dozer);
        dozer.OnStartSpawn();
        Assert.DoesNotContain(old, ScriptComponent.GetSimulation().contents);
        // Intersect compares by reference, since agx.Hinge does not override Equals.
        Assert.Empty(oldBrakes.Intersect(ScriptComponent.GetSimulation().contents));
        dozer.OnFinishSpawn();
        PowerLine respawned = Program.Field<PowerLine>(dozer, "_powerLine");
        Assert.Contains(respawned, ScriptComponent.GetSimulation().contents);
        // Calling OnFinishSpawn again must not build another line.
        dozer.OnFinishSpawn();
        Assert.Same(respawned, Program.Field<PowerLine>(dozer, "_powerLine"));
    }

    [Fact]
    public void SetTracksDirectionAndClutchSetsTheSideGearsAndClutches()
    {
        DozerDriveTrain dozer = Drive(Lever.F);
        dozer.SetTracksDirectionAndClutch(1, 0);
        AssertTracks(dozer, 1, 0);
        // 0.005 is not above the 0.01 clutch threshold, so the left gear takes ratio 0.005 with
        // its clutch out.
        dozer.SetTracksDirectionAndClutch(0.005f, 1);
        AssertTracks(dozer, 0.005f, 1);
    }
}

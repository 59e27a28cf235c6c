/*
 * Builds and runs an AGX power line for a tracked vehicle. An engine feeds a torque converter, the
 * gearbox gear and a locked central differential. That differential splits into a left and a right
 * clutch, and each clutch feeds a locked side differential with six wheel branches. Each branch
 * has its own gear and a brake hinge. Initialize wires this once and fills the per-wheel gear and
 * brake arrays that the braking, gear-ratio and reset methods later loop over. On each update the
 * gearbox lever and sideways input choose a direction of -1, 0 or 1 per side, which becomes the
 * ratio of every gear on that side and engages or releases that side's clutch.
 */
using agx;
using agxDriveTrain;
using agxPowerLine;
using agxSDK;
using AGXUnity;
using System;
using UnityEngine;
using VehicleDynamics;
using VehicleDynamics.AGX;
using Vec3 = agx.Vec3;

public class DozerDriveTrain : DriveTrainController, ITracksAGX, IThrotle
{
    /// <summary>
    /// Supplies the gear placed between the spindle and gearBoxOut, and the lever position that
    /// UpdateSideways reads; it is initialized before its gear is connected.
    /// </summary>
    private VehicleDynamics.DozerGearBox dozerGearBox;
    [SerializeField] private AGXUnity.Constraint _leftSprocket;
    [SerializeField] private AGXUnity.Constraint _rightSprocket;
    [SerializeField] private float gearRatioValue = 100;


    private agx.Hinge _leftHinge;
    private agx.Hinge _rightHinge;
    private TorqueConverter _torqueConverter;
    private DryClutch _rightClutch;
    private Gear _rightGear;
    private DryClutch _leftClutch;
    private Gear _leftGear;

    private Differential _differential;
    [SerializeField] private bool _enableEngine = false;
    private agx.Hinge _leftBrakeHinge;
    private agx.Hinge _rightBrakeHinge;

    [SerializeField] private bool brake = false;
    /// <summary>
    /// Last value passed to SetBrake(float); an active parking brake overrides it when the force is
    /// computed.
    /// </summary>
    [SerializeField][Range(0f, 1f)] private float brakeValue = 0;
    [SerializeField] private bool _rightClutchBool;
    [SerializeField] private bool _leftClutchBool;

    /// <summary>
    /// Current direction of each side (-1, 0 or 1 from UpdateSideways); SetGearDirectionTracks
    /// compares against it to detect a change, and the track input properties expose it.
    /// </summary>
    [Range(-1, 1)]
    [SerializeField] private float _rightGearRange;
    [Range(-1, 1)]
    [SerializeField] private float _leftGearRange;
    [SerializeField] private AGXUnity.RigidBody _bodyRigidbody;

    /// <summary>
    /// Upper RPM target used by CalculateCustomRPM when rabbit mode is not active.
    /// </summary>
    [SerializeField] private float _middleRpms;

    [Range(0, 1f)]
    public float minThrottleReference;
    [Range(0, 1f)]
    public float maxThrottleReference;

    public float LeftTrackInput
    {
        get
        {
            return _leftGearRange;
        }
    }

    public float RightTrackInput
    {
        get
        {
            return _rightGearRange;
        }
    }
    /// <summary>
    /// Indices 0 to 5 are read in Initialize, so each array needs at least six constraints whose
    /// native constraint is a hinge.
    /// </summary>
    [SerializeField] private AGXUnity.Constraint[] leftWheels;
    [SerializeField] private AGXUnity.Constraint[] rightWheels;
    /// <summary>
    /// One gear per wheel, sized to six by InitArray and filled from CreateSideDriveTrainN; all
    /// gears on one side always get the same ratio.
    /// </summary>
    private Gear[] _leftGears;
    private Gear[] _rightGears;

    /// <summary>
    /// One brake hinge per wheel, attached to that wheel's gear output shaft; SetBrake drives their
    /// motors to zero speed within a force range.
    /// </summary>
    private agx.Hinge[] _leftBrakeHinges;
    private agx.Hinge[] _rightBrakeHinges;
    private agxDriveTrain.Differential _leftDifferential;
    private agxDriveTrain.Differential _rightDifferential;
    public Animator leftTrackAnim;
    public Animator rightTrackAnim;

    private ExcavatorWheelsSteering steeringComponent;
    private VehicleDynamics.AGX.ExcavatorController _excavatorController;
    private IRabbitTurtleComponent _rabbitTurtleComponent;
    private IXEBrakes _brakes;
    public float NormalizedForwardsInput { get; set; }
    public float NormalizedSidewaysInput { get; set; }

    public float NormalizedThrotle { get; set; }
    /// <summary>
    /// Cached in OnUpdate and multiplied by the track direction to drive the track animators.
    /// </summary>
    private float _normalizedSpeed;

    /// <summary>
    /// Guards the spawn callbacks so the power line is only torn down when built and only rebuilt
    /// when torn down.
    /// </summary>
    private bool initialized = false;

    protected override bool Initialize()
    {
        base.Initialize();
        // Must run before the tuple assignments below, which write into these arrays.
        InitArray();
        dozerGearBox = gameObject.GetComponent<VehicleDynamics.DozerGearBox>();
        steeringComponent = gameObject.GetComponent<ExcavatorWheelsSteering>();
        _excavatorController = gameObject.GetComponent<VehicleDynamics.AGX.ExcavatorController>();
        _rabbitTurtleComponent = gameObject.GetComponent<VehicleDynamics.IRabbitTurtleComponent>();
        _brakes = gameObject.GetComponent<VehicleDynamics.IXEBrakes>();

        if (dozerGearBox)
            dozerGearBox.Initialize();
        else
            print("DozerDriveTrain: Gearbox not found.");

        // Create a power line for the track drive train. We won't be able to connect
        // all units to this power line because we don't have a differential gear
        // like the one in a car. The units that we'll connect to the power line are
        // the torque converter and the gear box.
        _powerLine = new PowerLine();
        // The power line is added to the simulation before any unit is attached to it.
        GetSimulation().add(_powerLine);
        // The combustion engine is created from the parameters
        _combustionEngine = new CombustionEngine(_engineParameters);
        // Starts with zero throttle; OnUpdate later sets it from NormalizedThrotle through
        // SetThrottle.
        _combustionEngine.setThrottle(0);

        // Add the engine to the power line. The engine will always be added as the first
        // unit to the power line.
        _powerLine.add(_combustionEngine);

        // We will control the throttle of the engine after the first step has been calculated
        // by the simulation. Therefore, we disable automatic throttle calculations.
        _combustionEngine.setEnable(false);

        // Sits between the engine's output shaft and the spindle that feeds the gearbox gear.
        _torqueConverter = new TorqueConverter();

        // Create the differential that will split the power into the left and
        // right side shafts.
        _differential = new Differential();
        _differential.setLock(true);

        // Each side differential splits one clutch output into the six wheel branches made by
        // CreateSideDriveTrainN.
        _leftDifferential = new Differential();
        _leftDifferential.setLock(true);

        _rightDifferential = new Differential();
        _rightDifferential.setLock(true);

        // The dry clutch connected to the differential. A clutch in a track drive train
        // is used for turning since we do not have any real steering wheel.
        _leftClutch = new DryClutch();
        // Torque capacity is 1000 × 1000 = 1e6 N·m. Manual mode means engagement changes only
        // through setEngage calls in SetClutch, SetLeftClutch and SetRightClutch.
        _leftClutch.setTorqueCapacity(1000.0 * 1000.0); // 1 MN,m
        _leftClutch.setTimeConstant(2.0);
        _leftClutch.setAutoLock(true);
        _leftClutch.setManualMode(true);
        _leftClutch.setLock(true);

        _rightClutch = new DryClutch();
        _rightClutch.setTorqueCapacity(1.0 * 1000.0 * 1000.0); // 1 MN,m
        _rightClutch.setTimeConstant(2.0);
        _rightClutch.setAutoLock(true);
        _rightClutch.setManualMode(true);
        _rightClutch.setLock(true);

        #region Actuators
        // GetInitialized makes the AGXUnity constraint create its native constraint before asHinge
        // reads it; each actuator drives one wheel hinge.
        RotationalActuator actuatorLeft1 = new agxPowerLine.RotationalActuator(leftWheels[0].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator actuatorLeft2 = new agxPowerLine.RotationalActuator(leftWheels[1].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator actuatorLeft3 = new agxPowerLine.RotationalActuator(leftWheels[2].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator actuatorLeft4 = new agxPowerLine.RotationalActuator(leftWheels[3].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator actuatorLeft5 = new agxPowerLine.RotationalActuator(leftWheels[4].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator actuatorLeft6 = new agxPowerLine.RotationalActuator(leftWheels[5].GetInitialized<AGXUnity.Constraint>().Native.asHinge());

        RotationalActuator actuatorRight1 = new agxPowerLine.RotationalActuator(rightWheels[0].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator actuatorRight2 = new agxPowerLine.RotationalActuator(rightWheels[1].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator actuatorRight3 = new agxPowerLine.RotationalActuator(rightWheels[2].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator actuatorRight4 = new agxPowerLine.RotationalActuator(rightWheels[3].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator actuatorRight5 = new agxPowerLine.RotationalActuator(rightWheels[4].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        RotationalActuator actuatorRight6 = new agxPowerLine.RotationalActuator(rightWheels[5].GetInitialized<AGXUnity.Constraint>().Native.asHinge());
        #endregion

        #region Shafts for PowerLine

        Shaft torqueconverterOut = new agxDriveTrain.Shaft();
        Shaft spindle = new agxDriveTrain.Shaft();
        Shaft gearBoxOut = new agxDriveTrain.Shaft();

        Shaft axleRight = new agxDriveTrain.Shaft();
        Shaft axleLeft = new agxDriveTrain.Shaft();


        Shaft leftClutchOut = new agxDriveTrain.Shaft();

        Shaft rightClutchOut = new agxDriveTrain.Shaft();
        #endregion

        #region Connecting the PowerLine

        // Chain: engine → torqueconverterOut → torque converter → spindle → gearbox gear →
        // gearBoxOut → central differential → both axles.
        _combustionEngine.connect(torqueconverterOut);

        torqueconverterOut.connect(_torqueConverter);

        _torqueConverter.connect(spindle);

        spindle.connect(dozerGearBox.gear);

        dozerGearBox.gear.connect(gearBoxOut);

        gearBoxOut.connect(_differential);
        _differential.connect(axleRight);
        _differential.connect(axleLeft);


        // Each axle passes through its clutch before its side differential, so releasing one
        // clutch cuts drive to all six wheels on that side.
        axleLeft.connect(_leftClutch);
        _leftClutch.connect(leftClutchOut);
        leftClutchOut.connect(_leftDifferential);


        axleRight.connect(_rightClutch);
        _rightClutch.connect(rightClutchOut);
        rightClutchOut.connect(_rightDifferential);

        #endregion

        #region Connecting Actuators and Brakes to PowerLine

        (_leftGears[0], _leftBrakeHinges[0]) = CreateSideDriveTrainN(_leftDifferential, actuatorLeft1);
        (_leftGears[1], _leftBrakeHinges[1]) = CreateSideDriveTrainN(_leftDifferential, actuatorLeft2);
        (_leftGears[2], _leftBrakeHinges[2]) = CreateSideDriveTrainN(_leftDifferential, actuatorLeft3);
        (_leftGears[3], _leftBrakeHinges[3]) = CreateSideDriveTrainN(_leftDifferential, actuatorLeft4);
        (_leftGears[4], _leftBrakeHinges[4]) = CreateSideDriveTrainN(_leftDifferential, actuatorLeft5);
        (_leftGears[5], _leftBrakeHinges[5]) = CreateSideDriveTrainN(_leftDifferential, actuatorLeft6);

        (_rightGears[0], _rightBrakeHinges[0]) = CreateSideDriveTrainN(_rightDifferential, actuatorRight1);
        (_rightGears[1], _rightBrakeHinges[1]) = CreateSideDriveTrainN(_rightDifferential, actuatorRight2);
        (_rightGears[2], _rightBrakeHinges[2]) = CreateSideDriveTrainN(_rightDifferential, actuatorRight3);
        (_rightGears[3], _rightBrakeHinges[3]) = CreateSideDriveTrainN(_rightDifferential, actuatorRight4);
        (_rightGears[4], _rightBrakeHinges[4]) = CreateSideDriveTrainN(_rightDifferential, actuatorRight5);
        (_rightGears[5], _rightBrakeHinges[5]) = CreateSideDriveTrainN(_rightDifferential, actuatorRight6);
        #endregion

        // Runs only after every gear and brake hinge exists.
        CalculateMass();
        // Starts fully braked. SetBrake reads _brakes.ParkingBrake, so the IXEBrakes component
        // must be found above.
        SetBrake(1);

        initialized = true;
        return true;
    }

    /// <summary>
    /// Disabling tears down the whole power line and rebuilds it, which returns throttle to 0 and
    /// reapplies full brake; enabling defers to the base class.
    /// </summary>
    public override void StartEngine(bool enable)
    {
        if (!enable)
        {
            ResetDriveTrain();
            Initialize();
            return;
        }
        base.StartEngine(enable);
    }

    /// <summary>
    /// Pairs with OnFinishSpawn: this removes a built drive train, and that one rebuilds it only if
    /// it is not built.
    /// </summary>
    public override void OnStartSpawn()
    {
        if (!initialized)
            return;

        ResetDriveTrain();
    }

    public override void OnFinishSpawn()
    {
        if (initialized)
            return;
        Initialize();
    }

    /// <summary>
    /// Resets the drive train.
    /// </summary>
    void ResetDriveTrain()
    {
        // The brake hinges were added to the simulation directly rather than to the power line, so
        // each of the twelve is removed separately. The engine is disposed because Initialize
        // creates a new one.
        GetSimulation().remove(_powerLine);
        foreach (var hinge in _leftBrakeHinges)
            GetSimulation().remove(hinge);
        foreach (var hinge in _rightBrakeHinges)
            GetSimulation().remove(hinge);
        _combustionEngine.Dispose();
        initialized = false;
    }

    /// <summary>
    /// Six slots per side, matching the six wheel branches; new arrays are made on every
    /// Initialize.
    /// </summary>
    private void InitArray()
    {
        _leftGears = new Gear[6];
        _rightGears = new Gear[6];
        _leftBrakeHinges = new agx.Hinge[6];
        _rightBrakeHinges = new agx.Hinge[6];
    }

    private void SetLeftTrackAnimValue(float speed)
    {
        // The animator's "Speed" value is signed: direction times the cached normalized speed.
        leftTrackAnim.SetFloat("Speed", speed);
    }

    private void SetRightTrackAnimValue(float speed)
    {
        rightTrackAnim.SetFloat("Speed", speed);
    }
    /// <summary>
    /// Brakes all wheels with same value
    /// </summary>
    /// <param name="value">0 - 1</param>
    public override void SetBrake(float value)
    {
        brakeValue = value;
        bool enable = brakeValue > 0f || this._brakes.ParkingBrake;
        double brakeForce = (this._brakes.ParkingBrake ? 2.0f : brakeValue) * 1.05E+6f;
        foreach (var hinge in _leftBrakeHinges)
        {
            hinge.getMotor1D().setEnable(enable);
            hinge.getMotor1D().setSpeed(0);
            hinge.getMotor1D().setForceRange(new RangeReal(-brakeForce, brakeForce));
        }

        foreach (var hinge in _rightBrakeHinges)
        {
            hinge.getMotor1D().setEnable(enable);
            hinge.getMotor1D().setSpeed(0);
            hinge.getMotor1D().setForceRange(new RangeReal(-brakeForce, brakeForce));
        }

    }

    /// <summary>
    /// Brakes left and right wheels with different value
    /// </summary>
    /// <param name="left">0 - 1</param>
    /// <param name="right">0 - 1</param>
    public void SetBrake(float left, float right)
    {
        float brakeForceLeft = left * 1.05E+6f;
        float brakeForceRight = right * 1.05E+6f;

        foreach (var hinge in _leftBrakeHinges)
        {
            hinge.getMotor1D().setEnable(left > 0f);
            hinge.getMotor1D().setSpeed(0);
            hinge.getMotor1D().setForceRange(new RangeReal(-brakeForceLeft, brakeForceLeft));
        }

        foreach (var hinge in _rightBrakeHinges)
        {
            hinge.getMotor1D().setEnable(right > 0f);
            hinge.getMotor1D().setSpeed(0);
            hinge.getMotor1D().setForceRange(new RangeReal(-brakeForceRight, brakeForceRight));
        }

    }

    /// <summary>
    /// The upper bound is _maxRPM in rabbit mode, else _middleRpms. Throttle is scaled from 0..1
    /// onto _minRPM..that bound, or 0 when the engine is off. Lerp moves customRPM by a deltaTime /
    /// rpmAnimModifier fraction of the gap each frame.
    /// </summary>
    protected override void CalculateCustomRPM()
    {
        float maxValue = _rabbitTurtleComponent.IsRabbitModeActive ? _maxRPM : _middleRpms;
        desiredRPM = IsEngineStarted() ? Utils.MathUtils.Scale(NormalizedThrotle, 0, 1f, _minRPM, maxValue) : 0f;
        customRPM = Mathf.Lerp(customRPM, desiredRPM, Time.deltaTime / rpmAnimModifier);
    }
    /// <summary>
    /// Converts m/s to km/h and rounds to one decimal. For example, 2.54 m/s × 3.6 = 9.144; × 10 =
    /// 91.44; rounded to 91; divided by 10 gives 9.1.
    /// </summary>
    public override float GetCurrentSpeed()
    {
        return Mathf.Round(GetSpeedMeterPerSecond() * 3.6f * 10) / 10;
    }

    public float GetSpeedMeterPerSecond()
    {
        // Uses the magnitude of the velocity, so the result is never negative and does not show
        // reverse motion.
        return _bodyRigidbody.LinearVelocity.magnitude;
    }



    /// <summary>
    /// SetClutch runs after SetGearDirectionTracks and overrides its clutch states with a ±0.01
    /// dead band. For example, leftValue 0.005 leaves the left gears at ratio 0.005, but the left
    /// clutch ends up released.
    /// </summary>
    public void SetTracksDirectionAndClutch(float leftValue, float rightValue)
    {
        SetGearDirectionTracks(leftValue, rightValue);
        SetClutch(leftValue, rightValue);
    }

    /// <summary>
    /// Lock or unlock left and right wheels
    /// </summary>
    /// <param name="leftValue"></param>
    /// <param name="rightValue"></param>
    private void SetClutch(float leftValue, float rightValue)
    {
        // Values strictly inside -0.01..0.01 count as zero; everything else engages the clutch.
        _leftClutchBool = leftValue > 0.01f || leftValue < -0.01f;
        _rightClutchBool = rightValue > 0.01f || rightValue < -0.01f;

        _leftClutch.setEngage(_leftClutchBool);
        _rightClutch.setEngage(_rightClutchBool);
    }

    private (agxDriveTrain.Gear, DryClutch, agx.Hinge) CreateSideDriveTrain(Differential differential, agxPowerLine.RotationalActuator actuator)
    {
        agxDriveTrain.Shaft differentialOut = new agxDriveTrain.Shaft();
        agxDriveTrain.Shaft gearOut = new agxDriveTrain.Shaft();
        agxDriveTrain.Shaft clutchOut = new agxDriveTrain.Shaft();

        agxDriveTrain.Gear gear = new agxDriveTrain.Gear();
        gear.setGearRatio(1);

        DryClutch clutch = new DryClutch();
        clutch.setTorqueCapacity(1000.0 * 1000.0);
        clutch.setTimeConstant(2.0);
        clutch.setAutoLock(true);
        clutch.setManualMode(true);
        clutch.setLock(true);


        differential.connect(differentialOut);

        differentialOut.connect(clutch);
        clutch.connect(clutchOut);

        clutchOut.connect(gear);
        gear.connect(gearOut);
        gearOut.connect(actuator);

        agx.Frame brakeFrame = new agx.Frame();

        agx.RigidBody body = gearOut.getRotationalDimension().getOrReserveBody();

        brakeFrame.setLocalRotate(new Quat(Vec3.Z_AXIS(), gearOut.getRotationalDimension().getWorldDirection()));
        agx.Hinge brakeHinge = new agx.Hinge(body, brakeFrame);
        GetSimulation().add(brakeHinge);

        return (gear, clutch, brakeHinge);
    }

    /// <summary>
    /// Builds one wheel branch: side differential → shaft → gear (ratio 1 for now, later -1, 0 or
    /// 1) → shaft → wheel actuator. The brake hinge uses the body reserved for gearOut's rotation.
    /// Its frame is rotated so its Z axis lines up with the shaft's world direction, and it is
    /// created with only that body, so it works against the world.
    /// </summary>
    private (agxDriveTrain.Gear, agx.Hinge) CreateSideDriveTrainN(Differential differential, agxPowerLine.RotationalActuator actuator)
    {
        Shaft differentialOut = new Shaft();
        Shaft gearOut = new Shaft();

        Gear gear = new Gear();
        gear.setGearRatio(1);

        differential.connect(differentialOut);

        differentialOut.connect(gear);
        gear.connect(gearOut);
        gearOut.connect(actuator);

        agx.Frame brakeFrame = new agx.Frame();

        agx.RigidBody body = gearOut.getRotationalDimension().getOrReserveBody();

        brakeFrame.setLocalRotate(new Quat(Vec3.Z_AXIS(), gearOut.getRotationalDimension().getWorldDirection()));
        agx.Hinge brakeHinge = new agx.Hinge(body, brakeFrame);
        GetSimulation().add(brakeHinge);

        return (gear, brakeHinge);
    }

    public override void OnUpdate()
    {
        // The sideways step runs before _normalizedSpeed is refreshed, so the track animators use
        // the previous frame's speed.
        if (IsWorking())
        {
            UpdateSideways();
            SetThrottle();
            _normalizedSpeed = GetNormalizedSpeed();
        }
        else
        {
            // While not working, both sides get direction 0, both clutches are released and full
            // brake is applied.
            SetGearDirectionTracks(0, 0);
            SetBrake(1);
        }
    }
    /// <summary>
    /// Lock or unlock left clutch, useful for turning left and right
    /// </summary>
    /// <param name="enabler"></param>
    void SetLeftClutch(bool enabler)
    {
        // Keeps the inspector flag in step with the real clutch state.
        _leftClutchBool = enabler;
        _leftClutch.setEngage(enabler);
    }

    /// <summary>
    /// Lock or unlock right clutch, useful for turning left and right
    /// </summary>
    /// <param name="enabler"></param>
    void SetRightClutch(bool enabler)
    {
        _rightClutchBool = enabler;
        _rightClutch.setEngage(enabler);
    }

    /// <summary>
    /// Sets gear direction to left and right tracks
    /// </summary>
    /// <param name="gearRange"></param>
    void SetGearDirection(float gearRange)
    {
        _rightGearRange = gearRange;
        _leftGearRange = gearRange;
        _leftGear.setGearRatio(gearRange);
        _rightGear.setGearRatio(gearRange);
    }

    private void UpdateSideways()
    {
        // Only inputs beyond ±0.5 count as a turn; anything between is driven straight.
        int turnInput = Step(NormalizedSidewaysInput, -0.5f, 0.5f);
        int newLeftGearRange = 0;
        int newRightGearRange = 0;

        bool shouldCurve = turnInput != 0;

        // Pedal braking is applied first, so the neutral and default cases below can override it
        // with full brake.
        SetBrake(this._brakes.NormalizedBrake);

        switch (dozerGearBox.leverGear)
        {
            // Forward: a turn stops the track on the inside of the turn and keeps the other at 1.
            // For example, input -0.8 gives turnInput -1, left 0 and right 1.
            case XEGearBox.LeverGears.F:
                newLeftGearRange = turnInput < 0 ? 0 : 1;
                newRightGearRange = turnInput > 0 ? 0 : 1;

                break;
            // Reverse mirrors forward with -1. For example, turnInput -1 gives left -1 and right
            // 0; turnInput 0 gives both sides -1.
            case XEGearBox.LeverGears.R:
                newLeftGearRange = turnInput <= 0 ? -1 : 0;
                newRightGearRange = turnInput >= 0 ? -1 : 0;
                break;
            case XEGearBox.LeverGears.N:
                newLeftGearRange = 0;
                newRightGearRange = 0;
                shouldCurve = false;
                SetBrake(1);
                break;
            default:
                newLeftGearRange = 0;
                newRightGearRange = 0;
                shouldCurve = false;
                SetBrake(1);
                break;
        }

        // The gearbox is told whether a turn is in progress; neutral and unknown levers always
        // report no turn.
        dozerGearBox.isTurning = shouldCurve;

        SetGearDirectionTracks(newLeftGearRange, newRightGearRange);
    }

    /// <summary>
    /// Returns -1 if value under minThreshold, 1 if value above maxThreshold else 0
    /// </summary>
    /// <param name="value"></param>
    /// <param name="minThreshold"></param>
    /// <param name="maxThreshold"></param>
    /// <returns></returns>
    private int Step(float value, float minThreshold, float maxThreshold)
    {
        // The comparisons are strict, so an input of exactly 0.5 or -0.5 returns 0.
        if (value > maxThreshold)
        {
            return 1;
        }
        if (value < minThreshold)
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// Set the two numbers as the gear for the different sides
    /// </summary>
    /// <param name="leftGearRange"></param>
    /// <param name="rightGearRange"></param>
    private void SetGearDirectionTracks(float leftGearRange, float rightGearRange)
    {

        // On a change, the side's clutch is released before its six gear ratios are rewritten, and
        // it is re-engaged only at the end. Values from UpdateSideways are whole numbers, so the
        // float comparison is exact.
        if (_leftGearRange != leftGearRange)
        {
            SetLeftClutch(false);
            _leftGearRange = leftGearRange;
            SetGearValueLeft(_leftGearRange);
        }


        if (_rightGearRange != rightGearRange)
        {
            SetRightClutch(false);
            _rightGearRange = rightGearRange;
            SetGearValueRight(_rightGearRange);
        }

        SetLeftTrackAnimValue(_leftGearRange * _normalizedSpeed);
        SetRightTrackAnimValue(_rightGearRange * _normalizedSpeed);

        if (steeringComponent != null)
        {
            // The steering component gets the requested directions, not the values already stored.
            steeringComponent.SelectSteerDirection(leftGearRange, rightGearRange);
        }

        // Any nonzero direction ends with the clutch engaged, and zero leaves it released, so a
        // side in direction 0 is not driven through its clutch.
        SetLeftClutch(leftGearRange != 0);
        SetRightClutch(rightGearRange != 0);
    }

    void SetThrottle()
    {
        // Throttle is passed straight to the engine with no clamping here.
        _combustionEngine.setThrottle(NormalizedThrotle);
    }

    /// <summary>
    /// Every gear on the side gets the same ratio, so all six wheels share one direction and ratio.
    /// </summary>
    void SetGearValueLeft(float value)
    {
        foreach (var item in _leftGears)
        {
            item.setGearRatio(value);
        }
    }

    void SetGearValueRight(float value)
    {
        foreach (var item in _rightGears)
        {
            item.setGearRatio(value);
        }
    }
}

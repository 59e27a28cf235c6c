// The example: does Unity's part for the dozer (its scene's components, Start and Update) and takes the
// operator's input from standard input, one command a line, printing what the inspector shows after each.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using agxDriveTrain;
using UnityEngine;
using VehicleDynamics;

/// <summary>
/// Every call into the dozer's private state goes through field names held as strings, so renaming
/// a field of DozerDriveTrain breaks CreateDozer and State at run time, not at compile time.
/// </summary>
public static class Program
{
    /// <summary>
    /// Builds a dozer as its scene would and sends it Start, which builds the drive train.
    /// </summary>
    public static DozerDriveTrain CreateDozer()
    {
        // The stub's SendMessage calls Start and Update on components in the order they were added
        // here, DozerDriveTrain last.
        GameObject dozer = new GameObject();
        dozer.AddComponent<DozerGearBox>();
        dozer.AddComponent<XEBrakes>();
        dozer.AddComponent<RabbitTurtleComponent>();
        dozer.AddComponent<ExcavatorWheelsSteering>();
        // The only AGXUnity.RigidBody on the dozer, so summing its bodies' masses gives 38000,
        // which the tests expect in dozer.mass.
        AGXUnity.RigidBody chassis = dozer.AddComponent<AGXUnity.RigidBody>();
        chassis.Mass = 38000;
        DozerDriveTrain driveTrain = dozer.AddComponent<DozerDriveTrain>();
        // These private fields must be set before Start, which builds the drive train; each side
        // gets six wheel constraints.
        SetField(driveTrain, "leftWheels", Wheels());
        SetField(driveTrain, "rightWheels", Wheels());
        SetField(driveTrain, "_bodyRigidbody", chassis);
        SetField(driveTrain, "_middleRpms", 1400f);
        driveTrain.leftTrackAnim = new GameObject().AddComponent<Animator>();
        driveTrain.rightTrackAnim = new GameObject().AddComponent<Animator>();
        // Each wheel sits on a GameObject of its own, so this message reaches only the dozer's own
        // components, not the wheels.
        dozer.SendMessage("Start");
        return driveTrain;
    }

    /// <summary>
    /// Reads a field of the object, as Unity's inspector does.
    /// </summary>
    public static T Field<T>(object target, string name)
    {
        // The cast unboxes, so T must be the field's exact type: Field<double> on a float field
        // throws InvalidCastException.
        return (T)FieldInfo(target, name).GetValue(target);
    }

    /// <summary>
    /// Runs frames of 0.02 s: Unity's Update on the dozer.
    /// </summary>
    public static void Frames(DozerDriveTrain driveTrain, int count)
    {
        for (int i = 0; i < count; i++)
        {
            Time.deltaTime = 0.02f;
            // The stub's SendMessage walks base classes, so DriveTrainController's private Update
            // is found and runs CalculateCustomRPM, then OnUpdate.
            driveTrain.gameObject.SendMessage("Update");
        }
    }

    private static FieldInfo FieldInfo(object target, string name)
    {
        // GetType() is the runtime type, so private fields declared on a base class are not found,
        // while protected ones such as _powerLine are; an unknown name gives null and the caller
        // then throws NullReferenceException.
        return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    }

    private static void SetField(object target, string name, object value)
    {
        FieldInfo(target, name).SetValue(target, value);
    }

    private static AGXUnity.Constraint[] Wheels()
    {
        return Enumerable.Range(0, 6).Select(i => new GameObject().AddComponent<AGXUnity.Constraint>()).ToArray();
    }

    public static void Main()
    {
        DozerDriveTrain driveTrain = CreateDozer();
        GameObject dozer = driveTrain.gameObject;
        XEBrakes brakes = dozer.GetComponent<XEBrakes>();
        DozerGearBox gearBox = dozer.GetComponent<DozerGearBox>();
        RabbitTurtleComponent rabbitTurtle = dozer.GetComponent<RabbitTurtleComponent>();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Runs of spaces collapse; tabs are not separators.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            float[] numbers = new float[words.Length - 1];
            // Invariant culture, so decimals take a dot ("0.5"). One word that fails to parse
            // makes parsed false; with no words after the command, All is true over nothing, so
            // "update" becomes "update 0".
            bool parsed = words.Skip(1).Select((word, i) => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i])).All(ok => ok);
            // A command with numbers is told by how many follow it ("brakes 2"), one with words as written ("lever F").
            switch (parsed ? words[0] + " " + numbers.Length : string.Join(" ", words))
            {
                // Keys by example: "engine on" fails to parse and stays "engine on"; "brakes 0.3
                // 0" becomes "brakes 2"; "lever 1" becomes "lever 1" and falls to default.
                case "engine on": driveTrain.StartEngine(true); break;
                case "engine off": driveTrain.StartEngine(false); break;
                case "lever F": gearBox.leverGear = XEGearBox.LeverGears.F; break;
                case "lever N": gearBox.leverGear = XEGearBox.LeverGears.N; break;
                case "lever R": gearBox.leverGear = XEGearBox.LeverGears.R; break;
                case "park on": brakes.ParkingBrake = true; break;
                case "park off": brakes.ParkingBrake = false; break;
                case "rabbit on": rabbitTurtle.IsRabbitModeActive = true; break;
                case "rabbit off": rabbitTurtle.IsRabbitModeActive = false; break;
                case "steer 1": driveTrain.NormalizedSidewaysInput = numbers[0]; break;
                case "throttle 1": driveTrain.NormalizedThrotle = numbers[0]; break;
                case "brake 1": brakes.NormalizedBrake = numbers[0]; break;
                case "velocity 3": dozer.GetComponent<AGXUnity.RigidBody>().LinearVelocity = new Vector3(numbers[0], numbers[1], numbers[2]); break;
                case "brakes 2": driveTrain.SetBrake(numbers[0], numbers[1]); break;
                case "tracks 2": driveTrain.SetTracksDirectionAndClutch(numbers[0], numbers[1]); break;
                // OnStartSpawn takes the old power line and brake hinges out of the simulation and
                // OnFinishSpawn builds new ones, as the tests check.
                case "respawn 0": driveTrain.OnStartSpawn(); driveTrain.OnFinishSpawn(); break;
                case "update 0": Frames(driveTrain, 1); break;
                // The count is truncated: "update 2.7" runs two frames, "update -1" none.
                case "update 1": Frames(driveTrain, (int)numbers[0]); break;
                // continue skips the state line, so only recognised commands print one.
                default: Console.WriteLine("unknown command or number: " + line); continue;
            }
            Console.WriteLine(State(driveTrain));
        }
    }

    /// <summary>
    /// One line of what the inspector and the AGX stand-in show.
    /// </summary>
    private static string State(DozerDriveTrain driveTrain)
    {
        GameObject dozer = driveTrain.gameObject;
        // Each side shows only its first gear and first brake hinge.
        Func<string, double> ratio = name => Field<Gear[]>(driveTrain, name)[0].gearRatio;
        Func<string, string> clutch = name => Field<DryClutch>(driveTrain, name).engaged ? "in" : "out";
        Func<string, double> brake = name =>
        {
            agx.Motor1D motor = Field<agx.Hinge[]>(driveTrain, name)[0].getMotor1D();
            // A disabled brake motor shows 0 whatever its force range holds.
            return motor.enable ? motor.forceRange.upper : 0;
        };
        return string.Format(CultureInfo.InvariantCulture,
            "tracks {0}/{1} gears {2:0.###}/{3:0.###} clutches {4}/{5} brakes {6}/{7} engine {8} throttle {9:0.##} rpm {10:0} speed {11} km/h anim {12}/{13} turning {14} steer {15}",
            driveTrain.LeftTrackInput, driveTrain.RightTrackInput, ratio("_leftGears"), ratio("_rightGears"),
            clutch("_leftClutch"), clutch("_rightClutch"), brake("_leftBrakeHinges"), brake("_rightBrakeHinges"),
            driveTrain.IsEngineStarted() ? "on" : "off", Field<CombustionEngine>(driveTrain, "_combustionEngine").throttle,
            driveTrain.customRPM, driveTrain.GetCurrentSpeed(), driveTrain.leftTrackAnim.GetFloat("Speed"),
            driveTrain.rightTrackAnim.GetFloat("Speed"), dozer.GetComponent<DozerGearBox>().isTurning,
            dozer.GetComponent<ExcavatorWheelsSteering>().steerDirection);
    }
}

// Stand-in for AGX Dynamics (agx, agxSDK, agxPowerLine, agxDriveTrain), which can't be had here: only
// the members that the dozer's code calls. Each part keeps what it is told, so that the power line that
// the code builds can be read back; nothing here simulates physics.
using System.Collections.Generic;

namespace agx
{
    public class Vec3
    {
        public double x;
        public double y;
        public double z;

        public Vec3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vec3 Z_AXIS()
        {
            return new Vec3(0, 0, 1);
        }
    }

    public class Quat
    {
        public Vec3 from;
        public Vec3 to;

        /// <summary>
        /// The rotation that turns one direction into another.
        /// </summary>
        public Quat(Vec3 from, Vec3 to)
        {
            // Only the two directions are kept; in AGX this constructor computes the quaternion
            // that rotates from into to.
            this.from = from;
            this.to = to;
        }
    }

    public class Frame
    {
        public Quat localRotate;

        public void setLocalRotate(Quat rotation)
        {
            localRotate = rotation;
        }
    }

    public class RigidBody
    {
    }

    public class RangeReal
    {
        public double lower;
        public double upper;

        public RangeReal(double lower, double upper)
        {
            this.lower = lower;
            this.upper = upper;
        }
    }

    public class Motor1D
    {
        public bool enable;
        public double speed;
        public RangeReal forceRange = new RangeReal(0, 0);

        public void setEnable(bool enable)
        {
            this.enable = enable;
        }

        public void setSpeed(double speed)
        {
            this.speed = speed;
        }

        public void setForceRange(RangeReal forceRange)
        {
            this.forceRange = forceRange;
        }
    }

    public class Constraint
    {
        public Hinge asHinge()
        {
            return this as Hinge;
        }
    }

    public class Hinge : Constraint
    {
        public RigidBody body;
        public Frame frame;
        private readonly Motor1D _motor = new Motor1D();

        public Hinge(RigidBody body, Frame frame)
        {
            this.body = body;
            this.frame = frame;
        }

        public Motor1D getMotor1D()
        {
            return _motor;
        }
    }
}

namespace agxSDK
{
    public class Simulation
    {
        public readonly List<object> contents = new List<object>();

        public void add(object item)
        {
            // Only records the object; AGX's Simulation.add puts it into the simulated system.
            contents.Add(item);
        }

        public void remove(object item)
        {
            contents.Remove(item);
        }
    }
}

namespace agxPowerLine
{
    /// <summary>
    /// A part of a power line; connect records which part it drives.
    /// </summary>
    public class Unit
    {
        public readonly List<Unit> outputs = new List<Unit>();

        public void connect(Unit output)
        {
            outputs.Add(output);
        }
    }

    public class PowerLine
    {
        public readonly List<Unit> units = new List<Unit>();

        public void add(Unit unit)
        {
            units.Add(unit);
        }
    }

    public class RotationalActuator : Unit
    {
        public agx.Hinge hinge;

        public RotationalActuator(agx.Hinge hinge)
        {
            this.hinge = hinge;
        }
    }

    public class RotationalDimension
    {
        public agx.Vec3 worldDirection = agx.Vec3.Z_AXIS();
        private agx.RigidBody _body;

        public agx.RigidBody getOrReserveBody()
        {
            return _body ?? (_body = new agx.RigidBody());
        }

        public agx.Vec3 getWorldDirection()
        {
            return worldDirection;
        }
    }
}

namespace agxDriveTrain
{
    using agxPowerLine;

    public class Shaft : Unit
    {
        private readonly RotationalDimension _dimension = new RotationalDimension();

        public RotationalDimension getRotationalDimension()
        {
            return _dimension;
        }
    }

    public class Gear : Unit
    {
        public double gearRatio = 1;

        public void setGearRatio(double gearRatio)
        {
            this.gearRatio = gearRatio;
        }
    }

    public class DryClutch : Unit
    {
        public double torqueCapacity;
        public double timeConstant;
        public bool autoLock;
        public bool manualMode;
        public bool locked;
        public bool engaged;

        public void setTorqueCapacity(double torqueCapacity)
        {
            this.torqueCapacity = torqueCapacity;
        }

        public void setTimeConstant(double timeConstant)
        {
            this.timeConstant = timeConstant;
        }

        public void setAutoLock(bool autoLock)
        {
            this.autoLock = autoLock;
        }

        public void setManualMode(bool manualMode)
        {
            this.manualMode = manualMode;
        }

        public void setLock(bool locked)
        {
            this.locked = locked;
        }

        public void setEngage(bool engaged)
        {
            this.engaged = engaged;
        }
    }

    public class Differential : Unit
    {
        public bool locked;

        public void setLock(bool locked)
        {
            this.locked = locked;
        }
    }

    public class TorqueConverter : Unit
    {
    }

    public class CombustionEngineParameters
    {
    }

    public class CombustionEngine : Unit
    {
        public CombustionEngineParameters parameters;
        public double throttle;
        public bool disposed;
        private bool _enable = true;

        public CombustionEngine(CombustionEngineParameters parameters)
        {
            this.parameters = parameters;
        }

        public void setThrottle(double throttle)
        {
            this.throttle = throttle;
        }

        public void setEnable(bool enable)
        {
            _enable = enable;
        }

        public bool getEnable()
        {
            return _enable;
        }

        public void Dispose()
        {
            // Only sets a flag; in AGX's .NET bindings Dispose releases the native object.
            disposed = true;
        }
    }
}

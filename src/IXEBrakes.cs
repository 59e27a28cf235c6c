/*
 * Read-only parking brake and brake pedal, which XEBrakes implements with setters.
 */
namespace VehicleDynamics
{
    public interface IXEBrakes
    {
        bool ParkingBrake { get; }
        float NormalizedBrake { get; }
    }
}

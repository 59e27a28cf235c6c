/*
 * Read-only rabbit mode flag, which RabbitTurtleComponent implements with a setter.
 */
namespace VehicleDynamics
{
    public interface IRabbitTurtleComponent
    {
        bool IsRabbitModeActive { get; }
    }
}

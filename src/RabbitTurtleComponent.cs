using UnityEngine;

namespace VehicleDynamics
{
    /// <summary>
    /// The rabbit/turtle switch: fast or slow engine speed.
    /// </summary>
    public class RabbitTurtleComponent : MonoBehaviour, IRabbitTurtleComponent
    {
        /// <summary>
        /// Off, that is turtle, by default; in the tests rabbit raises the desired rpm to 2000.
        /// </summary>
        public bool IsRabbitModeActive { get; set; }
    }
}

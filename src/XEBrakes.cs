using UnityEngine;

namespace VehicleDynamics
{
    /// <summary>
    /// The brake pedal (0 - 1) and the parking brake lever.
    /// </summary>
    public class XEBrakes : MonoBehaviour, IXEBrakes
    {
        public bool ParkingBrake { get; set; }
        /// <summary>
        /// Both start off; nothing clamps the pedal to 0 - 1.
        /// </summary>
        public float NormalizedBrake { get; set; }
    }
}

using UnityEngine;

namespace VehicleDynamics
{
    /// <summary>
    /// The gear lever: forward, neutral or reverse.
    /// </summary>
    public class XEGearBox : MonoBehaviour
    {
        public enum LeverGears
        {
            F,
            N,
            R
        }

        /// <summary>
        /// Starts in neutral, which the tests show stops the tracks and brakes fully.
        /// </summary>
        public LeverGears leverGear = LeverGears.N;
    }
}

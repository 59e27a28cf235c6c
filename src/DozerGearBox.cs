using agxDriveTrain;
using UnityEngine;

namespace VehicleDynamics
{
    /// <summary>
    /// The dozer's gearbox: the gear of its power line and whether it is turning.
    /// </summary>
    public class DozerGearBox : XEGearBox
    {
        [SerializeField] private float _gearRatio = 1;

        public Gear gear;
        public bool isTurning;

        /// <summary>
        /// Makes a new gear with the gearbox's ratio.
        /// </summary>
        public void Initialize()
        {
            // Each call replaces the gear, so whatever holds the old one keeps it; the ratio
            // defaults to 1.
            gear = new Gear();
            gear.setGearRatio(_gearRatio);
        }
    }
}

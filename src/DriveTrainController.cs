using agxDriveTrain;
using agxPowerLine;
using UnityEngine;

namespace VehicleDynamics.AGX
{
    /// <summary>
    /// Base of the AGX drive trains: holds the power line and its engine, and drives them every frame.
    /// </summary>
    public abstract class DriveTrainController : AGXUnity.ScriptComponent
    {
        protected PowerLine _powerLine;
        protected CombustionEngine _combustionEngine;
        [SerializeField] protected CombustionEngineParameters _engineParameters = new CombustionEngineParameters();
        [SerializeField] protected float _minRPM = 700;
        [SerializeField] protected float _maxRPM = 2000;
        [SerializeField] protected float _maxSpeedKmh = 11;

        public float desiredRPM;
        /// <summary>
        /// What the RPM gauge shows.
        /// </summary>
        public float customRPM;
        /// <summary>
        /// Seconds the RPM gauge takes to follow the engine.
        /// </summary>
        public float rpmAnimModifier = 0.5f;
        public float mass;

        public virtual void StartEngine(bool enable)
        {
            // This base version throws NullReferenceException if called before the engine is
            // built.
            _combustionEngine.setEnable(enable);
        }

        public bool IsEngineStarted()
        {
            // Before the engine exists this gives false rather than throwing.
            return _combustionEngine != null && _combustionEngine.getEnable();
        }

        public bool IsWorking()
        {
            return IsEngineStarted();
        }

        public float GetNormalizedSpeed()
        {
            // Clamped to 0 - 1: 5.5 km/h with the default 11 gives 0.5; anything above 11 gives 1.
            return Mathf.Clamp01(GetCurrentSpeed() / _maxSpeedKmh);
        }

        /// <summary>
        /// Sums the mass of the rigid bodies of the vehicle.
        /// </summary>
        public void CalculateMass()
        {
            // Reset first so repeated calls don't add up; only rigid bodies on this game object
            // count.
            mass = 0;
            foreach (AGXUnity.RigidBody body in gameObject.GetComponents<AGXUnity.RigidBody>())
            {
                mass += body.Mass;
            }
        }

        public abstract void SetBrake(float value);

        public abstract float GetCurrentSpeed();

        public abstract void OnStartSpawn();

        public abstract void OnFinishSpawn();

        public abstract void OnUpdate();

        protected abstract void CalculateCustomRPM();

        private void Update()
        {
            // Update is private and called by name each frame; the gauge is worked out before the
            // subclass's update.
            CalculateCustomRPM();
            OnUpdate();
        }
    }
}

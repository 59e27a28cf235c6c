// Stand-in for AGXUnity, the Unity plug-in of AGX Dynamics, which can't be had here: only the members
// that the dozer's code and the example call. Components keep what they are told; nothing moves.
using UnityEngine;

namespace AGXUnity
{
    public class ScriptComponent : MonoBehaviour
    {
        private static readonly agxSDK.Simulation _simulation = new agxSDK.Simulation();
        private bool _initialized;

        /// <summary>
        /// The one simulation that all components share.
        /// </summary>
        public static agxSDK.Simulation GetSimulation()
        {
            return _simulation;
        }

        /// <summary>
        /// Initializes the component once and returns it.
        /// </summary>
        public T GetInitialized<T>() where T : ScriptComponent
        {
            _initialized = _initialized || Initialize();
            return this as T;
        }

        protected virtual bool Initialize()
        {
            return true;
        }

        private void Start()
        {
            GetInitialized<ScriptComponent>();
        }
    }

    public class Constraint : ScriptComponent
    {
        public agx.Constraint Native;

        protected override bool Initialize()
        {
            Native = new agx.Hinge(new agx.RigidBody(), new agx.Frame());
            return true;
        }
    }

    public class RigidBody : ScriptComponent
    {
        public float Mass;
        public Vector3 LinearVelocity;
    }
}

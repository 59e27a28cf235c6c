using System;
using UnityEngine;

namespace VehicleDynamics
{
    /// <summary>
    /// Keeps the direction the tracks steer in.
    /// </summary>
    public class ExcavatorWheelsSteering : MonoBehaviour
    {
        /// <summary>
        /// -1 left, 0 straight, 1 right.
        /// </summary>
        public int steerDirection;

        /// <summary>
        /// The vehicle turns to the side of the slower track.
        /// </summary>
        public void SelectSteerDirection(float left, float right)
        {
            // Tracks 0 and 1 give -1, left; equal speeds give 0; NaN makes Math.Sign throw.
            steerDirection = Math.Sign(left - right);
        }
    }
}

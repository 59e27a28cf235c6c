/*
 * A MonoBehaviour with no members of its own; it adds nothing.
 */
using UnityEngine;

namespace VehicleDynamics.AGX
{
    public class ExcavatorController : MonoBehaviour
    {
    }
}

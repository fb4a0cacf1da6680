/*
 * Stand-in for the one component of the Rewired input library that the game's projectiles carry: a
 * spinner the plug-in reverses and speeds up. It only holds values.
 */
using UnityEngine;

namespace Rewired.ComponentControls.Effects
{
    public class RotateAroundAxis : MonoBehaviour
    {
        public bool reverse;
        public float slowRotationSpeed = 1f;
    }
}

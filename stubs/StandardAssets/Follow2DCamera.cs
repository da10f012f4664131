// Stand-in for the engine's standard 2D assets (namespace UnityStandardAssets._2D): Follow2DCamera
// moves its object toward the target's x/y in LateUpdate, keeping its own z. damping is a time
// constant in seconds: 0 snaps, otherwise about 63% of the gap is closed every `damping` seconds.
using System;
using UnityEngine;

namespace UnityStandardAssets._2D
{
    public class Follow2DCamera : MonoBehaviour
    {
        public Transform target;
        public float damping = 1f;

        private void LateUpdate()
        {
            if (target == null) return;
            Vector3 from = transform.position;
            Vector3 goal = new Vector3(target.position.x, target.position.y, from.z);
            float t = damping <= 0f ? 1f : 1f - (float)Math.Exp(-Time.deltaTime / damping);
            transform.position = Vector3.Lerp(from, goal, t);
        }
    }
}

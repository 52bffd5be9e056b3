// Stand-in for the Unity engine (not rebuilt here): no physics simulation; Rigidbody keeps its pose on its transform, raycasts hit nothing.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Nothing moves a body: velocities are only stored, and FixedStep sleeps a body five steps
    /// after its last wake-up, where Unity sleeps it by low energy.
    /// </summary>
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezePosition = 14,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126
    }


    public class Rigidbody : Component
    {
        const int AwakeSteps = 5;
        int awakeFor = AwakeSteps;
        Vector3 m_Velocity, m_AngularVelocity;

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; WakeUp(); } }
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; WakeUp(); } }
        public RigidbodyConstraints constraints { get; set; }
        public Vector3 centerOfMass { get; set; }
        public bool isKinematic { get; set; }

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        /// <summary>
        /// Moves at once; Unity moves the body in the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) { transform.position = position; }

        public void WakeUp() { awakeFor = AwakeSteps; }
        public void Sleep() { awakeFor = 0; m_Velocity = Vector3.zero; m_AngularVelocity = Vector3.zero; }
        public bool IsSleeping() { return awakeFor <= 0; }


        internal void FixedStep()
        {
            if (awakeFor > 0 && --awakeFor == 0) Sleep();
        }
    }

    public class Collider : Component
    {
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get { return null; } }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            return false;
        }


        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return new RaycastHit[0];
        }
    }
}

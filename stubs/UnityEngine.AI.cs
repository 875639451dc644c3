// Stand-in for Unity's navigation (UnityEngine.AI): an agent walks straight toward its destination at its speed,
// one step each frame, and stops at its stopping distance. Written from the calls in src/.
using System;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        private Vector3 _destination;
        private bool _hasDestination;

        public NavMeshAgent()
        {
            PhysicsWorld.Hook();
        }

        public float speed { get; set; } = 3.5f;
        // Velocity changes at once: acceleration is kept but not applied.
        public float acceleration { get; set; } = 8f;
        public float radius { get; set; } = 0.5f;
        public float baseOffset { get; set; }
        public float stoppingDistance { get; set; }
        public Vector3 velocity { get; private set; }

        public Vector3 destination
        {
            get => _hasDestination ? _destination : transform.position;
            set
            {
                _destination = value;
                _hasDestination = true;
            }
        }

        internal void Step(float dt)
        {
            if (this == null || !enabled || !gameObject.activeInHierarchy || !_hasDestination)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 toTarget = _destination - transform.position;
            float distance = toTarget.magnitude;
            if (distance <= stoppingDistance || distance < 1e-4f || dt <= 0f)
            {
                velocity = Vector3.zero;
                return;
            }
            Vector3 direction = toTarget / distance;
            float step = MathF.Min(speed * dt, distance - stoppingDistance);
            transform.position += direction * step;
            velocity = direction * (step / dt);
            Vector3 facing = new Vector3(direction.x, 0f, direction.z);
            if (facing.sqrMagnitude > 1e-8f)
            {
                transform.rotation = Quaternion.LookRotation(facing);
            }
        }
    }

    /// <summary>Carves nothing: agents walk straight lines.</summary>
    public class NavMeshObstacle : Behaviour
    {
    }
}

// Stand-in for Unity's NavMeshAgent (UnityEngine): no navmesh; the agent walks straight to its destination at its speed and stops within stoppingDistance.
namespace UnityEngine
{
    public class NavMeshAgent : Behaviour
    {
        Vector3 target;
        bool stopped;

        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; }
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool hasPath { get; private set; }
        /// <summary>
        /// Never assigned, so it always reads false, where Unity can set it once the current path
        /// is no longer valid.
        /// </summary>
        public bool isPathStale { get; private set; }
        public Vector3 velocity { get; private set; }

        public Vector3 destination
        {
            get { return hasPath ? target : transform.position; }
            set { SetDestination(value); }
        }

        public float remainingDistance
        {
            get { return hasPath ? Vector3.Distance(transform.position, target) : 0f; }
        }

        public bool SetDestination(Vector3 target)
        {
            this.target = target;
            hasPath = true;
            // This sets hasPath and returns true at once, with no check that the point can be
            // reached. Unity may report pathPending while it computes the path.
            return true;
        }

        public void Stop()
        {
            stopped = true;
            velocity = Vector3.zero;
        }

        public void Resume()
        {
            stopped = false;
        }

        public void ResetPath()
        {
            hasPath = false;
            velocity = Vector3.zero;
        }

        public bool Warp(Vector3 newPosition)
        {
            transform.position = newPosition;
            ResetPath();
            return true;
        }

        private void Update()
        {
            velocity = Vector3.zero;
            if (!hasPath || stopped)
            {
                return;
            }
            Vector3 to = target - transform.position;
            float left = to.magnitude - stoppingDistance;
            if (left <= 0f)
            {
                return;
            }
            Vector3 dir = to / to.magnitude;
            float step = Mathf.Min(speed * Time.deltaTime, left);
            velocity = Time.deltaTime > 0f ? dir * (step / Time.deltaTime) : Vector3.zero;
            if (updatePosition)
            {
                transform.position += dir * step;
            }
            if (updateRotation && (dir.x != 0f || dir.z != 0f))
            {
                // Faces the direction at once, where Unity turns the agent at its angularSpeed.
                transform.rotation = Quaternion.LookRotation(new Vector3(dir.x, 0f, dir.z));
            }
        }
    }
}

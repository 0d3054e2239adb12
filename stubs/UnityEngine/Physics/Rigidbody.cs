// Stand-in for Unity's Rigidbody (UnityEngine): integrates forces, torques, gravity and drag on the fixed step (semi-implicit Euler); a static collider on its way stops it (Physics.Move).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2
    }

    public enum RigidbodyInterpolation
    {
        None = 0, Interpolate = 1, Extrapolate = 2
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0, Continuous = 1, ContinuousDynamic = 2
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// This stub fixes the threshold, unlike Unity, where each body sets its own through
        /// Rigidbody.sleepThreshold.
        /// </summary>
        const float SleepThreshold = 0.005f;
        const float SleepDelay = 0.4f;

        float massValue = 1f;
        Vector3 linearVelocity, angularVel;
        // Accumulated until the next step: forces (N), torques (N·m), impulses (N·s) and angular impulses.
        Vector3 forceSum, torqueSum, impulseSum, angularImpulseSum;
        bool comSet, inertiaSet;
        Vector3 comValue, inertiaValue = Vector3.one;
        Quaternion inertiaRotValue = Quaternion.identity;
        int massPropsStep = -1;
        bool sleeping;
        float stillTime;

        public Rigidbody()
        {
            Physics.Register(this);
        }

        public float mass
        {
            get { return massValue; }
            set
            {
                massValue = Math.Max(1e-7f, value);
                massPropsStep = -1;
            }
        }

        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public bool detectCollisions { get; set; } = true;
        /// <summary>
        /// Integrate reads neither this nor collisionDetectionMode, so in this stub the transform
        /// changes only at each step, unlike Unity, which uses these settings to smooth the
        /// transform between steps and to choose continuous collision detection.
        /// </summary>
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public Vector3 velocity
        {
            get { return linearVelocity; }
            set
            {
                linearVelocity = value;
                WakeIf(value != Vector3.zero);
            }
        }

        public Vector3 angularVelocity
        {
            get { return angularVel; }
            set
            {
                angularVel = value;
                WakeIf(value != Vector3.zero);
            }
        }

        // Like Unity 4, a place set on the body reaches the transform at the next physics step,
        // unless the transform is moved first (then the transform's place stands).
        Vector3 movedTo, movedFrom;
        bool moving;

        public Vector3 position
        {
            get { return moving ? movedTo : transform.position; }
            set
            {
                movedTo = value;
                movedFrom = transform.position;
                moving = true;
            }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        // Local to the body (position and rotation, no scale). Until set, the center of the colliders' box.
        public Vector3 centerOfMass
        {
            get
            {
                UpdateMassProps();
                return comValue;
            }
            set
            {
                comSet = true;
                comValue = value;
            }
        }

        public Vector3 worldCenterOfMass
        {
            get { return transform.position + transform.rotation * centerOfMass; }
        }

        // Diagonal inertia; until set, a solid box the size of the colliders' box (or a 1 m sphere without colliders) of this mass.
        public Vector3 inertiaTensor
        {
            get
            {
                UpdateMassProps();
                return inertiaValue;
            }
            set
            {
                inertiaSet = true;
                inertiaValue = value;
            }
        }

        public Quaternion inertiaTensorRotation
        {
            // Stays identity until set, even for colliders whose principal axes are turned, unlike
            // Unity, which derives this rotation from the colliders.
            get { return inertiaRotValue; }
            set { inertiaRotValue = value; }
        }

        // ---- forces ----
        public void AddForce(Vector3 force)
        {
            AddForce(force, ForceMode.Force);
        }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic || !IsFinite(force))
            {
                return;
            }
            switch (mode)
            {
                case ForceMode.Force: forceSum += force; break;
                case ForceMode.Acceleration: forceSum += force * massValue; break;
                case ForceMode.Impulse: impulseSum += force; break;
                case ForceMode.VelocityChange: impulseSum += force * massValue; break;
            }
            WakeIf(force != Vector3.zero);
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode)
        {
            AddForce(transform.rotation * force, mode);
        }

        public void AddRelativeForce(float x, float y, float z)
        {
            AddRelativeForce(new Vector3(x, y, z), ForceMode.Force);
        }

        public void AddTorque(Vector3 torque)
        {
            AddTorque(torque, ForceMode.Force);
        }

        // Acceleration and VelocityChange ignore the inertia, as in Unity.
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (isKinematic || !IsFinite(torque))
            {
                return;
            }
            switch (mode)
            {
                case ForceMode.Force: torqueSum += torque; break;
                case ForceMode.Acceleration: torqueSum += ScaleByInertia(torque); break;
                case ForceMode.Impulse: angularImpulseSum += torque; break;
                case ForceMode.VelocityChange: angularImpulseSum += ScaleByInertia(torque); break;
            }
            WakeIf(torque != Vector3.zero);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position)
        {
            AddForceAtPosition(force, position, ForceMode.Force);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            if (isKinematic || !IsFinite(force) || !IsFinite(position))
            {
                return;
            }
            // As PhysX does: the torque of the force about the center of mass, in the same mode.
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return linearVelocity + Vector3.Cross(angularVel, worldPoint - worldCenterOfMass);
        }

        // ---- sleeping ----
        public void Sleep()
        {
            sleeping = true;
            linearVelocity = Vector3.zero;
            angularVel = Vector3.zero;
            ClearAccumulators();
        }

        public void WakeUp()
        {
            sleeping = false;
            stillTime = 0f;
        }

        public bool IsSleeping()
        {
            return sleeping;
        }

        void WakeIf(bool condition)
        {
            if (condition)
            {
                WakeUp();
            }
        }

        // ---- simulation ----
        static bool IsFinite(Vector3 v)
        {
            return !float.IsNaN(v.x) && !float.IsNaN(v.y) && !float.IsNaN(v.z) && !float.IsInfinity(v.x) && !float.IsInfinity(v.y) && !float.IsInfinity(v.z);
        }

        void ClearAccumulators()
        {
            forceSum = torqueSum = impulseSum = angularImpulseSum = Vector3.zero;
        }

        Quaternion PrincipalRotation
        {
            get { return transform.rotation * inertiaRotValue; }
        }

        Vector3 ScaleByInertia(Vector3 worldVector)
        {
            Quaternion pr = PrincipalRotation;
            Vector3 l = Quaternion.Inverse(pr) * worldVector;
            return pr * Vector3.Scale(l, inertiaTensor);
        }

        Vector3 ApplyInverseInertia(Vector3 worldVector)
        {
            Quaternion pr = PrincipalRotation;
            Vector3 l = Quaternion.Inverse(pr) * worldVector;
            Vector3 i = inertiaTensor;
            l = new Vector3(i.x > 0f ? l.x / i.x : 0f, i.y > 0f ? l.y / i.y : 0f, i.z > 0f ? l.z / i.z : 0f);
            return pr * l;
        }

        // Center and inertia from the box around this body's colliders, in the body's frame.
        void UpdateMassProps()
        {
            if (comSet && inertiaSet || massPropsStep == Physics.stepCount || gameObject == null)
            {
                return;
            }
            massPropsStep = Physics.stepCount;
            Transform t = transform;
            Quaternion inv = Quaternion.Inverse(t.rotation);
            Vector3 pos = t.position;
            bool any = false;
            Bounds box = new Bounds();
            foreach (Collider c in gameObject.GetComponentsInChildren<Collider>())
            {
                PhysShape s;
                if (c.isTrigger || c is WheelCollider || !c.IsLive || !(c.attachedRigidbody == this) || !c.GetShape(out s))
                {
                    continue;
                }
                // A sphere or capsule collider counts here as the box around it, so a lone sphere
                // of radius r gets 2/3·m·r² per axis, unlike Unity, which gives a solid sphere
                // 2/5·m·r².
                foreach (Vector3 corner in s.Corners())
                {
                    Vector3 l = inv * (corner - pos);
                    if (!any)
                    {
                        box = new Bounds(l, Vector3.zero);
                        any = true;
                    }
                    else
                    {
                        box.Encapsulate(l);
                    }
                }
            }
            if (!comSet)
            {
                // Unity instead weighs each collider by its volume, so with colliders of unequal
                // size its center of mass differs from this box center.
                comValue = any ? box.center : Vector3.zero;
            }
            if (!inertiaSet)
            {
                float m = massValue;
                if (any)
                {
                    Vector3 s = box.size;
                    float floor = m * 1e-4f;
                    inertiaValue = new Vector3(
                        Math.Max(floor, m / 12f * (s.y * s.y + s.z * s.z)),
                        Math.Max(floor, m / 12f * (s.x * s.x + s.z * s.z)),
                        Math.Max(floor, m / 12f * (s.x * s.x + s.y * s.y)));
                }
                else
                {
                    inertiaValue = Vector3.one * (0.4f * m * 0.25f);
                }
            }
        }

        internal void Integrate(float dt)
        {
            Transform t = transform;
            if (moving)
            {
                moving = false;
                if (t.position == movedFrom)
                {
                    t.position = movedTo;
                }
            }
            if (isKinematic || sleeping)
            {
                ClearAccumulators();
                return;
            }
            bool pushed = forceSum != Vector3.zero || torqueSum != Vector3.zero || impulseSum != Vector3.zero || angularImpulseSum != Vector3.zero;
            Vector3 g = useGravity ? Physics.gravity : Vector3.zero;
            float invMass = 1f / massValue;

            linearVelocity += (forceSum * invMass + g) * dt + impulseSum * invMass;
            linearVelocity *= Mathf.Clamp01(1f - drag * dt);

            if (torqueSum != Vector3.zero || angularImpulseSum != Vector3.zero)
            {
                angularVel += ApplyInverseInertia(torqueSum * dt + angularImpulseSum);
            }
            angularVel *= Mathf.Clamp01(1f - angularDrag * dt);
            float w = angularVel.magnitude;
            if (w > maxAngularVelocity && w > 0f)
            {
                angularVel *= maxAngularVelocity / w;
                w = maxAngularVelocity;
            }
            ClearAccumulators();

            Quaternion rot = t.rotation;
            Vector3 com = centerOfMass;
            Vector3 worldCom = t.position + rot * com;
            if (w > 0f)
            {
                rot = Quaternion.Normalize(Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVel / w) * rot);
                t.rotation = rot;
            }
            // Turned about the center of mass, then moved, stopping at the static colliders on the way.
            Vector3 from = worldCom - rot * com;
            t.position = from;
            t.position = Physics.Move(this, from, from + linearVelocity * dt, ref linearVelocity, dt);

            // Unity puts a body to sleep once it has been nearly still, with nothing pushing it, for a while.
            float energy = 0.5f * (linearVelocity.sqrMagnitude + angularVel.sqrMagnitude);
            // Because of the gravity test, a body with useGravity on never falls asleep here while
            // Physics.gravity is nonzero, unlike Unity, where a body resting under gravity does
            // sleep.
            if (!pushed && g == Vector3.zero && energy < SleepThreshold)
            {
                stillTime += dt;
                if (stillTime >= SleepDelay)
                {
                    Sleep();
                }
            }
            else
            {
                stillTime = 0f;
            }
        }

        // Resting on points of a surface (r from the center of mass; n the surface's normal), its weight holds the
        // body from turning into the surface: the turn about the outermost point it presses slows by up to the
        // weight's moment about that point (a stronger turn tips it over the point).
        internal void HoldOn(List<Vector3> points, Vector3 n, float dt)
        {
            Vector3 tilt = angularVel - n * Vector3.Dot(angularVel, n);
            float rate = tilt.magnitude;
            if (rate < 1e-6f || isKinematic)
            {
                return;
            }
            Vector3 axis = tilt / rate;
            float lever = 0f;
            foreach (Vector3 r in points)
            {
                lever = Math.Max(lever, -Vector3.Dot(Vector3.Cross(axis, r), n));
            }
            float weight = useGravity ? Math.Max(0f, -Vector3.Dot(Physics.gravity, n)) * massValue : 0f;
            angularVel -= axis * Math.Min(rate, weight * lever * dt / Vector3.Dot(axis, ScaleByInertia(axis)));
        }

        // Used by joints: this body takes a pose and the motion of the body it is fixed to.
        internal void FollowPose(Vector3 pos, Quaternion rot, Rigidbody leader, bool withRotation)
        {
            Transform t = transform;
            if (withRotation)
            {
                t.rotation = rot;
            }
            t.position = pos;
            linearVelocity = leader.GetPointVelocity(worldCenterOfMass);
            if (withRotation)
            {
                angularVel = leader.angularVelocity;
            }
            if (!leader.sleeping)
            {
                WakeUp();
            }
        }
    }
}

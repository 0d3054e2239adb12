// Stand-in for Unity's joints (UnityEngine): keep their settings; a FixedJoint (and a ConfigurableJoint with locked motions) makes its body follow the connected body.
using System;

namespace UnityEngine
{
    [RequireComponent(typeof(Rigidbody))]
    public class Joint : Component
    {
        // The body's pose in the connected body's frame, taken at the first physics step after connectedBody is set.
        internal sealed class Capture
        {
            public Rigidbody body;
            public Vector3 localPos;
            public Quaternion localRot;
        }

        Rigidbody connected;
        internal readonly Capture capture = new Capture();

        public Joint()
        {
            Physics.Register(this);
        }

        public Rigidbody connectedBody
        {
            get { return connected; }
            set
            {
                connected = value;
                capture.body = null;
            }
        }

        public Vector3 anchor { get; set; }
        public Vector3 connectedAnchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;

        // Which parts of the pose this joint holds: none (a state holder), position only, or position and rotation.
        internal virtual bool LocksPosition
        {
            get { return false; }
        }

        internal virtual bool LocksRotation
        {
            get { return false; }
        }

        internal Rigidbody Body
        {
            get { return gameObject != null ? gameObject.GetComponent<Rigidbody>() : null; }
        }

        internal bool Active
        {
            get
            {
                Rigidbody rb = Body;
                return !destroyed && LocksPosition && rb != null && !rb.isKinematic && connected != null && gameObject.activeInHierarchy;
            }
        }

        internal void CaptureIfNeeded()
        {
            if (!Active || capture.body == connected)
            {
                return;
            }
            Transform c = connected.transform, b = Body.transform;
            Quaternion inv = Quaternion.Inverse(c.rotation);
            capture.body = connected;
            capture.localPos = inv * (b.position - c.position);
            capture.localRot = inv * b.rotation;
        }

        internal void Apply()
        {
            if (!Active || capture.body != connected)
            {
                return;
            }
            Transform c = connected.transform;
            Body.FollowPose(c.position + c.rotation * capture.localPos, c.rotation * capture.localRot, connected, LocksRotation);
        }
    }

    public class FixedJoint : Joint
    {
        internal override bool LocksPosition
        {
            get { return true; }
        }

        internal override bool LocksRotation
        {
            get { return true; }
        }
    }

    /// <summary>
    /// Unity's SpringJoint pulls its body toward the connected anchor. This one adds no spring
    /// settings and locks nothing, so it never moves its body.
    /// </summary>
    public class SpringJoint : Joint
    {
    }

    public class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion yMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;
        public JointDrive angularXDrive { get; set; }
        public JointDrive angularYZDrive { get; set; }
        public RotationDriveMode rotationDriveMode { get; set; }
        public Quaternion targetRotation { get; set; } = Quaternion.identity;

        /// <summary>
        /// Limited counts as Free here, and a joint with only some axes locked holds nothing. Unity
        /// instead constrains each axis on its own.
        /// </summary>
        internal override bool LocksPosition
        {
            get { return xMotion == ConfigurableJointMotion.Locked && yMotion == ConfigurableJointMotion.Locked && zMotion == ConfigurableJointMotion.Locked; }
        }

        internal override bool LocksRotation
        {
            get { return angularXMotion == ConfigurableJointMotion.Locked && angularYMotion == ConfigurableJointMotion.Locked && angularZMotion == ConfigurableJointMotion.Locked; }
        }
    }

    public enum ConfigurableJointMotion
    {
        Locked = 0, Limited = 1, Free = 2
    }

    public enum RotationDriveMode
    {
        XYAndZ = 0, Slerp = 1
    }

    public enum JointDriveMode
    {
        None = 0, Position = 1, Velocity = 2, PositionAndVelocity = 3
    }

    public struct JointDrive
    {
        public JointDriveMode mode { get; set; }
        public float positionSpring { get; set; }
        public float positionDamper { get; set; }
        public float maximumForce { get; set; }
    }

    public struct SoftJointLimit
    {
        public float limit { get; set; }
        public float spring { get; set; }
        public float damper { get; set; }
        public float bounciness { get; set; }
    }
}

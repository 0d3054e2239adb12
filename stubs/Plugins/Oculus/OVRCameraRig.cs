// Stand-in for the Oculus Utilities' OVRCameraRig: keeps a camera on each eye anchor (direct children LeftEyeAnchor and RightEyeAnchor); with no headset the eye poses stay at rest.
using UnityEngine;

public class OVRCameraRig : MonoBehaviour
{
    public bool rotationEnable = true;
    public bool positionTrackerEnable = true;

    public Transform leftEyeAnchor { get; private set; }
    public Transform rightEyeAnchor { get; private set; }

    // The tracked eye poses in the rig's space; at rest without a headset.
    public OVRPose leftEye { get { return RestPose(); } }
    public OVRPose rightEye { get { return RestPose(); } }

    protected virtual void Awake()
    {
        leftEyeAnchor = EnsureAnchor("LeftEyeAnchor");
        rightEyeAnchor = EnsureAnchor("RightEyeAnchor");
    }

    protected virtual void Start()
    {
        UpdateAnchors();
    }

    protected virtual void Update()
    {
        MainUpdate(Time.deltaTime);
    }

    public void MainUpdate(float deltaTime)
    {
        UpdateAnchors();
    }

    public virtual void UpdateAnchors()
    {
        if (leftEyeAnchor == null || rightEyeAnchor == null)
        {
            return;
        }
        ApplyPose(leftEyeAnchor, leftEye);
        ApplyPose(rightEyeAnchor, rightEye);
    }

    void ApplyPose(Transform anchor, OVRPose pose)
    {
        // Since both eye poses always come from RestPose, these flags change nothing here: either
        // branch sets an identity rotation and a zero position, whereas the Oculus Utilities apply
        // the headset's tracked pose.
        anchor.localRotation = rotationEnable ? pose.orientation : Quaternion.identity;
        anchor.localPosition = positionTrackerEnable ? pose.position : Vector3.zero;
    }

    static OVRPose RestPose()
    {
        OVRPose pose = new OVRPose();
        pose.position = Vector3.zero;
        pose.orientation = Quaternion.identity;
        return pose;
    }

    Transform EnsureAnchor(string anchorName)
    {
        Transform anchor = transform.Find(anchorName);
        if (anchor == null)
        {
            anchor = new GameObject(anchorName).transform;
            anchor.parent = transform;
            anchor.localPosition = Vector3.zero;
            anchor.localRotation = Quaternion.identity;
        }
        if (anchor.GetComponent<Camera>() == null)
        {
            anchor.gameObject.AddComponent<Camera>();
        }
        return anchor;
    }
}

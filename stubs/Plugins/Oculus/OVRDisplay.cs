// Stand-in for the Oculus Utilities' OVRDisplay: the head-mounted display, which is never present.
public class OVRDisplay
{
    public bool mirrorMode;

    public bool isPresent
    {
        get { return false; }
    }

    // Without a headset there is no tracked pose to recenter.
    public void RecenterPose()
    {
    }
}

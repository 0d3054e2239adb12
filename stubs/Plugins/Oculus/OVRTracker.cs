// Stand-in for the Oculus Utilities' OVRTracker: the positional tracking sensor, which is never present.
public class OVRTracker
{
    public bool isPresent
    {
        get { return false; }
    }
}

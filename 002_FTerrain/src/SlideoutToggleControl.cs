/*
 * Keeps a panel's slide-out tweens proportional to the panel's size. Setup caches the panel, its
 * tweens and its size. Each size change rescales every tween's start and end points from the
 * previous size to the new one, then records the new size for the next change.
 */
using UnityEngine;

public class SlideoutToggleControl : MonoBehaviour
{
	private dfPanel panel;
	private dfTweenGroup tweenGroup;
    private dfTweenVector3[] tweens;
    public Vector2 previousSize;
    private bool toggle;
    public dfPanel mainPanel;
   
    public Vector2 origSize;
   
    private bool settedUp = false;

	public Vector2 editResolution = new Vector2(1024,768);
	
	 Vector2 resRatio;
	float resRatioStart;
	float resRatioActual;
	float aspecRatioRelative;

    public void Setup()
    {
        panel = GetComponent<dfPanel>();
        tweens = GetComponents<dfTweenVector3>();
        previousSize = new Vector2(panel.Width, panel.Height);
        origSize = previousSize;
        settedUp = true;
    }

    public void Awake()
    {
        if (!settedUp)
        {
            Setup(); 
        }
    }
	
	public void Start()
	{
		tweenGroup = GetComponent<dfTweenGroup>();
	}

    public void OnSizeChanged(dfControl control, Vector2 value)
    {
        // A size change can arrive before Awake has run, so setup happens on demand.
        if (!settedUp)
        {
           Setup();
        }
		
		resRatioStart = (float)editResolution.x/ (float)editResolution.y;
		resRatioActual = (float) value.x / (float) value.y;
		aspecRatioRelative = (float) resRatioStart / (float)resRatioActual;
		
			for(int i=0; i < tweens.Length; i++)
			{
				tweens[i].StartValue = ReTarget(tweens[i].StartValue, previousSize, value);
				tweens[i].EndValue = ReTarget(tweens[i].EndValue, previousSize, value);		
			}
		
		// This must follow the loop: updating it first would make every ratio 1 and leave the
		// tweens unscaled.
		previousSize = value;
    }

    public Vector3 ReTarget(Vector3 target, Vector2 startSize, Vector2 newSize)
    {
		
		
        float gRatiox = (target.x / startSize.x);
        float gRatioy = (target.y / startSize.y);
        // Example: target (100,50) rescaled from size (200,100) to (400,300) gives (200,150), and
        // z becomes 0.
        Vector3 tempStart = new Vector3(newSize.x * gRatiox, newSize.y*gRatioy);
        return tempStart;
    }
}

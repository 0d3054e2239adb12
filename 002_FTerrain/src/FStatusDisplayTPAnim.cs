/*
 * Shows a 0 to 1 status as a frame of a sprite animation that counts down as the value rises, and
 * can switch the bar object off at the empty end. Setup fills in whichever of anim and statusBar
 * is missing from the other, defaulting to this object.
 */
using UnityEngine;

public class FStatusDisplayTPAnim : FStatusDisplay
{
    public int availableFrames;

    public TPSpriteAnimationEx anim;
    private float tfc;

    public bool disableBarObjWhenEmpty;
    public GameObject statusBar;


    public void Awake()
    {
        Setup();
    }

    public void Setup()
    {
        if (anim == null)
        {
            if (statusBar != null)
            {
                anim = statusBar.GetComponent<TPSpriteAnimationEx>();
            }
            else
            {
                statusBar = gameObject;
                anim = statusBar.GetComponent<TPSpriteAnimationEx>();
            }
        }
        else
        {
            if (statusBar == null)
            {
                statusBar = anim.gameObject;
            }
        }

        if (anim == null)
        {
            return;
        }
    }

    public override void UpdateStatus(float vl)
    {
        base.UpdateStatus(vl);

        // With availableFrames 9, a value of 0.5 gives frame 5, 1.0 gives frame 0, and 0 gives 10,
        // which is past the last frame and counts as empty.
        tfc = Mathf.Round((availableFrames + 1) * (1-vl));

        if (tfc > availableFrames)
        {
            if (disableBarObjWhenEmpty && statusBar != null)
            {
                statusBar.SetActive(false);
            }
            return;
        }

        // A later non-empty value reactivates a bar that was switched off earlier.
        if (!statusBar.active)
        {
            statusBar.SetActive(true);
        }

        anim.GoToAndStop( (int)tfc );
    }
}

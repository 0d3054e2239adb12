/*
 * Renders a 0 to 1 status on a dfSprite as a fill amount, a colour band and an animation frame,
 * each switched on by its own flag. UpdateStatus clamps the value, passes it to the base class,
 * then redraws only when the status has moved more than statusUpdateStep since the last redraw, or
 * has changed at all within a step of 0 or 1. This throttles small updates while still letting the
 * display reach both ends.
 */
using UnityEngine;

public class FStatusDisplayDF : FStatusDisplay
{
    public int availableFrames;

    public dfSprite _dfSprite;

    public dfSprite[] controlled;

    public float statusUpdateStep = 0.1f;
    private float tfc;

    public bool disableBarObjWhenEmpty;
    public GameObject statusBar;

    private float lastStatusStep;

    public bool updateFillRate;
    public bool updateColors;
    public bool isAnimated;

    public dfSpriteAnimation anim;

    public int totalFrames;
    public bool animStartFromMin;

    public void Awake()
    {
        Setup();
    }

    public void Setup()
    {
    }

    public override void UpdateStatus(float vl)
    {
        vl = Mathf.Clamp01(vl);

        base.UpdateStatus(vl);

        // With a step of 0.1 and a last redraw at 0.5, an actualStatus of 0.55 is skipped and 0.62
        // redraws; a value of 0.93 lies in the top band and redraws on any change.
        if ((Mathf.Abs(actualStatus-lastStatusStep) > statusUpdateStep) || 
            (vl >= (1- statusUpdateStep) && actualStatus != lastStatusStep) || 
            (vl <= statusUpdateStep && actualStatus != lastStatusStep)) 
        {
            lastStatusStep = actualStatus;

            // Every visual update needs _dfSprite, even the animation, which drives anim instead.
            if (_dfSprite != null)
            {
                if (updateFillRate)
                {
                    _dfSprite.FillAmount = vl;
                }

                if (updateColors)
                {
                    UpdateColors(vl);
                }

                if (isAnimated)
                {
                    UpdateAnimation(vl);
                }
            }
        }
    }

    private int lastColorId;
    private int wantedColorId;

    public void UpdateAnimation(float vl)
    {
        if (animStartFromMin)
        {
            // Maps the value onto frames 0 to totalFrames: with totalFrames 9, a value of 0.5
            // gives round(5.0) = 5, and 1.0 gives 10, which is clamped to 9. The other branch uses
            // 1 - vl, so a full value lands on frame 0.
            tfc = Mathf.Round((totalFrames + 1) * vl);
            if (tfc > totalFrames)
            {
                anim.setFrame(totalFrames);
            }
            else
            {
                anim.setFrame( (int)tfc );
            }
        } else {
            tfc = Mathf.Round((totalFrames + 1) * (1-vl));
            if (tfc > totalFrames)
            {
                anim.setFrame(totalFrames);
            }
            else
            {
                anim.setFrame( (int)tfc );
            }
        }
    }

    public void UpdateColors(float vl)
    {
        tmpStat = GetStatusInfo(vl);

        // Colours are applied only when the looked-up status entry changes, so repeated values in
        // the same band skip this work.
        if (tmpStat != lastStatus)
        {
            lastStatus = tmpStat;

            if (_dfSprite != null)
            {
                _dfSprite.Color = lastStatus.color;
                _dfSprite.Opacity = lastStatus.color.a / 255f;

                if (controlled != null)
                {
                    for (int i = 0; i < controlled.Length; i++ )
                    {
                        if (controlled[i] != null)
                        {
                            // Controlled sprites receive only the colour, not the opacity; null
                            // entries are skipped.
                            controlled[i].Color = lastStatus.color;
                        }
                    }
                }
            }
        }
    }

}

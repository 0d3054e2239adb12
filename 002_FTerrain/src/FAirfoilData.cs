/*
 * Stores airfoil curves as a ScriptableObject. GetCL reads the lift coefficient from the CLonAlpha
 * curve at an angle of attack, and New creates an in-memory instance.
 */
using UnityEngine;

public class FAirfoilData : ScriptableObject
{
    public AnimationCurve CLonAlpha = new AnimationCurve();
    public AnimationCurve silhouetteTop = new AnimationCurve();
    public AnimationCurve silhouetteBot = new AnimationCurve();


    public static FAirfoilData New()
    {
        return ScriptableObject.CreateInstance<FAirfoilData>();
    }

    public float GetCL(float angleOfAttack)
    {
        return CLonAlpha.Evaluate(angleOfAttack);
    }
    
}

/*
 * Applies the configured force to the assigned Rigidbody on every physics step while addForce is
 * on.
 */
using UnityEngine;
public class FForceTester : MonoBehaviour
{

    public Rigidbody rigid;
    public Vector3 force;
    public bool addForce;
    public ForceMode mode;
    public QualitySettings tmpQ;
    public void FixedUpdate()
    {
        if(addForce&&rigid!=null)
        {
            rigid.AddForce(force, mode);
            
        }
    }
}

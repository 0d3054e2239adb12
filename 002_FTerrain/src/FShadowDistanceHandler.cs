using UnityEngine;

public class FShadowDistanceHandler : MonoBehaviour
{
    public static FShadowDistanceHandler instance;

    public Vector2 shadowRange;                     //X = min (HIGH) y = max (LOW)
    public float maxHeight;                         //The height from which we start to reduce shadow

    public LayerMask layerMask;                     //The layerMask for the raycast
    public bool usePlayerSpeed;                     //Do we want to use the Player Speed?
    public float playerSpeedBias;                   //How much does the playerSpeed affect the shadow range?

    public Vector2 speedRange;                      //X=min Y=MAX

    public float updateEvery = .5f;           //How often do we update the shadow distance?
    float nextUpdateTime;                           //When should we update the shadow distance?

    float prevDist;                                 //Previous Shadow Distance

    public void Awake()
    {
        instance = this;
    }

    void Update()
    {

        // Runs at most once per updateEvery seconds, and only once a camera exists.
        if (Time.time > nextUpdateTime && GameController.actualFCamera != null)
        {
            nextUpdateTime = Time.time + updateEvery;

            // The upper bound is taken from MainController each tick, so the serialized y is
            // overwritten.
            shadowRange.y = MainController.maxShadowDistance;
            float shadowDelta = shadowRange.y - shadowRange.x;

            float factor = 0f;                              //Default factor
            float actualHeight = 0f;                        //Default Height

            actualHeight = GameController.actualFCamera.currentHeightFromGround;
            actualHeight = Mathf.Clamp(actualHeight, 0f, maxHeight);
            // 0 at ground level, 1 at or above maxHeight; maxHeight must be nonzero.
            factor = actualHeight / maxHeight;

            if (usePlayerSpeed && GameController.localPlayer != null && GameController.localPlayer.actualVehicle != null)
            {
                //Get Velocity we want to use
                float playerSpeed = GameController.localPlayer.actualVehicle.thisRigidbodyVelocityMagnitude;

                playerSpeed = Mathf.Clamp(playerSpeed, speedRange.x, speedRange.y);

                playerSpeed -= speedRange.x;
                // Speed maps to 0..1 across speedRange, then bias scales it; e.g. range (10,50),
                // speed 30, bias 0.4 adds 0.2.
                float deenvarmentDelta = speedRange.y - speedRange.x;

                factor = factor + ((playerSpeed / deenvarmentDelta)) * playerSpeedBias;
            }

            factor = Mathf.Clamp01(factor);

            // Range (20,100) with factor 0.25 gives 40.
            actualHeight = shadowRange.x + factor * (shadowDelta);

            // QualitySettings is written only when the distance changes.
            if (actualHeight != prevDist)
            {
                actualHeight = Mathf.Clamp(actualHeight, shadowRange.x, shadowRange.y);
                QualitySettings.shadowDistance = actualHeight;

                prevDist = actualHeight;
            }

        }
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    
}

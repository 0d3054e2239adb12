using UnityEngine;

//Dual Input Propeller Engine: Allows control of Propeller Engine by one or two inputs.

public class DualInputPropellerEngine : PropellerEngine
{
    public InputId inputId2;                            //Second input of axis to be tracked. Uses InputId enum
    public FDualInputEngineInputType input2Type;        //How should the second input affect the first one?
    public FInputChannel input2;                        //Target input channel
    public float input2Multiplier = 1.0f;               //Default is 1 for Max input of both is 1 for max

    public bool stabilizeTorque = true;                 //If true, the engine will attempt to stop torque on the root object if there is no input movement
    public int torqueStabilizationInputId = 1;          //Which input (0 = main, 1 = second) must be neutral for stabilization to apply
    public float torqueStabilizationSpeed = 10.0f;      //Strength of stabilization



    //Setup Input channels
    public override void SetupInput()
    {
        base.SetupInput();

        if (controller.player != null && !privateInput)
        {
            input2 = controller.player.GetInput(inputId2);
        }

        if (input != null && input2 != null)
        {
            inputActive = true;
        }
    }

    //Process input in the same way as the parent PropellerEngine.ProcessInput would, but add a second input channel
    public override void ProcessInput()
    {
        if (!inputActive)
            return;

            // Reset so that without fuel the target is zero and throttle eases down to it.
            dInput = 0;

        if (HasFuel())
        {
            float MainInput = input.GetValue() * inputMultiplier;
            float SecondaryInput = input2.GetValue();


            // && binds before ||, so only id 0 checks the main input and only id 1 the second. Any
            // other id never stabilizes.
            bool neutralInput = torqueStabilizationInputId == 0 && MainInput == 0 || torqueStabilizationInputId == 1 && SecondaryInput == 0;
            if (stabilizeTorque && neutralInput)
            {
                float dot = rootRigidbody.angularVelocity.y;

                if (Mathf.Abs(dot) > 0)
                {
                    // Correction grows with yaw rate and total mass.
                    MainInput += torqueStabilizationSpeed * Mathf.Sign(torqueVector.y) * dot * controller.totalMass * Time.deltaTime;
                }
            }


            // Second input scales thrust down. Example: main 0.8, second 0.5, multiplier 1 gives
            // 0.8 * (1 - 0.5) = 0.4. If second plus trim times multiplier exceeds 1, the factor
            // turns negative and reverses thrust.
            dInput = (MainInput + input.trimValue + scriptableInput) *
                    (1 - ((SecondaryInput + input2.trimValue) * input2Multiplier));

            dInput = Mathf.Clamp(dInput, -1, 1);
        }

        actualThrottle = Mathf.Lerp(actualThrottle, dInput, Time.fixedDeltaTime * engineLerp);

        if (negativeForce == false && actualThrottle < 0.0f)
        {
            actualThrottle = 0.0f;
        }
    }
}

/*
 * Serializable per-difficulty settings with three Vector3 multipliers, one per axis for input,
 * rotation and inertia stabilization.
 */
using System;
using UnityEngine;

[Serializable]
public class StabilizationSettings
    {
    [Serializable]
    public class InputAxisStabilizationSettings
    {
        public InputId inputId;
        public float defaultSensibility = 1f;
    }

        public FDifficultyMode difficultyMode;
        public Vector3 inputStabilization;     //   Multiplies the user input
        public Vector3 rotationStabilization;  //   Multiplies the rotation stabilization
        public Vector3 inertiaStabilization;   //   Multiplies the inertia stabilization

        public StabilizationSettings() { }

        /// <summary>
        /// Copies field by field; the Vector3 fields are structs, so the copies are independent
        /// values.
        /// </summary>
        public StabilizationSettings(StabilizationSettings input)
        {
            difficultyMode = input.difficultyMode;
            inputStabilization = input.inputStabilization;
            rotationStabilization = input.rotationStabilization;
            inertiaStabilization = input.inertiaStabilization;
        }

        /// <summary>
        /// Shows the difficulty mode's name.
        /// </summary>
        public override string ToString()
        {
            return String.Format(difficultyMode.ToString());
        }
    }

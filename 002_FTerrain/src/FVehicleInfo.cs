/*
 * Serializable catalogue entry that adds a vehicle type, a main class, extra subclasses, livery
 * names and supported difficulty modes to FGameItemBase. The three checks test a class against the
 * main class only, main then subclasses, or subclasses only.
 */
using System;
using UnityEngine;


[System.Serializable]
public class FVehicleInfo : FGameItemBase {
    public FVehicleType vehicleType;
    public FVehicleClass vehicleClass;
    public FVehicleClass[] subClasses;

    public string[] availableLiveries;

    public FDifficultyMode[] supportedDifficultyModes;

    public bool CheckMainClass(FVehicleClass cl) {
        if (cl == vehicleClass) {
            return true;
        }
        return false;
    }

    public bool GeneralCheckClass(FVehicleClass cl) {
        if (cl == vehicleClass) {
            return true;
        }

        for (int i = 0; i < subClasses.Length; i++) {
            if (cl == subClasses[i]) {
                return true;
            }
        }

        return false;
    }

    public bool CheckSubclass(FVehicleClass cl) {
        for (int i = 0; i < subClasses.Length; i++) {
            if (cl == subClasses[i]) {
                return true;
            }
        }

        return false;
    }
}

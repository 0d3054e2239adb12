/*
 * A named setting that carries both a float and a string value; the copy constructor duplicates
 * all three fields from another instance.
 */
using UnityEngine;
[System.Serializable]
public class FGeneralSettingObj
{
    public string name;
    public float value;
    public string stringValue;


    public FGeneralSettingObj()
    { }

    public FGeneralSettingObj(FGeneralSettingObj or)
    {
        this.name = or.name;
        this.value = or.value;
        this.stringValue = or.stringValue;
    }

    
}

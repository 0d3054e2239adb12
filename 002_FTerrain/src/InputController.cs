/*
 * Holds per-channel input state. Each FInputChannel turns raw axis or button readings into a
 * clamped float and a bool, or toggles like a switch. It pushes the value to an onInput action and
 * to a list of InputDelegate wrappers. Readings enter through SetValue, CAxisUpdate or CKeyUpdate.
 * The Get methods add trim, user sensitivity and a directly set cInputValue when read.
 * Unreliable-synced channels write one four-byte float to a RawBuffer and read it back through
 * NetSetValue. JoyNameAssociator and FInputRCRates are plain serializable settings holders.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[System.Serializable]
public class FInputChannel
{
    public string name;
    public bool active;

	public bool isPlayerInput;
    public FInputSyncType syncType;
    public float cInputValue; //intended for "frameless" virtual joystick, which pass values directly without using Input Manager virtual buttons/axis
    public InputId inputId; //conventional input lib index (in case needed for remoteing)
    public string description;
    public bool positiveOnlyAxis; //input axis contain only positive value
    public bool joyAdditiveAxis; // update axis only on get, resetting it's value to 0 (used to convert joy button to axis)
    public bool getKeyOnPc; //use getJoyAxisAsButton on pc
    public KeyCode inputKey;
    public float fValue;// raw input proceced to be nice to use (negative/positive sign convention, up or down err -1,0,1/0,1)
    public bool bValue; //raw input proceced to be boolean
    public float trimValue;
    public bool isARealAxis;
    public string inputManagerAxisName;
    public float trimmedFInput;
    public InputValueType type; //if Switch, this channel will work as bool, one press switching it's state. Otherwise, it will work as a simple button
    public List<InputDelegate> registeredObjects;
    public bool debug;
    public float sensitivity = 1f;
    public float userSensibility = 1f;

    public bool customAxis;
    public bool invert, positiveOnlyInput;
    public float gravity, dead;
    public bool snap;
    public float raw_value;
    public bool buttonUp;
    float keyEndTime;


    public bool isJoyAxisButton;

    public Action<float> onInput = null;

    public FInputChannel()
    {
        sensitivity = 1f;
        userSensibility = 1f;
    }
    /// <summary>
    /// Copies configuration and current values, but not name, cInputValue, raw_value, onInput or
    /// the axis-name fields. With copyCallbacks the delegate list is shared by reference, so
    /// registering on either channel affects both.
    /// </summary>
    public FInputChannel(FInputChannel original, bool copyCallbacks)
    {
        active = original.active;
        syncType = original.syncType;
        inputId = original.inputId;
        description = original.description;
        positiveOnlyAxis = original.positiveOnlyAxis;
        joyAdditiveAxis = original.joyAdditiveAxis;
        getKeyOnPc = original.getKeyOnPc;
        inputKey = original.inputKey;
        fValue = original.fValue;
        bValue = original.bValue;
        trimValue= original.trimmedFInput;
        type = original.type;
        
        if (copyCallbacks) {
            registeredObjects = original.registeredObjects;
        }
        debug = original.debug;
        customAxis = original.customAxis;
        invert = original.invert;
        gravity = original.gravity;
        sensitivity = original.sensitivity;
        userSensibility = original.userSensibility;
        dead = original.dead;
        snap = original.snap;
    }

    public FInputChannel(int id)
    {
        inputId = (InputId)id;
        // Enum-to-string gives the member name, or the bare number when id matches no named
        // InputId.
        name = "" + inputId;
    }

    public void RegisterDelegate(InputDelegate dgt)
    {
        // A null or empty list is replaced with a fresh one before adding.
        if (registeredObjects == null || registeredObjects.Count == 0) {
            registeredObjects = new List<InputDelegate>();
            registeredObjects.Add(dgt);
        }
        else {
            registeredObjects.Add(dgt);
        }
    }


    public void RemoveDelegate(InputDelegate gmr)
    {
        if (registeredObjects == null) {return;}
        for (ti = 0; ti < registeredObjects.Count; ti++)
        {
            InputDelegate _gmr = registeredObjects[ti];
            if (_gmr != null && _gmr == gmr)
            {
                registeredObjects.Remove(_gmr);
            }
        }

    }

    public float GetValueUntrimmed()
    {
        return Mathf.Clamp(fValue * userSensibility + cInputValue, -1f, 1f);
    }

    public float GetValue()
    {
        // Example: fValue 0.5, trimValue 0.1, userSensibility 1.5, cInputValue 0.2 gives 0.6 * 1.5
        // + 0.2 = 1.1, clamped to 1.
        return Mathf.Clamp((fValue + trimValue)* userSensibility + cInputValue, -1f,1f);
    }
    public float GetUserInputOnlyValue()
    {
        return Mathf.Clamp((fValue + trimValue) * userSensibility, -1f, 1f);
    }

    public bool GetBoolValue()
    {
        return bValue;
    }
    public void NetSetValue(float val)
    {
        // Inverse of the userSensibility multiply in the Get methods: 0.6 received with
        // userSensibility 2 stores 0.3.
        fValue = val / userSensibility;
    }
    bool CheckTarget(InputDelegate dgt)
    {
        for (ti = 0; ti < registeredObjects.Count; ti++)
        {
            if (registeredObjects[ti] != null && registeredObjects[ti] == dgt)
            {
                return false;
            }
        }
        return true;
    }
    int ti;

    public void DelegateCommunicate()
    {
        // Listeners get the raw fValue, without trim or sensitivity: onInput first, then each
        // non-null registered delegate in list order.
        if (onInput != null) {
            onInput.Invoke(fValue);
        }
        if (registeredObjects != null) {
            for (ti = 0; ti < registeredObjects.Count; ti++) {
                if (registeredObjects[ti] != null) {
                    registeredObjects[ti].Communicate(fValue);
                }
            }
        }
    }


    float prevValue;
    public void SetValue(float vl)
    {
        // prevValue is recorded before any change so the notify check at the end can detect a
        // change.
        prevValue = fValue;
        raw_value = vl;
        if (positiveOnlyInput) {
            vl = Mathf.Clamp(vl, 0f, 1f);
        }

        // Switch channels skip the axis mapping; HandleSwitch sets both values and notifies.
        if (type == InputValueType.Switch)
        {
            HandleSwitch(vl);
            return;
        }
		
        if (!joyAdditiveAxis) {
            if (positiveOnlyAxis) {
                // Remaps -1..1 to 0..1: -1 gives 0, 0 gives 0.5, 1 gives 1.
                tmpVl = (vl + 1f) / 2f;
            }
            else {
                tmpVl = vl;
            }
        }
        else {
            // Additive mode integrates the input. Held at 1 with sensitivity 2, fValue climbs
            // about 2 per second of unscaled time (about 0.033 per frame at 60 fps) until clamped.
            tmpVl = fValue + vl * Time.unscaledDeltaTime * sensitivity;
            if (positiveOnlyAxis) {
                tmpVl = Mathf.Clamp01(tmpVl);
            }
            else {
                tmpVl = Mathf.Clamp(tmpVl, -1f, 1f);
            }
        }

        fValue = Mathf.Clamp(tmpVl, -1f, 1f);
        
        // bValue follows the incoming value, not fValue, so in additive mode it shows whether the
        // input is held right now.
        if (vl <= 0f) {
            bValue = false;
        } else {
            bValue = true;
        }
        // Notifies on any change and on every call while fValue is positive. A held positive value
        // therefore repeats each call, while a steady zero or negative value is sent once.
        if (fValue != prevValue || fValue > 0f)
        {
            DelegateCommunicate();
        }
    }

    public void SetValue(bool vl)
    {
        // true becomes 1 and false 0.
        SetValue(Convert.ToInt32(vl));
    }

    public void SetCInput(float vl)
    {
        cInputValue = vl;
    }

    bool switchLock;
    public void ForceSwitch(bool st)
    {
        // Clears the lock, and if the switch is on, toggles it off through HandleSwitch, which
        // also notifies delegates.
        switchLock = false;
        if (bValue)
        {
            HandleSwitch(1f);
        }
    }
	
	/// <summary>
	/// Toggles on the rising edge only: the first positive value flips bValue and sets the lock,
	/// and further positive values are ignored until a zero unlocks it. The sequence 1,1,0,1
	/// toggles twice. Negative values neither toggle nor unlock.
	/// </summary>
	public void HandleSwitch(float vl)
    {
        if (switchLock && vl == 0f)
        {
            switchLock = false;
            return;
        }

        if (vl > 0f && !switchLock)
        {
            switchLock = true;
            bValue = !bValue;
            fValue = Convert.ToInt32(bValue);
            DelegateCommunicate();
        }
    }

    float tmpVl;
    bool lerpingBack;
    float lerpDir;
    public void CAxisUpdate(float vl, float deltaTime)
    {
        // Without customAxis the reading goes straight to SetValue. Otherwise vl acts as a rate:
        // fValue moves by vl * sensitivity * deltaTime.
        if (!customAxis) {
            SetValue(vl);
            return;
        }
        tmpVl = fValue;

        // With no input and gravity above 1, the value returns toward zero at gravity units per
        // second.
        if (vl == 0f && tmpVl != 0f && gravity > 1f) {
            if (!lerpingBack) {
                lerpingBack = true;
                // Direction is fixed when the return starts so an overshoot past zero is caught
                // below. Example: fValue 0.5, gravity 3, deltaTime 0.1 steps to 0.2, then to -0.1,
                // which snaps to 0.
                lerpDir = Mathf.Sign(tmpVl) * -1f;
            }
            tmpVl += lerpDir * gravity * deltaTime;
            
            if (lerpDir > 0 && tmpVl >= 0) {
                tmpVl = 0;
                lerpingBack = false;
            }
            else if (lerpDir < 0 && tmpVl <= 0) {
                tmpVl = 0;
                lerpingBack = false;
            }

            tmpVl = Mathf.Clamp(tmpVl, -1f, 1f);
        }
        else {
            lerpingBack = false;
            tmpVl = Mathf.Clamp(fValue + vl * sensitivity * deltaTime, -1f, 1f);
        }
        // The result still passes through SetValue, so its clamping, mapping and notification
        // rules apply.
        SetValue(tmpVl);
    }

    public void CKeyUpdate(bool pressed, float actualTime)
    {
        // Forwards the key state to SetValue as 1 or 0.
        if (pressed)
        {
            SetValue(pressed);
        }
        else
        {
            SetValue(false);
        }
    }



    /// <summary>
    /// Bytes this channel adds to a sync packet: four (one float) for Unreliable only, matching
    /// what Serialize writes. An unknown sync type throws.
    /// </summary>
    public int SerializedLength()
    {
        int length = 0;
        switch (syncType)
        {
            case FInputSyncType.NoSync: /*Not synched, so no extra data*/ break;
            case FInputSyncType.Unreliable: length = length + 4; break;
            case FInputSyncType.Reliable: /*requires rpc, so no extra data*/break;
            default: throw new System.NotImplementedException("Invalid sync type");
        }
        return length;
    }

    public void Serialize(RawBuffer stream)
    {
        switch (syncType)
        {
            case FInputSyncType.NoSync: /*Not synched, so no extra data*/ break;
            // Sends the full GetValue result, including trim and cInputValue.
            case FInputSyncType.Unreliable: stream.Serialize(GetValue()); break;
            case FInputSyncType.Reliable: /*requires rpc, so no extra data*/break;
            default: throw new System.NotImplementedException("Invalid sync type");
        }
    }

    public void Unserialize(RawBuffer stream)
    {

        switch (syncType)
        {
            case FInputSyncType.NoSync: /*Not synched, so no extra data*/ break;
            // Reads the float back in the order Serialize wrote it. Other sync types read nothing,
            // so the stream position stays put for them.
            case FInputSyncType.Unreliable: float input = 0f; stream.Unserialize(ref input); NetSetValue(input); break;
            case FInputSyncType.Reliable: /*requires rpc, so no extra data*/break;
            default: throw new System.NotImplementedException("Invalid sync type");
        }
    }
}

[System.Serializable]
public class JoyNameAssociator {
    public string[] joystickNames;
    public string inputConfigurationName;
    public ThrottleType throttleType;

}

[System.Serializable]
public class FInputRCRates
{
    /// <summary>
    /// All rates default to 1.
    /// </summary>
    public FInputController.InputRateType type;

    public float pitchRate = 1f;
    public float rollRate = 1f;
    public float yawRate = 1f;
    public float throttleRate = 1f;

}

[System.Serializable]
public class InputDelegate
{
    public string name;
    public inputDelegate dgt;
    public InputDelegate(inputDelegate d)
    {
        dgt = d;
    }
    /// <summary>
    /// Forwards the value to the wrapped callback, doing nothing when it is null.
    /// </summary>
    public void Communicate(float vl)
    {
        if (dgt != null)
        {
            dgt(vl);
        }
    }
}

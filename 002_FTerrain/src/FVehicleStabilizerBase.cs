/*
 * Common base for vehicle stabilizers. It keeps the rigidbody, transform and current settings, and
 * chooses settings by difficulty. Setup stores the references and registers for MainController
 * difficulty changes. UpdateStabilizer runs the overridable update only while the object is on.
 * Difficulty changes go through FindSettingForDifficulty and ApplyStabilizationSettings, which
 * subclasses override, and are ignored while customSetting is set.
 */
using UnityEngine;


public class FVehicleStabilizerBase : FVehicleObject
{
    protected Rigidbody rootRigidbody;
    protected Transform thisTransform;

    public StabilizationSettings CurrentSettings { get { return currentSettings; } }
    public FDifficultyMode actualDifficulty;
    protected StabilizationSettings currentSettings;
    protected bool customSetting;

    protected override void Internal_RegisterEvents()
    {
        base.Internal_RegisterEvents();

        MainController.onDifficultyModeChange += OnDifficultyModeChange;
    }
    
    protected override void Internal_DeregisterEvents()
    {
        base.Internal_DeregisterEvents();

        MainController.onDifficultyModeChange -= OnDifficultyModeChange;
    }
    
    /// <summary>
    /// The base object setup must come first, because the controller it receives is read by
    /// Internal_Setup overrides.
    /// </summary>
    public void Setup(Rigidbody _rigidbody, VehicleController cnt)
    {
        base.Setup(cnt);
        Internal_Setup(_rigidbody, cnt);
    }

    protected virtual void Internal_Setup(Rigidbody _rigidbody, VehicleController cnt)
    {
        rootRigidbody = _rigidbody;
        thisTransform = transform;
        
        RegisterEvents();
    }

    /// <summary>
    /// Reapplies the global difficulty (Pro for a remote player), which also resets the subclass PIDs through
    /// ApplyStabilizationSettings.
    /// </summary>
    public override void CReset()
    {
        base.CReset();    
        // A player that is neither local nor network-local is remote and always gets Pro.
        if (controller != null && controller.player != null && !controller.player.isLocal && !controller.player.isNetworkLocal)
        {
            SetDifficultyMode(FDifficultyMode.Pro);
        }
        else
        {
            SetDifficultyMode(MainController.actualDifficulty);
        }
    }
    
    public void UpdateStabilizer()
    {
        if(!on){
            return;
        }
        Internal_UpdateStabilizer();
    }

    protected virtual void Internal_UpdateStabilizer()
    {
        
    }

    /// <summary>
    /// The local player follows the new mode and other non-network-local players are forced to Pro;
    /// any other player keeps its settings.
    /// </summary>
    public void OnDifficultyModeChange(FDifficultyMode aMode)
    {
        if(customSetting){
            return;
        }
        if (controller != null && controller.player != null && controller.player.isLocal)
        {
            SetDifficultyMode(aMode);
        }
        else if(controller.player != null && !controller.player.isNetworkLocal)
        {
            SetDifficultyMode(FDifficultyMode.Pro);
        }
    }

    public void SetDifficultyMode(FDifficultyMode aMode){
        if(customSetting){
            return;
        }
        actualDifficulty = aMode;
        ApplyStabilizationSettings(FindSettingForDifficulty(actualDifficulty));
    }

    //must override...
    public virtual StabilizationSettings FindSettingForDifficulty(FDifficultyMode aMode){
        return null;
    }

    //must override...
    protected virtual void ApplyStabilizationSettings(StabilizationSettings setting)
    {
        currentSettings = setting;
    }
}

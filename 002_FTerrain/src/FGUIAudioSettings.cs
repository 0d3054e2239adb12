/// <summary>
/// FGUI audio settings.
/// </summary>
public class FGUIAudioSettings : FGUIGeneralSubPanel {
    /// <summary>
    /// Its visibility change triggers VisibleChange, and its width is copied to every entry in
    /// fieldControls.
    /// </summary>
    public dfControl controller;
    public dfSlider masterVolumeSlider;
    public dfSlider soundEffectsSlider;
    public dfSlider musicSlider;
    public dfSlider engineSlider;
    public dfSlider servoMotorSlider;
    public dfLabel masterVolumeLabel;
    public dfLabel soundEffectsLabel;
    public dfLabel musicLabel;
    public dfLabel engineLabel;
    public dfLabel servoMotorLabel;
    /// <summary>
    /// Guards RegisterEvents and DeRegisterEvents so that handlers are added at most once and
    /// removed only after they were added.
    /// </summary>
    private bool eventsRegistered = false;
    /// <summary>
    /// When false, none of the five label-update methods change any text.
    /// </summary>
    public bool enableLabelsUpdate = true;
    public dfControl[] fieldControls;

    /// <summary>
    /// Registers the events.
    /// </summary>
    private void RegisterEvents() {
        // The engine and servo sliders are optional and are subscribed only when assigned; the
        // visibility, master, effects and music hookups are made in every case.
        if (eventsRegistered) {
            return;
        }

        controller.IsVisibleChanged += this.VisibleChange;

        masterVolumeSlider.ValueChanged += this.SetMasterVolume;
        soundEffectsSlider.ValueChanged += this.SetSoundEffectsVolume;
        musicSlider.ValueChanged += this.SetMusicVolume;

        if (engineSlider != null) {
            engineSlider.ValueChanged += this.SetEngineVolume;
        }

        if (servoMotorSlider != null) {
            servoMotorSlider.ValueChanged += this.SetServoMotorVolume;
        }

        eventsRegistered = true;
    }

    /// <summary>
    /// DeRegisters the events.
    /// </summary>
    private void DeRegisterEvents() {
        // The same null checks as in RegisterEvents ensure that only the handlers that were added
        // get removed.
        if (!eventsRegistered) {
            return;
        }

        controller.IsVisibleChanged -= this.VisibleChange;

        masterVolumeSlider.ValueChanged -= this.SetMasterVolume;
        soundEffectsSlider.ValueChanged -= this.SetSoundEffectsVolume;
        musicSlider.ValueChanged -= this.SetMusicVolume;

        if (engineSlider != null) {
            engineSlider.ValueChanged -= this.SetEngineVolume;
        }

        if (servoMotorSlider != null) {
            servoMotorSlider.ValueChanged -= this.SetServoMotorVolume;
        }

        eventsRegistered = false;
    }

    /// <summary>
    /// Invalidates the GUI.
    /// </summary>
    private void InvalidateGUI() {
        // Every slider is null-checked here, so layouts without any of them are redrawn without
        // error.
        if (masterVolumeSlider != null) {
            masterVolumeSlider.Invalidate();
        }

        if (soundEffectsSlider != null) {
            soundEffectsSlider.Invalidate();
        }

        if (musicSlider != null) {
            musicSlider.Invalidate();
        }

        if (engineSlider != null) {
            engineSlider.Invalidate();
        }

        if (servoMotorSlider != null) {
            servoMotorSlider.Invalidate();
        }
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    public override void Start() {
        base.Start();
        // Handlers are hooked up after the base Start has run, and OnDestroy removes them so that
        // the slider events no longer call into this component.
        RegisterEvents();
    }

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    public void OnDestroy() {
        DeRegisterEvents();
    }

    public void VisibleChange(dfControl cnt, bool st) {
        // Work happens only when the controller becomes visible. Volumes are then reloaded from
        // the audio controller, so the sliders show changes made elsewhere, and the rows are
        // resized and reflowed.
        if (st) {
            ReadValues();
            InvalidateGUI();

            if (fieldControls != null) {
                for (int i = 0; i < fieldControls.Length; i++) {
                    if (fieldControls[i] != null) {
                        // Each non-null row is set to the controller's width before the flow
                        // layout runs, so the reflow uses the new widths.
                        fieldControls[i].Width = controller.Width;
                    }
                }
            }

            // flowLayout comes from the base panel and may be unassigned, in which case no reflow
            // is done.
            if (flowLayout != null) {
                flowLayout.PerformLayout();
            }
        }
    }

    public void ReadValues() {
        // Volumes are stored from 0 to 1 and the sliders run from 0 to 100, so a volume of 0.75
        // shows as 75.
        masterVolumeSlider.Value = FMainAudioController.generalVolume * 100;
        soundEffectsSlider.Value = FMainAudioController.GetLayerPrototype(FAudioLayer.Effects).layerVolume * 100;
        musicSlider.Value = FMainAudioController.GetLayerPrototype(FAudioLayer.Music).layerVolume * 100;

        if (engineSlider != null) {
            engineSlider.Value = FMainAudioController.GetLayerPrototype(FAudioLayer.Engines).layerVolume * 100;
        }

        if (servoMotorSlider != null) {
            servoMotorSlider.Value = FMainAudioController.GetLayerPrototype(FAudioLayer.ServoMotors).layerVolume * 100;
        }

        // The labels are refreshed after all the sliders are set, and each update method skips
        // missing labels or sliders on its own.
        UpdateMasterVolumeLabel();
        UpdateSoundEffectsLabel();
        UpdateMusicVolumeLabel();
        UpdateEngineVolumeLabel();
        UpdateServoMotorVolumeLabel();
    }

    public void SetMasterVolume(dfControl cnt, float value) {
        // The slider value is scaled back to the 0 to 1 range, so 40 becomes 0.4 before it is
        // handed to the audio controller.
        FMainAudioController.SetMasterVolume(value / 100.0F);
        UpdateMasterVolumeLabel();
    }

    public void SetSoundEffectsVolume(dfControl cnt, float value) {
        // The effects slider applies its value to every layer through SetAllLayersVolumes, except
        // the engine layer and, where the layout has its slider, the servo layer, which keep theirs.
        float engineVolume = FMainAudioController.GetLayerPrototype(FAudioLayer.Engines).layerVolume;
        float servoVolume = FMainAudioController.GetLayerPrototype(FAudioLayer.ServoMotors).layerVolume;
        // Both current volumes are saved before SetAllLayersVolumes runs, so the calls below can
        // restore them. For example, moving effects to 60 with the engine at 0.3 leaves effects at
        // 0.6 and the engine at 0.3.
        FMainAudioController.SetAllLayersVolumes(value / 100.0F);
        FMainAudioController.SetVolume(FAudioLayer.Engines, engineVolume);
        if (servoMotorSlider != null) {
            FMainAudioController.SetVolume(FAudioLayer.ServoMotors, servoVolume);
        }
        UpdateSoundEffectsLabel();
    }

    public void SetMusicVolume(dfControl cnt, float value) {
        // The music slider sets only the music layer, unlike the effects slider, which sets them
        // all.
        FMainAudioController.SetVolume(FAudioLayer.Music, value / 100.0F);
        UpdateMusicVolumeLabel();
    }

    public void SetEngineVolume(dfControl cnt, float value) {
        FMainAudioController.SetVolume(FAudioLayer.Engines, value / 100.0F);
        UpdateEngineVolumeLabel();
    }

    public void SetServoMotorVolume(dfControl cnt, float value) {
        FMainAudioController.SetVolume(FAudioLayer.ServoMotors, value / 100.0F);
        UpdateServoMotorVolumeLabel();
    }

    private void UpdateMasterVolumeLabel() {
        if (!enableLabelsUpdate) {
            return;
        }

        if (masterVolumeLabel != null) {
            // The label shows the slider's raw value as text, with no rounding or percent sign.
            masterVolumeLabel.Text = masterVolumeSlider.Value.ToString();
        }
    }

    private void UpdateSoundEffectsLabel() {
        if (!enableLabelsUpdate) {
            return;
        }

        if (soundEffectsLabel != null) {
            soundEffectsLabel.Text = soundEffectsSlider.Value.ToString();
        }
    }

    private void UpdateMusicVolumeLabel() {
        if (!enableLabelsUpdate) {
            return;
        }

        if (musicLabel != null) {
            musicLabel.Text = musicSlider.Value.ToString();
        }
    }

    private void UpdateEngineVolumeLabel() {
        if (!enableLabelsUpdate) {
            return;
        }

        // Both the label and its optional slider must be assigned before anything is written.
        if (engineLabel != null && engineSlider != null) {
            engineLabel.Text = engineSlider.Value.ToString();
        }
    }

    private void UpdateServoMotorVolumeLabel() {
        if (!enableLabelsUpdate) {
            return;
        }

        if (servoMotorLabel != null && servoMotorSlider != null) {
            servoMotorLabel.Text = servoMotorSlider.Value.ToString();
        }
    }
}

/// <summary>
/// On each CUpdate, shows the input-mapping button only when MainController.canMapInput is set. The
/// accelerometer block is hidden when the device lacks one, and the panel then shrinks by the
/// block's height before AutoLayout; for example, 300 minus 80 gives 220.
/// </summary>
public class ControlSettings_panel : FGUIGeneralSubPanel {
    public FGUIGeneralSubPanel accelerometerSettings;
    public int originalHeight;
    public UnityEngine.GameObject mapInputButton;

    public override void CUpdate() {
        base.CUpdate();

        mapInputButton.SetActive(MainController.canMapInput);

        if (MainController.hasAccellerometer) {
            accelerometerSettings.gameObject.SetActive(true);
        } else {
            accelerometerSettings.gameObject.SetActive(false);

            UnityEngine.Vector2 nSize = dfPanel.Size;
            nSize.y = originalHeight - accelerometerSettings.dfPanel.Size.y;

            dfPanel.Size = nSize;
        }

        AutoLayout();
    }
}

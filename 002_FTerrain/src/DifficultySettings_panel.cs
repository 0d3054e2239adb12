/// <summary>
/// Difficulty buttons are indexed by FDifficultyMode value. CUpdate makes each allowed mode's
/// button visible but never hides one, reflows, then sends IMFocused to the current difficulty's
/// button. SetDifficulty rounds the UI float into a mode for MainController.OnDifficultyModeChange.
/// </summary>
public class DifficultySettings_panel : FGUIGeneralSubPanel {
    public dfButton[] difficultyButtons;
    public dfPanelFlowLayout dfFlow;

    public override void CUpdate() {
        base.CUpdate();

        for(int i = 0; i < difficultyButtons.Length; i++) {
            if(MainController.IsDifficultyAllowed((FDifficultyMode)i)) {
                difficultyButtons[i].IsVisible = true;
            }
        }

        dfFlow.PerformLayout();

        difficultyButtons[(int)MainController.actualDifficulty].gameObject.SendMessage("IMFocused", UnityEngine.SendMessageOptions.DontRequireReceiver);
    }

    public void SetDifficulty(float id) {
        int i = UnityEngine.Mathf.RoundToInt(id);

        FDifficultyMode mode = (FDifficultyMode)i;

        MainController.OnDifficultyModeChange(mode, true);
    }
}

/*
 * Sets two labels in one call, the first argument on top and the second as main text.
 */
using UnityEngine;

public class FGUIDifficultySettingDisp : MonoBehaviour {
    public dfLabel mainText;
    public dfLabel topDispText;

    public void UpdateDisp(string dt, string mt) {
        mainText.Text = mt;
        topDispText.Text = dt;
    }
}

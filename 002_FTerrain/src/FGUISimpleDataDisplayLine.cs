/*
 * Fills a title/value label pair from an FSingleDataInfo and can place the row in a given z-order.
 */
using UnityEngine;

public class FGUISimpleDataDisplayLine : MonoBehaviour {

    public dfLabel title;
    public dfLabel data;
    public dfControl mainControl;

    public void Setup(FSingleDataInfo dt, int zO = -1) {
        if (dt != null) {
            title.Text = dt.title;

            if (!string.IsNullOrEmpty(dt.data)) {
                data.Text = dt.data;
            } else {
                // Empty or null data shows a placeholder instead of a blank.
                data.Text = "--";
            }
        }

        // The default -1 leaves the control's ZOrder as it is; 0 or more is applied.
        if (zO > -1) {
            mainControl.ZOrder = zO;
        }
    }
}

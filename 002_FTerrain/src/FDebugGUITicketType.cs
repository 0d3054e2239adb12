/*
 * Two ways a debug GUI ticket is shown: GUI toggle, fixed on.
 */
using UnityEngine;

public enum FDebugGUITicketType {
	GUIToggle,
	FixedOn,
}

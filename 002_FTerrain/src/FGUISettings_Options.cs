/*
 * An empty panel type that only inherits FGUIBasePanel's behaviour.
 */
using UnityEngine;

public class FGUISettings_Options : FGUIBasePanel 
{
}

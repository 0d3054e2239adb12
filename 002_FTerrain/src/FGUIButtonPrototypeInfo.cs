/*
 * Size, sprite and sound settings applied to buttons sharing one prototype type.
 */
using UnityEngine; 

[System.Serializable]
public class FGUIButtonPrototypeInfo
{
	public Vector2 size;

	public FGUIButtonPrototypeType type;

	public string normalSprite;
	public string pressedSprite;
	public string focusSprite;
	public string soundId;
}

/*
 * A button whose press is ignored when any listed dfGUI manager reports a control at the button's
 * screen position, so a press that lands on another dfGUI control does nothing. With checkManagers
 * on, refCamera and guiManagers must be set.
 */
using UnityEngine;

public class FGUIButton_UIdfExt : FGUIButton
{	
	public bool checkManagers = true;

	public bool getDfManagers;
	public dfGUIManager[] guiManagers;

	public Camera refCamera;

	public override void Start()
	{
		base.Start();

		if(getDfManagers)
		{
			guiManagers = FindObjectsOfType<dfGUIManager>();
		}
	}

	public override void Communicate()
	{
		if(checkManagers)
		{
			Vector2 scPos = refCamera.WorldToScreenPoint(transform.position);

			for(int i = 0; i < guiManagers.Length; i++)
			{

				dfControl detected = guiManagers[i].HitTest((Vector2)scPos);
				
				if(detected != null)
				{
					return;
				}
			}
		}

		base.Communicate();
	}
}

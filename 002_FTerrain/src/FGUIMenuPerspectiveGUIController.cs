/*
 * Registers itself as MainController.menuBlueprintGUI while it exists and places display prefabs
 * in the menu. Prefabs without a dfControl are instantiated under unityGUIRoot with their local
 * transform reset. Prefabs with a dfControl are added to mainPanel.
 */
using UnityEngine;

public class FGUIMenuPerspectiveGUIController : MonoBehaviour {

	public dfGUIManager guiManager;
	dfControl addedControl;

	//mode
	public bool unityGUIMode;
	public GameObject unityGUIRoot;

	public dfPanel mainPanel;

	public void Awake()
	{
		MainController.menuBlueprintGUI = this;
	}

	public void OnDestroy()
	{
		MainController.menuBlueprintGUI = null;
	}
	//----------------------------
	public void RemovePanel(GameObject go)
	{

	}

	/// <summary>
	/// Returns the placed object. Returns null when a prefab without a dfControl has no
	/// unityGUIRoot to go under, or when AddPrefab fails or guiManager is unset.
	/// </summary>
	public GameObject SetPanel(GameObject go)
	{
		dfControl ctrl = go.GetComponent<dfControl>();
		//set the panel..
		if(ctrl == null)
		{
			if(unityGUIRoot != null)
			{
				GameObject itemGo = (GameObject)Instantiate(go);
				
				RectTransform rt = itemGo.GetComponent<RectTransform>();
				
				if(rt != null)
				{
					rt.SetParent(unityGUIRoot.transform);

					rt.localPosition = Vector3.zero;
					rt.localRotation = Quaternion.identity;
					rt.localScale = Vector3.one;
				}
				
				return itemGo;
			}
		}
		else
		{

			dfControl c = mainPanel.AddPrefab(go, false);

			if(c != null && guiManager != null)
			{
				addedControl = c;
				mainPanel.AddControl(addedControl);

				addedControl.gameObject.transform.localPosition = Vector3.zero;
				addedControl.gameObject.transform.localRotation = Quaternion.identity;
				
				return addedControl.gameObject;
			}
		}
		return null;
	}

}

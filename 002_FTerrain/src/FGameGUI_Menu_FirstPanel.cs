/*
 * First menu panel: single or multiplayer choice, the complete-edition purchase button and camera
 * zoom onto spots in the scene. The complete-edition button is refreshed on show, when account
 * data loads and when a store purchase succeeds or fails, through handlers added in Start and
 * removed in OnDestroy. SetCameraZoom toggles: picking the current zoom id zooms back out, and any
 * other id zooms to that spot.
 */
using UnityEngine;


public class FGameGUI_Menu_FirstPanel : FGameGUI_Menu_base_rcp 
{
	public GameObject posterAd_Button;

	public GameObject completeEditionButton;
	
	public int posterAd_zoomId = 1;
	
	public override void Start()
	{
		base.Start();
		
		FAccountsManager.onAccountDataLoaded += UpdateCPEStatus;

		FInAppStore.instance.itemPurchased += UpdateCPEStatus;
		FInAppStore.instance.itemPurchaseFailed += UpdateCPEStatus;
	}

	void OnDestroy()
	{
		FAccountsManager.onAccountDataLoaded -= UpdateCPEStatus;
		
		FInAppStore.instance.itemPurchased -= UpdateCPEStatus;
		FInAppStore.instance.itemPurchaseFailed -= UpdateCPEStatus;
	}

	public override void ShowPanel()
	{
		base.ShowPanel();

		UpdateCPEStatus();
	}

	void UpdateCPEStatus()
	{
		if(completeEditionButton != null)
		{
			// Hidden when the store reports the complete edition available, shown otherwise.
			if(FInAppStore.instance.completeEdition.IsAvailable())
			{
				completeEditionButton.SetActive(false);
			}
			else
			{
				completeEditionButton.SetActive(true);
			}
		}
	}

	
	public void MultiplayerButton()
	{
		MainController.multiplayerMode = true;
		Next();
	}
	
	public void SinglePlayerButton()
	{
		MainController.multiplayerMode = false;
		Next();
	}


	public override void SetCameraZoom(float idf)
	{
		if(!actualStatus) return;
		
		Debug.Log ("SetCameraZoom > " + idf);
		// The id arrives as a float, so 1.4 becomes 1.
		int wIdf = Mathf.RoundToInt(idf);
		
		if(currentCameraPosition == null)
		{
			Debug.LogError("SetCameraZoom ERROR currentCameraPosition == NULL");
			
			return;
		}
		
		//Zoom out all
		if(wIdf == actualZoomId)
		{
			actualZoomId = -1;
			
			currentCameraPosition.DisableZoom();
			
			ToggleZoomPanels(true);
			
			posterAd_Button.SetActive(false);
		}
		else
		{
			actualZoomId = wIdf;
			
			currentCameraPosition.ActivateZoom(wIdf);
			
			//CLASSIC
			ToggleZoomPanels(false);
			
			// The poster button appears only at posterAd_zoomId.
			if(wIdf == posterAd_zoomId)
			{
				posterAd_Button.SetActive(true);
			}
			else
			{
				posterAd_Button.SetActive(false);
			}
		}
	}

	void CompleteEditionButton()
	{
		FInAppStore.instance.PurchaseItem(FInAppStore.instance.completeEdition);
	}
}

/*
 * Drives the main menu scene on top of FGameGUIControllerMenu. Start selects the default scenario,
 * reads the FAQ and device-support links from the shared database and starts loading the
 * scenario's default photos. MainSceneSetup waits for streamed assets (at most 20 seconds) and for
 * account login, then starts the playlist, applies demo presets and sets up the GUI. Panel
 * navigation runs through the onNextButton and onPrevButton delegates. Photos work in two layers:
 * defaultPhotoTextures holds the scenario's defaults, and SetDisplayPhotos and ResetPhotos swap
 * per-track textures into photosMaterial and release them again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;


public class FGameGUIControllerMenu_rcp : FGameGUIControllerMenu 
{
	public dfLabel menuSectionLabel;
	public dfPanel menuSectionPanel;
	
	public dfControl generalButtonsBar;
	public dfControl generalNextButton;
	public dfControl generalNextButton_label;
	
	public dfControl generalPrevButton;

	public dfPanel standaloneTopBar2;
	public dfSprite newsIcon;

	public override void Start()
	{
		// Set before ProcessScenarioDefaultPhotos starts, which reads FGameData.actualScenario.
		FGameData.SetScenario(defaultScenarioSelection);

		base.Start();
		
		//Read links from database
		if(FGameDB.sharedDB != null)
		{
			string wH = FGameDB.sharedDB.GameInfo.GetString("FaqLink");
			
			// The FAQ link is replaced only by a non-empty value, while the device-support link is
			// replaced by whatever the database returns.
			if(!string.IsNullOrEmpty(wH)) faqLink = wH;
		
			wH = FGameDB.sharedDB.GameInfo.GetString("DvSupLink");
			deviceSupportLink = wH;
		}

		StartCoroutine(ProcessScenarioDefaultPhotos());
	}
	
	public void ApplicationQuit()
	{
		MainController.persistantGUI.ShowAcceptWindow(ApplicationQuitCallback, "QUIT?", "Quit RC Plane 3 and get back to desktop ?");
	}
	
	void ApplicationQuitCallback(int id)
	{
		switch(id)
		{
			case 0:
				//NO
				break;
			case 1:
				//YES
				Application.Quit();
				break;
		}
	}

	public override IEnumerator MainSceneSetup()
	{
		//Wait for the streaming assets to load
		if(streamableAssets != null)
		{
			bool canLoad = false;
			
			// Real time, so a zero timeScale does not stall the timeout; on timeout the error is
			// logged and setup continues.
			float timeoutTime = Time.realtimeSinceStartup + 20;
			
			while(!canLoad)
			{
				canLoad = true;
				
				// Every asset is rechecked each frame, and all must report loaded in the same
				// pass.
				for(int i = 0; i < streamableAssets.Length; i++) if(!streamableAssets[i].isLoaded) canLoad = false;
				
				if(Time.realtimeSinceStartup > timeoutTime)
				{
					canLoad = true;
					Debug.LogError("FGameGUIControllerMenu MainSceneSetup ERROR streamable assets are not showing up... will continue, but shit has happened!");
					break;
				}

				yield return null;
			}
		}

		// No timeout here; setup waits until an account exists and its login has finished.
		while(FAccountsManager.sharedManager.CurrentAccount == null || FAccountsManager.sharedManager.IsProcessingAccountLogin)
		{
			yield return null;
		}

		//Playlist Start
		if(playlistManager != null) playlistManager.Play();
		
		//Demo mode
		if(demoMode)
		{
			FGameData.SetScenario(fastScenarioSetup);
			FGameData.SetGameMode(fastGameModeSetup);
			FGameData.SetTrack(fastGameModeTrack);
			FGameData.SetVehicle(fastVehicleSetup);
		}
		
		MainSetupGUI();
		PublicMainSetup();
		
		SetOculusCursorVisibility(oculusCursor, true);
		
		SceneReady();
		
		// Removing before adding keeps a repeated MainSceneSetup from subscribing twice to the
		// static event.
		FGameDB.onNewsInfoUpdate -= NewsInfoUpdate;
		FGameDB.onNewsInfoUpdate += NewsInfoUpdate;
	}

	public void OnDestroy()
	{
		// Unsubscribe the static event so it no longer reaches this destroyed object.
		FGameDB.onNewsInfoUpdate -= NewsInfoUpdate;
		
		UnloadScenarioDefaultPhotos();
		actualScenarioInfo = null;
		
		onNextButton = null;
		onPrevButton = null;
		
	}

	public void NewsInfoUpdate()
	{
		MainController.persistantGUI.ShowNewsPanel();
	}

	public virtual void SceneReady()
	{

	}
	
	//GENERAL BUTTON BAR
	public void ToggleGeneralButtonsBar(bool st)
	{
		if(generalButtonsBar != null)
		{
			generalButtonsBar.IsVisible = st;
		}
	}

	public void ToggleBackButton(bool st)
	{
		if(generalPrevButton != null)
		{
			generalPrevButton.IsVisible = st;
		}
	}
	
	public void UpdateMenuSectionLabel(string tl, Color cl)
	{
		menuSectionLabel.Text = tl;
		menuSectionPanel.BackgroundColor = cl;
	}

	//Panels Navigation Buttons System

	public System.Action onNextButton;
	public System.Action onPrevButton;
	
	public void Next()
	{
		if(onNextButton != null)
		{
			onNextButton.Invoke();
		}
	}
	
	public void Prev()
	{
		if(onPrevButton != null)
		{
			onPrevButton.Invoke();
		}
	}


	
	public string faqLink;

	public void UnsupportedGameLaunchReply(int choice)
	{
		switch(choice)
		{
			case 0:
				//NO
				break;
			case 1:
				//Open contact page for full list
				Application.OpenURL(deviceSupportLink);
				break;
		}
	}

	public string deviceSupportLink = "http://www.dorvelin.it/?p=1756";
	
	public override void LoadGame()
	{
		if(MainController.actualDeviceInfo == null) Debug.LogError ("MainController.actualDeviceInfo == NULL !!!");

		if(MainController.actualDeviceInfo != null && MainController.actualDeviceInfo.unsupportedDevice)
		{
			
			MainController.persistantGUI.ShowAcceptWindow(UnsupportedGameLaunchReply, "Unsupported Device", "Ehm... Sorry to say that your device is not supported. It could be a bug, press support for a full list of supported devices.", "Support");
		}
		else
		{
			MainController.persistantGUI.ShowLoadingScreen();
			
			// Started by name after a one-second delay, so LoadGame_timed must keep that name.
			Invoke("LoadGame_timed", 1);
		}
	}
	
	public void LoadGame_timed()
	{
		MainController.LoadGame();
	}
	
	public void FAQButton()
	{
		if(!string.IsNullOrEmpty(faqLink))
		{
			Application.OpenURL(faqLink);
		}
	}
	public void NewsButton()
	{
		MainController.persistantGUI.ShowNewsPanel();
	}
	
	public void SettingsButton()
	{
		MainController.persistantGUI.ShowGeneralSettingsCustomPanel(true, MainController.hasQualitySettingsPanelEnable, false, false, false, true);
	}



	public Material[] photosMaterial;
	public Texture[] defaultPhotoTextures;

	/// <summary>
	/// Unloads the photos of the scenario loaded before, then loads each photo in turn, waiting
	/// frame by frame. Each result goes into defaultPhotoTextures at the same index, so that array
	/// needs at least as many slots as the scenario has photos. It ends by showing the defaults
	/// through SetDisplayPhotos.
	/// </summary>
	public IEnumerator ProcessScenarioDefaultPhotos()
	{
		loadingScenarioPhotos = true;
		
		if(actualScenarioInfo != null)
		{
			UnloadScenarioDefaultPhotos();
		}
		
		if(FGameData.actualScenario != null)
		{
			actualScenarioInfo = FGameData.actualScenario;
			
			FScenarioInfo scI = actualScenarioInfo;
			
			//Async load of photos
			if(scI.defaulScenarioPhotos != null)
			{
				for(int i = 0; i < scI.defaulScenarioPhotos.Length; i++)
				{
					scI.defaulScenarioPhotos[i].LoadAsync();
					
					while(!scI.defaulScenarioPhotos[i].loaded)
					{
						yield return null;
					}
					
					if(scI.defaulScenarioPhotos[i].loaded != null)
					{
						defaultPhotoTextures[i] = scI.defaulScenarioPhotos[i].loaded as Texture;
					}
				}
			}
		}
		
		loadingScenarioPhotos = false;
		
		SetDisplayPhotos(null);
	}
	
	bool loadingScenarioPhotos = false;
	
	/// <summary>
	/// Scenario whose photos are loaded, so UnloadScenarioDefaultPhotos releases those even after
	/// FGameData changes scenario.
	/// </summary>
	FScenarioInfo actualScenarioInfo = null;

	public void UnloadScenarioDefaultPhotos()
	{
		if(actualScenarioInfo != null)
		{
			FScenarioInfo scI = actualScenarioInfo;
			
			if(scI.defaulScenarioPhotos != null)
			{
				for(int i = 0; i < scI.defaulScenarioPhotos.Length; i++)
				{
					
					if(scI.defaulScenarioPhotos[i].loaded != null)
					{
						scI.defaulScenarioPhotos[i].Unload();
						
						defaultPhotoTextures[i] = null;
					}
				}
			}
		}
	}

	public void SetDisplayPhotos(FResource[] ph)
	{
		if(loadingPhotos)
		{
			ResetPhotos();
			
			loadingPhotos = false;
		}

		// Started by name so ResetPhotos can stop it; a null value would start it without its argument.
		StartCoroutine("_SetDisplayPhotos", ph ?? new FResource[0]);
	}

	FResource[] currentTrackPhotoResources;

	bool loadingPhotos = false;
	/// <summary>
	/// Fills each material slot from res when that index exists and from the defaults otherwise.
	/// Example: three materials and one resource give slot 0 the loaded texture and slots 1 and 2
	/// their defaults.
	/// </summary>
	IEnumerator _SetDisplayPhotos(FResource[] res)
	{
		// A second run while one is loading exits at once; SetDisplayPhotos clears the flag
		// through ResetPhotos first.
		if(loadingPhotos) yield break;

		// Kept so ResetPhotos can unload these resources later.
		currentTrackPhotoResources = res;

		loadingPhotos = true;
		
		for(int i = 0; i < photosMaterial.Length; i++)
		{
			if(res != null && i < res.Length)
			{
				res[i].LoadAsync();
				
				while(res[i].loaded == null)
				{
					yield return null;
				}

				if(res[i].loaded != null)
				{
					photosMaterial[i].mainTexture = res[i].loaded as Texture;
				}
			}
			else
			{
				photosMaterial[i].mainTexture = defaultPhotoTextures[i];
			}
		}

		loadingPhotos = false;
	}

	public void ResetPhotos()
	{
		if(loadingPhotos)
		{
			StopCoroutine("_SetDisplayPhotos");
		}

		for(int i = 0; i < photosMaterial.Length; i++)
		{
			// Only textures that are not defaults are destroyed; the defaults belong to the
			// scenario resources.
			if(photosMaterial[i].mainTexture != null && !CheckLoadedPhotos(photosMaterial[i].mainTexture))
			{
				Destroy(photosMaterial[i].mainTexture);
				photosMaterial[i].mainTexture = defaultPhotoTextures[i];
			}
		}
		
		if(currentTrackPhotoResources != null)
		{
			for(int r = 0; r < currentTrackPhotoResources.Length; r++)
			{
				currentTrackPhotoResources[r].Unload();
			}
		}
		
		currentTrackPhotoResources = null;
	}
	
	/// <summary>
	/// Reference comparison against every default slot.
	/// </summary>
	bool CheckLoadedPhotos(Texture txt)
	{
		for(int i = 0; i < defaultPhotoTextures.Length; i++)
		{
			if(defaultPhotoTextures[i] == txt) 
			{
				return true;
			}
		}
		return false;
	}
}

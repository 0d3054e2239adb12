/*
 * Builds and refreshes the achievement list screen. Display sorts the achievement list by name,
 * creates one line object from a prefab for each achievement not marked disabled, and parents
 * those lines under the scroll panel. The panel subscribes to FAchievement's static events in
 * Awake and unsubscribes in OnDestroy. Progress events reach UpdateScoreLine, which updates the
 * matching lines and lays the panel out again. The achievementLines array holds the lines between
 * calls, and ClearAchievementLines destroys and nulls it before each rebuild.
 */
using System.Collections.Generic;
using UnityEngine;

public class FGUIAchievementPanel : FGUIPersistantBasePanel {
	
	public GameObject	 achievementLinePrefab;
	
	public FGUIAchievementLine[] achievementLines;
	
	public FGUIBasePanel loadingPanel;
	
	public dfScrollPanel achievementLinesPanel;
	
	public dfLabel emptyMessage;
	
	public dfButton socialPlatformButton;
	
	/// <summary>
	/// Guards against subscribing twice to the static events or removing handlers that were never
	/// added.
	/// </summary>
	private bool eventsRegistered	 = false;
	
	public override void Awake() {
		
		base.Awake();
		
		RegisterEvents();
		
	}
	
	public void OnDestroy() {

		DeRegisterEvents();
		
	}
	
	private void RegisterEvents() {
		
		if( eventsRegistered ) return;
		
		FAchievement.onAchievementDataLoaded		+= OnAchievementDataLoaded;
		FAchievement.onAchievementProgressUpdate	+= OnAchievementProgressUpdate;
		
		eventsRegistered = true;
		
	}
	
	private void DeRegisterEvents() {
		
		if( !eventsRegistered ) return;
		
		FAchievement.onAchievementDataLoaded		-= OnAchievementDataLoaded;
		FAchievement.onAchievementProgressUpdate	-= OnAchievementProgressUpdate;
		
		eventsRegistered = false;
		
	}
	
	private void OnAchievementDataLoaded() {
		
	}
	
	/// <summary>
	/// The event hands over the whole info object, but lines are matched only by its achievementID
	/// string.
	/// </summary>
	private void OnAchievementProgressUpdate( FAchievementInfo achievementID, int actual, int total ) {
		
		UpdateScoreLine( achievementID.achievementID, actual, total );
		
	}
	
	public void Display() {
		
		// Old lines are destroyed first, so calling Display repeatedly never stacks duplicate
		// rows.
		ClearAchievementLines();
		
		if( socialPlatformButton != null ) {
			
			if( FSocialPlatform.ActiveSocialPlatform ) {
				
				FGUIButton.SetText( socialPlatformButton, FSocialPlatform.ActiveSocialPlatform.HumanReadableName );
				socialPlatformButton.IsVisible = true;
				
			} else {
				
				socialPlatformButton.IsVisible = false;
				
			}
			
		}
		
		ShowPanel();
		
		// With no achievement manager, the panel stays open and shows only the empty message.
		if( !FAchievement.instance ) {
			
			if( emptyMessage != null ) emptyMessage.IsVisible = true;
			
			return;
			
		}
		
		List<FAchievementInfo> cAchievements	 = FAchievement.instance.achievements;
		
		// Sorts the shared list in place, so every later reader of
		// FAchievement.instance.achievements sees the name order too.
		if( cAchievements != null ) cAchievements.Sort( delegate( FAchievementInfo s1, FAchievementInfo s2 ) {
			
			return s1.name.CompareTo( s2.name );
		
		}						 );
		
		if( cAchievements	 != null && cAchievements.Count > 0 ) {
			
			
			// Counting the enabled entries first sizes the array exactly. For example, 5
			// achievements with 2 disabled give an array of 3.
			int cActiveAchievements	 = 0;
			for( int i = 0; i < cAchievements.Count; i++ )
				if( !cAchievements[i].disable ) cActiveAchievements++;
			
			achievementLines	 	 = new FGUIAchievementLine[cActiveAchievements];
			
			if( emptyMessage != null ) emptyMessage.IsVisible = false;
			
			// Indexes the array separately from i because disabled entries are skipped without
			// taking a slot.
			int cActualLine			 = 0;
			
			for( int i = 0; i < cAchievements.Count; i++ ) {
				
				if( !cAchievements[i].disable ) {
					
					achievementLines[cActualLine] = ( ( GameObject )Instantiate( achievementLinePrefab ) ).GetComponent<FGUIAchievementLine>();
					
					achievementLines[cActualLine].gameObject.transform.parent	 = achievementLinesPanel.transform;
					
					achievementLines[cActualLine].gameObject.SetActive( true );
					
					dfPanel cPanel = achievementLines[cActualLine].GetComponent<dfPanel>();
					
					if( cPanel != null ) {
						
						// Stretches each row to the scroll panel's width and keeps the prefab's
						// own height.
						cPanel.Size	 = new Vector2( achievementLinesPanel.Size.x, cPanel.Size.y );
						
						// A ZOrder equal to the row index keeps the rows in the sorted name order,
						// for example 0, 1, 2 for three rows.
						cPanel.ZOrder = cActualLine;
						
					}
					
					achievementLines[cActualLine].Setup( cAchievements[i] );
					
					cActualLine++;
				
				}
				
			}
		
		} else {
			
			if( emptyMessage != null ) emptyMessage.IsVisible = true;
			
		}
		
	}
	
	public override void HidePanel() {
		
		base.HidePanel();
		
	}
	
	private void ClearAchievementLines() {
		
		if( achievementLines != null ) {
			
			for( int i = 0; i < achievementLines.Length; i++ ) {
				
				if( achievementLines[i] != null ) {
					
					Destroy( achievementLines[i].gameObject );
					
				}
				
			}
			
			achievementLines	 = null;
			
		}
		
	}
	
	private void UpdateScoreLine( string achievementID, int actual, int total ) {
		
		if( achievementLines != null ) {
			
			for( int i = 0; i < achievementLines.Length; i++ ) {
				
				// A line is chosen when its displayed name text equals the ID exactly. Every
				// matching line is updated, not just the first.
				if( achievementLines[i].achievementName.Text.CompareTo( achievementID ) == 0 ) {
					
					achievementLines[i].UpdateValues( actual, total );
					
				}
				
			}
			
			// Relayout follows the value changes so the changed rows are repositioned within the
			// scroll panel.
			achievementLinesPanel.PerformLayout();
			
		}
		
	}
	
	private void SocialPlatformButton() {
		
		// Falls back to an error window unless the manager exists, a platform is active and that
		// platform reports a logged-in user.
		if( !FAchievement.instance || !FSocialPlatform.ActiveSocialPlatform || !FSocialPlatform.ActiveSocialPlatform.IsLoggedIn ) {
			
			MainController.persistantGUI.ShowAcceptWindow( null, "Error", "Achievements Not Available.", true );
			
		} else {
			
			FSocialPlatform.ActiveSocialPlatform.ShowAchievements();
		
		}
		
	}
	
}

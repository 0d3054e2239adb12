/*
 * A generic modal dialog. Show fills the title, body and button texts, decides which of the
 * accept, other and cancel buttons are visible, and stores a callback. Each button handler hides
 * the panel, clears the stored callback, and then calls it once with the matching YN value cast to
 * int.
 */
using UnityEngine;

public class FGUIGeneralAcceptWindow : FGUIPersistantBasePanel {
	
	public dfLabel titleLabel;
	
	public dfLabel mainLabel;
	
	public dfButton acceptButton;
	
	public dfButton generalButton;
	
	public dfControl cancelButton;
	
	protected FGUIWindowDelegate currentDelegate;
	
	public void Show( FGUIWindowDelegate del, string title, string text, bool hideCancelButton = false, string otherText = null, string buttonTxt = "Accept", string cancelButtonText = "Cancel" ) {
		
		ShowPanel();
		
		// A null or empty title hides the title label instead of showing a blank one.
		if( string.IsNullOrEmpty( title ) ) {
			
			titleLabel.IsVisible = false;
			
		} else {
			
			titleLabel.IsVisible = true;
			
			titleLabel.Text		 = title;
			
		}
		
		// The extra button appears only when otherText is non-empty.
		if( string.IsNullOrEmpty( otherText ) ) {
			
			generalButton.IsVisible = false;
			
		} else {
			
			FGUIButton.SetText( generalButton, otherText );
			
			generalButton.IsVisible = true;
			
		}
		
		if( hideCancelButton ) {
			
			cancelButton.IsVisible = false;
			
		} else {
			
			cancelButton.IsVisible = true;
			
		}
		
		
		mainLabel.Text		 = text;
		FGUIButton.SetText( acceptButton, buttonTxt );
		
		// The cancel text is applied only if the cancel control carries a dfButton component.
		dfButton cnclBtn	 = cancelButton.GetComponent<dfButton>();
		if( cnclBtn != null ) FGUIButton.SetText( cnclBtn, cancelButtonText );
		
		currentDelegate		 = del;
		
	}
	
	public virtual void AcceptButton() {
		
		HidePanel();
		
		// The delegate is copied and cleared before it is invoked. This lets the callback open a
		// new window through Show without its new delegate being wiped afterwards.
		FGUIWindowDelegate cCurrrentDel	 = currentDelegate;
		
		currentDelegate					 = null;
		
		if( cCurrrentDel != null ) cCurrrentDel( (int) YN.yes );
		
	}
	
	public virtual void CancelButton() {
		
		HidePanel();
		
		FGUIWindowDelegate cCurrrentDel	 = currentDelegate;
		
		currentDelegate					 = null;
		
		if( cCurrrentDel != null ) cCurrrentDel( (int) YN.no );
		
	}
	
	public void OtherButton() {
		
		HidePanel();
		
		FGUIWindowDelegate cCurrrentDel	 = currentDelegate;
		
		currentDelegate					 = null;
		
		if( cCurrrentDel != null ) cCurrrentDel( (int) YN.other );
		
	}
	
	public override void HidePanel() {
		
		base.HidePanel();
		
	}
	
}

/*
 * Collects one line of text in a modal prompt: ShowPanel fills the labels, button texts, initial
 * text and callback, and OK or Cancel reports (accepted, text) before hiding. HidePanel clears the
 * callback, so each prompt answers at most once.
 */
using UnityEngine;
using System;

public class FGUIGeneralTextFieldPanel : FGUIPersistantBasePanel {
	
	public dfLabel	titleLabel;
	public dfLabel	textFieldLabel;
	public dfButton	cancelButton;
	public dfButton	okButton;
	public dfTextbox textBox;
	
	Action<bool, string> textFieldCallback;
	
	public override void Awake ()
	{
		base.Awake ();
		
		// Missing references are only logged; ShowPanel uses these fields without null checks.
		if(this.titleLabel==null)	{ UnityEngine.Debug.LogError("FGUIGeneralTextFieldPanel: titleLabel == null");		}
		if(this.textFieldLabel==null) {UnityEngine.Debug.LogError("FGUIGeneralTextFieldPanel: textFieldLabel == null"); 	}
		if(this.cancelButton==null)	{ UnityEngine.Debug.LogError("FGUIGeneralTextFieldPanel: cancelButton == null");	}
		if(this.okButton==null)		{ UnityEngine.Debug.LogError("FGUIGeneralTextFieldPanel: okButton == null");		}
		if(this.textBox==null)		{ UnityEngine.Debug.LogError("FGUIGeneralTextFieldPanel: textBox == null");			}
		
		base.Awake ();
	}
	
	public override void HidePanel ()
	{
		base.HidePanel ();
		textFieldCallback = null;
	}
	
	public void ShowPanel(string title, string textFieldName, string cancelButtonText, string acceptButtonText, Action<bool, string> aCallback,
							string placeholder, bool hideCancelButton) {
		
		titleLabel.Text = title;
		textFieldLabel.Text = textFieldName;
		
		// When hidden, the cancel button keeps its previous text.
		if(hideCancelButton==true) {
			cancelButton.IsVisible = false;
		}
		else {
			cancelButton.IsVisible = true;
			FGUIButton.SetText(this.cancelButton, cancelButtonText);
		}
		
		FGUIButton.SetText(this.okButton, acceptButtonText);
		
		textFieldCallback = aCallback;
		
		// The placeholder is written as real text, so OK returns it unchanged if the user does not
		// edit it.
		textBox.Text = string.Empty;
		if(string.IsNullOrEmpty(placeholder) == false) {
			textBox.Text = placeholder;
		}
		
		ShowPanel();
	}
	
	
	public void OkButton() {
		
		// No callback is made when the text box is missing, yet the panel still hides.
		if(textFieldCallback!=null) {
			if(this.textBox!=null) {
				textFieldCallback(true, textBox.Text);
			}
		}
		
		HidePanel();
	}
	
	public void CancelButton() {
		
		if(textFieldCallback!=null) {
			if(this.textBox!=null) {
				textFieldCallback(false, textBox.Text);
			}
		}
		
		HidePanel();
	}
	
	public void OnTextChanged(dfControl control, string value)
	{
		if(control == null) {return;}
	}
}

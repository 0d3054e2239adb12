/*
 * After the normal press, opens urlToLoad in the system browser, unless it is empty or
 * openInWebView is set.
 */
using UnityEngine;

public class FGUIButton_URL : FGUIButton
{
	public bool openInWebView;

	public string urlToLoad;

	public override void Communicate()
	{
		base.Communicate();

		HandleURL();
	}

	public void HandleURL()
	{
		if(string.IsNullOrEmpty(urlToLoad))
		{
			return;
		}

		if(openInWebView)
		{
			return;
		}

		Application.OpenURL(urlToLoad);
	}
}

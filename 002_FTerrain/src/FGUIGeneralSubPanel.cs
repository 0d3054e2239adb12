using UnityEngine;

/// <summary>
/// A panel shown inside another panel (settings sections, in-game setup parts): the parent's
/// subPanels show it with ShowSubPanel, refresh it with CUpdate and hide it with HideSubPanel. A
/// disabled sub panel is not shown by its parent.
/// </summary>
public class FGUIGeneralSubPanel : FGUIBasePanel
{
	public bool disabled;

	/// <summary>
	/// The control shown and hidden with the panel; defaults to this object's own control.
	/// </summary>
	public dfControl control;
	public dfPanel dfPanel;

	public float grayOutOpacity = 0.4f;

	public override void Awake()
	{
		base.Awake();

		if(control == null) control = dfControl;
		if(dfPanel == null) dfPanel = GetComponent<dfPanel>();
	}

	public virtual void OnDestroy()
	{
	}

	/// <summary>
	/// Refreshes the panel's content from the current settings; the parent calls it on each show.
	/// </summary>
	public virtual void CUpdate()
	{
	}

	public override void ShowPanel()
	{
		if(control != null && control != dfControl) control.IsVisible = true;

		base.ShowPanel();
	}

	public override void HidePanel()
	{
		base.HidePanel();

		if(control != null && control != dfControl) control.IsVisible = false;
	}

	public virtual void ShowSubPanel()
	{
		if(disabled) return;

		ShowPanel();
	}

	public virtual void HideSubPanel()
	{
		HidePanel();
	}

	/// <summary>
	/// Shows the panel at a place and size inside its current parent (used for the shared select
	/// panels re-parented under a settings tab).
	/// </summary>
	public virtual void ShowPanelRaw(Vector2 position, Vector2 size)
	{
		if(control != null)
		{
			control.RelativePosition = position;
			control.Size = size;
		}

		ShowSubPanel();
	}

	/// <summary>
	/// Dims the panel and blocks its controls, while it stays on screen.
	/// </summary>
	public virtual void GrayOut()
	{
		if(control == null) return;

		control.Opacity = grayOutOpacity;
		control.IsEnabled = false;
	}

	public virtual void DeGrayOut()
	{
		if(control == null) return;

		control.Opacity = 1f;
		control.IsEnabled = true;
	}
}

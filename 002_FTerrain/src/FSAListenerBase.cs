using UnityEngine;

/// <summary>
/// Follows the main streaming area (the one the camera is in): when it changes, the listener
/// leaves its current area (OnCurrentAreaExit) and then enters the new one (OnNewAreaEnter).
/// </summary>
public class FSAListenerBase : MonoBehaviour
{
	protected StreamingArea currentArea;

	protected virtual void OnEnable()
	{
		// Removing before adding keeps repeated enables from subscribing twice.
		StreamingArea.onMainAreaChanged -= OnMainAreaChanged;
		StreamingArea.onMainAreaChanged += OnMainAreaChanged;
		OnMainAreaChanged();
	}

	protected virtual void OnDisable()
	{
		StreamingArea.onMainAreaChanged -= OnMainAreaChanged;
	}

	protected virtual void OnDestroy()
	{
		StreamingArea.onMainAreaChanged -= OnMainAreaChanged;
	}

	private void OnMainAreaChanged()
	{
		StreamingArea area = StreamingArea.mainArea;
		if (area == currentArea)
			return;

		if (currentArea != null)
			OnCurrentAreaExit();

		if (area != null)
			OnNewAreaEnter(area);
	}

	protected virtual void OnNewAreaEnter(StreamingArea area)
	{
		currentArea = area;
	}

	protected virtual void OnCurrentAreaExit()
	{
		currentArea = null;
	}
}

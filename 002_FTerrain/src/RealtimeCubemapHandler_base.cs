/*
 * Tracks the preferred realtime cubemap renderer and sends its render texture by SendMessage to
 * the target objects, or to this object when none are listed. It picks a renderer on enable, then
 * follows the renderers' static registration and texture-change events to re-pick or re-send.
 * Subclasses can override each step and read the chosen texture through currentRenderTexture.
 */
using UnityEngine;

public class RealtimeCubemapHandler_base : MonoBehaviour
{
	[Tooltip( "If set and valid will be used instead of searching for a valid renderer to work on." )]
	public RealtimeCubemapRenderer rendererPreferenceOverride = null;
	[Tooltip("Should a message be sent to target game object or its components?")]
	public bool sendMessage = true;
	[Tooltip("Message to call on render texture change")]
	public string message = "SetCubemap";
	[Tooltip("Message target game objects")]
	public GameObject[] messageTargets = null;

	public string preferredRendererID = string.Empty;

	private RealtimeCubemapRenderer bestRenderer = null;
	
	protected RenderTexture currentRenderTexture = null;
	
	protected virtual void OnEnable() 
	{
		FindBestRenderer();

		// Removing before adding keeps a single subscription even if OnEnable runs again without
		// OnDisable.
		RealtimeCubemapRenderer.onRendererRegistered -= OnRendererRegistered;
		RealtimeCubemapRenderer.onRendererRegistered += OnRendererRegistered;

		RealtimeCubemapRenderer.onRendererDeregistered -= OnRendererDeregistered;
		RealtimeCubemapRenderer.onRendererDeregistered += OnRendererDeregistered;

		RealtimeCubemapRenderer.onRendererRenderTextureChanged -= OnRendererRenderTextureChanged;
		RealtimeCubemapRenderer.onRendererRenderTextureChanged += OnRendererRenderTextureChanged;
	}

	protected virtual void OnDisable() 
	{
		RealtimeCubemapRenderer.onRendererRegistered -= OnRendererRegistered;
		RealtimeCubemapRenderer.onRendererDeregistered -= OnRendererDeregistered;
		RealtimeCubemapRenderer.onRendererRenderTextureChanged -= OnRendererRenderTextureChanged;

		// Clearing the renderer still calls Communicate, but with a null texture no message is
		// sent.
		SetBestRenderer(null);
	}
	
	protected virtual void OnRendererRegistered(RealtimeCubemapRenderer rtRend) 
	{
		// A newly registered renderer may now be preferred, so any renderer other than the current
		// one triggers a fresh search.
		if( rtRend != bestRenderer )
			FindBestRenderer();
	}

	protected virtual void OnRendererDeregistered(RealtimeCubemapRenderer rtRend) 
	{
		if( rtRend == bestRenderer )
			FindBestRenderer();
	}
	
	protected virtual void OnRendererRenderTextureChanged(RealtimeCubemapRenderer rtRend) 
	{
		if( rtRend == bestRenderer )
			SetBestRenderer(rtRend);
	}

	public virtual void FindBestRenderer() 
	{
		SetBestRenderer(GetPreferredRenderer());
	}

	protected virtual void SetBestRenderer(RealtimeCubemapRenderer rtRender) 
	{
		bestRenderer = rtRender;

		RenderTexture newRenderTexture = null;

		if( bestRenderer )
		{
			newRenderTexture = bestRenderer.renderTexture;
		}

		currentRenderTexture = newRenderTexture;
		
		Communicate();
	}

	public virtual RealtimeCubemapRenderer GetPreferredRenderer() 
	{
		// The override wins only while it can render; otherwise GetBestInstance chooses using
		// preferredRendererID. This local shadows the field, which only SetBestRenderer assigns.
		RealtimeCubemapRenderer bestRenderer = rendererPreferenceOverride;

		if( bestRenderer == null || !bestRenderer.canRender) 
		{
			bestRenderer = RealtimeCubemapRenderer.GetBestInstance(preferredRendererID);
		}

		return bestRenderer;
	}

	public virtual void Communicate()
	{
		if( sendMessage )
		{
			// DontRequireReceiver lets targets without a method named by message be passed over
			// without error; null targets are skipped as well.
			if (currentRenderTexture != null && (messageTargets == null || messageTargets.Length == 0))
			{
				gameObject.SendMessage(message, currentRenderTexture, SendMessageOptions.DontRequireReceiver);
			}
			else if (messageTargets != null) 
			{
				for(int i=0;i<messageTargets.Length;i++)
				{
					if (messageTargets[i] != null && currentRenderTexture != null)
					{
						messageTargets[i].SendMessage(message, currentRenderTexture, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}
	}
}

/*
 * After the base hit processing finishes, this weapon shows its line renderer reaching to the hit
 * for the bullet's lifespan, then hides it again.
 */
using UnityEngine;
using System.Collections;

public class FLineRendererWeapon : FWeaponBase
{
	
	public LineRenderer lineRenderer;
	public int lineVertexCount = 2;
	
	public override void Setup (VehicleController cnt)
	{
		base.Setup (cnt);
		
		if (lineRenderer != null)
		{
			SetupLineRenderer();
		}
	}
	
	protected virtual void SetupLineRenderer()
	{
		lineRenderer.SetVertexCount(lineVertexCount);	
	}
	
	protected override IEnumerator ProcessHit (FClip _clip, RaycastHit hit, Vector3 hitDir)
	{
		yield return StartCoroutine(base.ProcessHit(_clip, hit, hitDir));
		
		if (lineRenderer != null)
		{
			lineRenderer.enabled = true;
			// Vertex 1 is placed hit.distance along local z, so a 12-unit hit gives (0,0,12);
			// vertex 0 keeps whatever position it was configured with.
			lineRenderer.SetPosition(1, new Vector3 (0,0,hit.distance));
			
			yield return new WaitForSeconds(_clip.bullet.lifeSpan);
			
			lineRenderer.enabled = false;
		}
	}
}

/*
 * Abstract component base whose subclasses must handle material changes.
 */
using UnityEngine;

public abstract class IStreamableImpl : MonoBehaviour
{
	public abstract void OnMaterialChanged(FDynamicMatChangeInfo info);
}

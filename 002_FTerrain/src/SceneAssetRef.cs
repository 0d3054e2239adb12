/*
 * Stores a Unity object reference as an integer index into a single scene-wide SceneAssetsList,
 * which is found or created lazily and cached statically. Reads resolve the index through that
 * list; writes replace the entry at the index, or register the object while the index is negative.
 * Equality and hashing use only the index.
 */
using UnityEngine;
using System;

[System.Serializable]
public struct SceneAssetRef {

	[SerializeField]
	private int objectID;

	private static SceneAssetsList m_SharedAssetsList;
	private static SceneAssetsList sharedAssetList {
		get {
			// The cached component's Unity bool test fails once it is destroyed, so it is then
			// searched for again or recreated.
			if (!m_SharedAssetsList) {
				m_SharedAssetsList = (SceneAssetsList) SceneAssetsList.FindObjectOfType(typeof(SceneAssetsList));
				if (!m_SharedAssetsList) {
					m_SharedAssetsList = new GameObject("__SharedAssetsList", typeof(SceneAssetsList)).GetComponent<SceneAssetsList>();
				}
			}
			return m_SharedAssetsList;
		}
	}

	public UnityEngine.Object asset {
		get { return sharedAssetList[objectID]; }
		set {
			// A negative index means unregistered; a failed AddSharedAsset leaves it negative, so
			// the next assignment retries registration.
			if (objectID >= 0) {
				sharedAssetList[objectID] = value;
			} else {
				objectID = sharedAssetList.AddSharedAsset (value);
				if (value && objectID < 0) {
					Debug.LogError ("Cannot add shared asset: "+ value);
				}
			}
		}
	}
	
	public SceneAssetRef(UnityEngine.Object _asset) {
		// Set first so the setter takes the registering branch.
		objectID = -1;
		asset = _asset; // this also registers the object in the AssetRefernce container
	}

	public override bool Equals(object obj) {
		if (obj is SceneAssetRef) {
			return (SceneAssetRef)obj == this;
		} else if (obj is UnityEngine.Object) {
			// Compares by reference against the resolved object, not by index as == does.
			return (object)asset == obj;
		} else {
			return false;
		}
	}
	public bool Equals(SceneAssetRef obj) {
		return this == obj;
	}
	public override int GetHashCode() {
		return objectID.GetHashCode ();
	}

	public static implicit operator UnityEngine.Object(SceneAssetRef assetRef) {
		return assetRef.asset;
	}
	
	public static implicit operator SceneAssetRef(UnityEngine.Object asset) {
		return new SceneAssetRef(asset);
	}

	public static implicit operator Material(SceneAssetRef assetRef) {
		return assetRef.asset as Material;
	}
	
	public static implicit operator SceneAssetRef(Material asset) {
		return new SceneAssetRef(asset);
	}

	/* == and != enable comparing with null */
	public static bool operator ==(SceneAssetRef lhs, SceneAssetRef rhs) {
		return lhs.objectID == rhs.objectID;
	}
	public static bool operator !=(SceneAssetRef lhs, SceneAssetRef rhs) {
		return !(lhs == rhs);
	}
}

using UnityEngine;
using System;
#if UNITY_EDITOR
using UnityEditor;
#endif

// This class holds a GameObject for simplicity, otherwise a list of CGameStreamer would need
// duplication when a game object is swapped (editing in the scene).
[Serializable]
public class FGridCell
{
    [SerializeField]
    string m_name;
    public GameObject gameObject;
    public bool streamed;
    [SerializeField]
    CGameObjectStreamer m_streamer;

    public FGridCell (GameObject go)
    {
        this.name = go.name;
        this.gameObject = go;
    }

    public FGridCell (CGameObjectStreamer cgoStreamer)
    {
        this.streamer = cgoStreamer;
    }

    public string name 
    {
        get {
            return m_name;
        }
        set {
            m_name = value;
            if (streamed) {
                streamer.CalculateBundlePath (m_name);
            }
        }
    }

    public CGameObjectStreamer streamer 
    {
        get {
            return streamed ? m_streamer : null;
        }
        set {
            m_streamer = value;
            streamed = (value != null);
            if (streamed) {
                streamer.CalculateBundlePath (m_name);
            }
        }
    }

    public static explicit operator FGridCell(GameObject go)
    {
        return new FGridCell(go);
    }

    public static explicit operator GameObject(FGridCell self)
    {
        return self != null ? self.gameObject : null;
    }
}

// Stand-in for Stan's Assets' ISN_Singleton<T> (iOS Native): the one instance of T, found in the scene or created on its own object kept across scenes.
using UnityEngine;

public abstract class ISN_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    static T instanceValue;

    public static T instance
    {
        get
        {
            if (instanceValue == null)
            {
                instanceValue = FindObjectOfType<T>();
                if (instanceValue == null)
                {
                    GameObject go = new GameObject(typeof(T).Name);
                    DontDestroyOnLoad(go);
                    instanceValue = go.AddComponent<T>();
                }
            }
            return instanceValue;
        }
    }
}

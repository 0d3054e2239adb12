using UnityEngine;

/// <summary>
/// The class name differs from the file name.
/// </summary>
public class FOculusTarget : MonoBehaviour {

// Use this for initialization
void Start () {

}

// Update is called once per frame
void Update () {

}
}

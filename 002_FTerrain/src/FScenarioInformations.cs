/*
 * Exposes the last-awakened scenario's name and coordinates through a static instance, which
 * OnDestroy clears only if no later object has replaced it.
 */
using UnityEngine;

public class FScenarioInformations : MonoBehaviour
{

    public static FScenarioInformations instance;

    public string name;
    public double latitude;
    public double longitude;

    public void Awake()
    {
        instance = this;
    }

    public void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    //---------------------METHODS

    public Vector2d Coords_Vector2d()
    {
        // Longitude is x and latitude is y.
        return new Vector2d(longitude, latitude);
    }
}

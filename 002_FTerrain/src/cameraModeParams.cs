using System;

/// <summary>
/// Per camera mode engine audio parameters of an EngineSoundController (customParams); the
/// controller keeps it hidden and uses none of its values yet.
/// </summary>
[Serializable]
public class cameraModeParams
{
}

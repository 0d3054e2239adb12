/// <summary>
/// Two serializable values, Simple (0, the default) and Shared (1).
/// </summary>
[System.Serializable]
public enum MeshEffectType
{
    Simple,
    Shared
}

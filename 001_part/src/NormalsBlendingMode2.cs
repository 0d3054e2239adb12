/// <summary>
/// Five serializable values, Mesh1 (0, the default) through Avg (4), in declared order.
/// </summary>
[System.Serializable]
public enum NormalsBlendingMode2
{
    Mesh1,
    Mesh2,
    Add,
    Multiply,
    Avg
}

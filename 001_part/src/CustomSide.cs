/// <summary>
/// Four serializable side values; Right is 0, the default, then Bottom, Left, Top.
/// </summary>
[System.Serializable]
public enum CustomSide
{
    Right,
    Bottom,
    Left,
    Top
}

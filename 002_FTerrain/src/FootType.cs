/// <summary>
/// Left or right foot; Left is 0 and the default.
/// </summary>
public enum FootType
{
	Left,
	Right
}

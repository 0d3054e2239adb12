/// <summary>
/// How an input is shown in the input mapping panel: its display name, or hidden.
/// </summary>
[System.Serializable]
public class InputNameMap
{
	public InputId original;
	public string display;
	public bool hide;
}

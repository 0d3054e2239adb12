/// <summary>
/// Answer of a dialog window, passed as an int to FGUIWindowDelegate: 0 no/cancel, 1 yes/accept, 2 the other button.
/// </summary>
public enum YN
{
	no = 0,
	yes = 1,
	other = 2
}

/// <summary>
/// Callback signatures: several parameterless ones, one taking a float and one taking an int.
/// </summary>
public delegate void FDelegate();

public delegate void FDelegateFloat(float vl);

public delegate void FSimpleDelegate();

public delegate void FGUIGeneralSettingsDelegate();

public delegate void FGUIVideoSettingsDelegate();

public delegate void FGUIWindowDelegate(int vl);

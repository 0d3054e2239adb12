/// <summary>
/// How LorsaVexConnection reaches the server: the sandbox backend switch ("sandbox/" path segment)
/// and whether plain http is kept (the stand-in server on this machine speaks plain HTTP; an
/// https:// base URL stays https either way).
/// </summary>
public class LorsaVexConnectionSettings
{
	private static LorsaVexConnectionSettings s_Current;

	public bool m_querySandboxBackend = false;
	public bool m_disableSSL = true;

	public static LorsaVexConnectionSettings currentSettings
	{
		get { return s_Current ?? (s_Current = new LorsaVexConnectionSettings()); }
		set { s_Current = value; }
	}
}

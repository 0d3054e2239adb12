namespace Start
{
	public static class DemoScript
	{
		public static bool Run(int frames)
		{
			UnityEngine.EngineLoop.Run(frames);
			return true;
		}
	}
}

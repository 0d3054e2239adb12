using System;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// Starts the game as Unity's player would: loads the first scene and runs the frame loop until
	/// Application.Quit or the frame budget (first argument). --script plays the demo run
	/// (DemoScript) instead of waiting for input; --development makes a development build.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			int frames = int.MaxValue;
			bool script = false;
			foreach (string a in args)
			{
				int n;
				if (a == "--script")
				{
					script = true;
				}
				else if (a == "--development")
				{
					// A development build (Unity's Development Build): Debug.isDebugBuild is true.
					Debug.isDebugBuild = true;
				}
				else if (int.TryParse(a, out n) && n > 0)
				{
					frames = n;
				}
				else
				{
					Console.Error.WriteLine("usage: Start [frames] [--script] [--development]");
					return 2;
				}
			}

			GameHost.Boot();
			if (script)
			{
				return DemoScript.Run(frames) ? 0 : 1;
			}
			EngineLoop.Run(frames);
			return 0;
		}
	}
}

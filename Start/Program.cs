using System;
using UnityEngine;

namespace Start
{
	/// <summary>
	/// Starts the game as Unity's player would: loads the first scene and runs the frame loop until
	/// Application.Quit or the frame budget (first argument). --script plays the demo run
	/// (DemoScript) instead of waiting for input; with --host or --join (--advanced: through the
	/// server list) it plays one of the two programs of a multiplayer match; --development makes a
	/// development build.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			int frames = int.MaxValue;
			bool script = false;
			string peer = null;
			bool advanced = false;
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
				else if (a == "--host" || a == "--join")
				{
					peer = a;
				}
				else if (a == "--advanced")
				{
					advanced = true;
				}
				else if (int.TryParse(a, out n) && n > 0)
				{
					frames = n;
				}
				else
				{
					Console.Error.WriteLine("usage: Start [frames] [--development] [--script [--host | --join [--advanced]]]");
					return 2;
				}
			}

			GameHost.Boot();
			if (script)
			{
				bool done = peer == "--host" ? DemoScript.RunHost(frames) : peer == "--join" ? DemoScript.RunJoin(frames, advanced) : DemoScript.Run(frames);
				return done ? 0 : 1;
			}
			EngineLoop.Run(frames);
			return 0;
		}
	}
}

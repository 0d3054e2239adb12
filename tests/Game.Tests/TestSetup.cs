using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Gives each test a fresh engine world, its own persistent data folder and a quiet log.</summary>
    public abstract class EngineTest : IDisposable
    {
        protected readonly string dataPath;

        protected EngineTest()
        {
            EngineLoop.Reset();
            // Each test is a fresh program: the task manager a finished test took down (as a quitting
            // program does) may be made again.
            typeof(YieldableTaskManager).GetField("s_destroying", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // Its clock starts again, and the network's timers with it.
            foreach (string timer in new[] { "s_nextAliveCheck", "s_nextStateSend" })
            {
                typeof(FNetwork).GetField(timer, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0f);
            }
            Resources.ClearRegistered();
            dataPath = Path.Combine(Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dataPath);
            Application.persistentDataPath = dataPath;
            Debug.writeToConsole = false;
        }

        public virtual void Dispose()
        {
            EngineLoop.Reset();
            try
            {
                Directory.Delete(dataPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}

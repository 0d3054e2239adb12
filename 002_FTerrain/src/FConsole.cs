/*
 * Keeps an in-memory list of typed console messages and broadcasts each one through static events.
 * The static Log helpers route through _Log to the single instance set in Awake. _Log stores the
 * message, fires onConsoleLog and the event for its type, then trims the list to
 * messageCacheLength. Logging while no instance is set only reports an error. An optional spam
 * test, started in Awake, logs random messages on a timer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FConsole : MonoBehaviour
{
    public enum MessageType
    {
        /// <summary>
        /// None has no per-type event, so only onConsoleLog receives such messages.
        /// </summary>
        None,
        General,
        GameMode,
        Chat,
        Status,
        Debug,
    }

    #region Inner_Data

    [Serializable]
    public class ConsoleMessage
    {
        public MessageType type;
        public string message;

        /// <summary>
        /// Real time keeps running when Time.timeScale is zero; the game-relative time below comes
        /// from Time.time, which is scaled and stops with it.
        /// </summary>
        public float creationTime;
        public float creationTime_gameRelative;

        public ConsoleMessage(MessageType tp, string msg)
        {
            type = tp;
            message = msg;
            creationTime = Time.realtimeSinceStartup;
            creationTime_gameRelative = Time.time;
        }
    }

    #endregion

    #region Event

    public static event Action<ConsoleMessage> onConsoleLog;
    public static event Action<string> onGeneralLog;
    public static event Action<string> onChatLog;
    public static event Action<string> onGameModeLog;
    public static event Action<string> onStatusLog;
    public static event Action<string> onDebugLog;

    /// <summary>
    /// onConsoleLog always fires first, then at most one per-type event. Each event is null-checked
    /// because it may have no subscribers.
    /// </summary>
    protected static void FireLogEvent(ConsoleMessage msg)
    {
        if (onConsoleLog != null) onConsoleLog(msg);
        switch (msg.type)
        {
            case MessageType.General:
                if (onGeneralLog != null) onGeneralLog(msg.message);
                break;
            case MessageType.GameMode:
                if (onGameModeLog != null) onGameModeLog(msg.message);
                break;
            case MessageType.Chat:
                if (onChatLog != null) onChatLog(msg.message);
                break;
            case MessageType.Status:
                if (onStatusLog != null) onStatusLog(msg.message);
                break;
            case MessageType.Debug:
                if (onDebugLog != null) onDebugLog(msg.message);
                break;
        }
    }

    #endregion

    #region Data

    public static FConsole instance;

    public List<ConsoleMessage> messages;
    /// <summary>
    /// -1 turns trimming off; any other value keeps only the newest messages up to that count, and
    /// 0 removes all.
    /// </summary>
    public int messageCacheLength = -1;

    #endregion

    #region Static_Console_Log

    protected static void _Log(MessageType tp, string msg)
    {
        if (instance == null)
        {
            Debug.LogError("FConsole  Log(" + tp.ToString() + "   ," + msg + "   )  instance is null");
            return;
        }
        ConsoleMessage cmsg = new ConsoleMessage(tp, msg);
        // The message is stored and listeners are notified before trimming runs.
        instance.messages.Add(cmsg);
        FireLogEvent(cmsg);
        instance.RefreshCash();
    }

    public static void Log(MessageType tp, string msg)
    {
        _Log(tp, msg);
    }

    public static void LogChat(string msg)
    {
        Log(MessageType.Chat, msg);
    }

    public static void LogGeneral(string msg)
    {
        Log(MessageType.General, msg);
    }

    public static void LogGameMode(string msg)
    {
        Log(MessageType.GameMode, msg);
    }

    public static void LogDebug(string msg)
    {
        Log(MessageType.Debug, msg);
    }

    public static void LogStatus(string msg)
    {
        Log(MessageType.Status, msg);
    }

    #endregion

    #region Init

    public void Awake()
    {
        instance = this;
        messages = new List<ConsoleMessage>();

        DebugInitialize();
    }

    #endregion

    #region ConsoleLog_Operation

    /// <summary>
    /// Walks from the end and removes every index below Count - messageCacheLength. With 12
    /// messages and a limit of 10, i=1 is removed (1&lt;2) and Count becomes 11; then i=0 is
    /// removed (0&lt;1), leaving the newest 10.
    /// </summary>
    public void RefreshCash()
    {
        if (messageCacheLength == -1)
        {
            return;
        }
        for (int i = messages.Count - 1; i >= 0; i--)
        {
            if (i < (messages.Count - messageCacheLength))
            {
                messages[i] = null;
                messages.RemoveAt(i);
            }
        }
    }

    #endregion

    #region Console_Debug

    public bool _debugSpamTest = false;
    public float _debugSpamRate = 1.0f;

    /// <summary>
    /// When _debugSpamTest is set, this starts after 2 seconds and repeats every _debugSpamRate
    /// seconds.
    /// </summary>
    private void DebugInitialize()
    {
        if(_debugSpamTest)
        InvokeRepeating("DebugSpamTest", 2, _debugSpamRate);
    }

    private void DebugSpamTest()
    {
        // Range(0, 5) yields 0 to 4, one case for each message type except None.
        int msgs = UnityEngine.Random.Range(0, 5);
        switch (msgs)
        {
            case 0 :
                 Log(MessageType.General,"General mess  " + Time.realtimeSinceStartup);
                break;
            case 1 :
                Log(MessageType.Chat, "Chat mess  " + Time.realtimeSinceStartup);
                break;
            case 2 :
                Log(MessageType.GameMode, "GameMode Mess " + Time.realtimeSinceStartup);
                break;
            case 3:
                Log(MessageType.Status, "Status Mess  " + Time.realtimeSinceStartup);
                break;
            case 4:
                Log(MessageType.Debug, "Debug Mess  " + Time.realtimeSinceStartup);
                break;

        }
    }
#endregion
}

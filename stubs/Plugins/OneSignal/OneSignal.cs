// Stand-in for the OneSignal SDK's OneSignal class: only the log level enum and the notification delegate that the OneSignalPlatform interface names; no push service.
using System.Collections.Generic;

public static class OneSignal
{
    public enum LOG_LEVEL
    {
        NONE, FATAL, ERROR, WARN, INFO, DEBUG, VERBOSE
    }

    public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);
}

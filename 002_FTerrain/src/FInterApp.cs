/*
 * Parses app links into scheme, path and query parts, and reads or clears per-source data kept in
 * PlayerPrefs. URL splits its text once, in its constructor, and IPlugin lets a handler check a
 * parsed URL and then act on it. Inter-app data lives under a key built from the lowercased source
 * bundle ID plus a fixed suffix, so reads and deletes for the same source reach the same entry.
 */
using UnityEngine; 

public static class FInterApp
{
    public interface IPlugin
    {
        bool CanHandleLink(URL url);
        void HandleLink(URL url);
    }

    public struct URL
    {
        public readonly string url;
        public readonly string scheme;
        public readonly string path;
        public readonly string query;

        public URL(string url)
        {
            this.url = url;

            if (url != null)
            {
                int schemeEndIndex = url.IndexOf("://");
                int firstQueryIndex = url.IndexOf('?');

                // With no "://" ahead of any '?', the whole text before that '?' counts as the path.
                if (schemeEndIndex < 0 || (firstQueryIndex >= 0 && firstQueryIndex < schemeEndIndex))
                {
                    scheme = string.Empty;
                    schemeEndIndex = 0;
                }
                else
                {
                    scheme = url.Substring(0, schemeEndIndex);
                    // Moves past the "://" so the path starts right after it.
                    schemeEndIndex += 3;
                }

                // This search starts from the beginning; a '?' placed before the "://" has already
                // made the link count as having no scheme.
                int queryStartIndex = url.IndexOf('?');

                if (queryStartIndex < 0)
                {
                    path = url.Substring(schemeEndIndex, url.Length - schemeEndIndex);
                    query = string.Empty;
                }
                else
                {
                    path = url.Substring(schemeEndIndex, queryStartIndex - schemeEndIndex);
                    queryStartIndex++;

                    int queryEndIndex = url.IndexOf('#', queryStartIndex);

                    if (queryEndIndex < 0)
                    {
                        query = url.Substring(queryStartIndex);
                    }
                    else
                    {
                        query = url.Substring(queryStartIndex, queryEndIndex - queryStartIndex);
                    }
                }
            }
            else
            {
                this.url = string.Empty;
                scheme = string.Empty;
                path = string.Empty;
                query = string.Empty;
            }
        }
    }

    public const string kFInterAppDataKey = "kFInterAppDataKey";

    static bool FInterApp_canOpenURL(string url)
    {
        return false;
    }

    public static bool CanOpenURL(string url)
    {
        return FInterApp_canOpenURL(url);
    }

    static string MakeInterAppKey(string sourceApplicationBundleID, string interAppKey)
    {
        // Example: "Ab.Cd" with the fixed key becomes "ab.cd.kFInterAppDataKey"; a null bundle ID
        // throws on ToLower.
        return string.Format("{0}.{1}", sourceApplicationBundleID.ToLower(), interAppKey);
    }

    public static string GetInterAppData(string sourceApplicationBundleID, string defaultValue = null)
    {
        // Returns defaultValue when nothing is stored under that key.
        return PlayerPrefs.GetString(MakeInterAppKey(sourceApplicationBundleID, kFInterAppDataKey), defaultValue);
    }

    public static void DeleteInterAppData(string sourceApplicationBundleID)
    {
        PlayerPrefs.DeleteKey(MakeInterAppKey(sourceApplicationBundleID, kFInterAppDataKey));
    }
}

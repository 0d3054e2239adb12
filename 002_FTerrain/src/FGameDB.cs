/*
 * Keeps a game's remote settings, ad list and news feed. Each kind is loaded first from a bundled
 * TextAsset, then from a cached XML file under the persistent data path, then from a server
 * download. Awake makes the first instance the static sharedDB and loads local data. Start, a
 * platform change, or a long enough pause while in the main menu each start the three download
 * coroutines. Each download waits on its own busy flag, reloads local data, requests a
 * platform-specific URL, reads the shared m_LastError and, on new data, writes the raw response to
 * disk and raises a static event. Static getters read through sharedDB and fall back to the
 * caller's default.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System;

public class FGameDB : MonoBehaviour {
    #region Nested Types
    /// <summary>
    /// Parse outcome: DataUpdated makes a download save the response and raise its event,
    /// DataUnchanged leaves disk and listeners alone, and Error makes a download set
    /// InconsistentServerData.
    /// </summary>
    public enum DataParseResult {
        DataUpdated = 0,
        DataUnchanged = 1,
        Error = 2
    }
    /// <summary>
    /// The integer values are sent as the p query parameter and also name the cache subfolder, so
    /// renumbering changes both the request and where cached files are found; Default equals IOs
    /// (0).
    /// </summary>
    public enum Platform {
	    IOs = 0,
	    Standalone = 1,
	    Android = 2,
	    Default = IOs
    }
    /// <summary>
    /// HandleRequest sets the first five values; InconsistentServerData is set only by the download
    /// coroutines when parsing the response fails.
    /// </summary>
    public enum Error {
        Success = 0,
		ConnectionNotAvailable,
		Timeout,
        WWWError,
		ServerError,
        InconsistentServerData
	}
    #endregion
    #region Definitions
    public const string script_gamedata_info = "gamedata_info.php";
	public const string script_gamedata_ad = "gamedata_ad.php";
	public const string script_gamedata_news = "gamedata_news.php";
    /// <summary>
    /// The base ends in a slash, so the script constants below are appended directly, giving
    /// ".../gamedata/gamedata_info.php".
    /// </summary>
    public static string GAMEDATADB_SERVER_URL { get { return string.Format ("{0}/gamedata/", LorsaVexConst.kLoginServerURLBase); } }
	public const string LocalGameDataDirName = "gamedata";
	public const string LocalGameInfoFileName = "gameinfo.xml";
	public const string LocalAdInfoFileName = "adinfo.xml";
	public const string LocalNewsInfoFileName = "newsinfo.xml";
    public const string GAME_VERSION_STRING = "gamever";
    #endregion
    #region Session
    /// <summary>
    /// Set by the first instance to Awake and cleared in OnDestroy only by that same instance;
    /// while it is null the static getters return their defaults.
    /// </summary>
    public static FGameDB sharedDB = null;
    /// <summary>
    /// Static platform shared by all instances; Awake copies it into mGamePlatform, overwriting any
    /// inspector value on that field.
    /// </summary>
    private static Platform m_GamePlatform = Platform.IOs;
    public string GameIdentifier = string.Empty;
    public string GameVersion = "1.0";
    public Platform mGamePlatform = Platform.IOs;
    public TextAsset defaultAdInfo = null;
    public TextAsset defaultGameInfo = null;
    public TextAsset defaultNewsInfo = null;
    /// <summary>
    /// When true, downloaded game, ad and news responses are only logged instead of written;
    /// SaveNews does not check this flag.
    /// </summary>
    public bool dontSaveDownloadedData = false;
    #endregion
    #region Attributes
    protected DBGameInfo m_GameInfo = null;
    /// <summary>
    /// Sent as v and compared with the /r/v node in ParseAdInfo; it starts empty, so any non-empty
    /// version in the first parsed data counts as new.
    /// </summary>
    protected string m_AdInfoVersion = string.Empty;
    protected List<DBAdInfo> m_AdInfo = null;
    /// <summary>
    /// Shared by all three download coroutines; each one reads it right after its own
    /// HandleRequest, with no yield in between.
    /// </summary>
    protected Error m_LastError = Error.Success;
    private bool mPaused = false;
    /// <summary>
    /// Recorded only on the first pause signal, so a repeated pause notification does not move the
    /// start time forward.
    /// </summary>
    private DateTime datePausedUtc;
    public bool fetchDataAtStart = true;
    public bool fetchDataOnAppResume = true;
    /// <summary>
    /// Example: with 15, a pause of 14.9 minutes triggers no refetch on resume, while 15.0 minutes
    /// does.
    /// </summary>
    public float minResumeFetchDelayInMinutes = 15;
    /// <summary>
    /// This flag and the two matching ones below make a second download of the same kind wait, one
    /// frame at a time, until the first finishes.
    /// </summary>
    protected bool downloadingGameInfo = false;
    /// <summary>
    /// Taken from /r/ts of the last parsed news XML; when not null it is sent as the ts parameter
    /// and written back by SaveNews.
    /// </summary>
    public string lastNewsDownloadTime = null;
    public DataParseResult latestNewsStatus = DataParseResult.DataUnchanged;
    protected bool downloadingNewsInfo = false;
    protected bool downloadingAdInfo = false;
    protected string m_LastWWWErrorDescription = null;
    public bool newsUpdated = false;
    public List<FNews> newsList = new List<FNews>();
    /// <summary>
    /// Sent as the n query parameter of the news request.
    /// </summary>
    public int newsToDownload = 5;
    public static event System.Action onGameInfoUpdate = null;
    public static event System.Action onAdInfoUpdate = null;
    public static event System.Action onNewsInfoUpdate = null;
    #endregion
    #region Properties
    public static Platform GamePlatform {
        get { return m_GamePlatform; }
        // The static value is stored first, so a platform set before any Awake is still picked up
        // there; reloading and refetching happen only on an actual change with a live sharedDB.
        set {
            var changing = m_GamePlatform != value;
            m_GamePlatform = value;
            if (changing && sharedDB) {
                Debug.Log ("FGameDB: <b>GamePlatform</b> changed to " + m_GamePlatform);
                sharedDB.mGamePlatform = m_GamePlatform;
                sharedDB.LoadLocalData ();
                sharedDB.FetchAll ();
            }
        }
    }
    public bool NewGameVersionAvailable {
        // Any difference from GameVersion counts, newer or older: a server "gamever" of "0.9"
        // against "1.0" also gives true. GameVersion is passed as the lookup default.
        get { return HasGameInfo && m_GameInfo.GetString(GAME_VERSION_STRING, GameVersion).CompareTo(this.GameVersion) != 0; }
    }
    public DBGameInfo GameInfo {
        get { return m_GameInfo; }
    }
    /// <summary>
    /// A DBGameInfo object always exists after Awake, so HasInfo decides whether any settings were
    /// actually parsed.
    /// </summary>
    public bool HasGameInfo {
        get {
            return m_GameInfo != null && m_GameInfo.HasInfo;
        }
    }
    public List<DBAdInfo> AdInfo {
        get { return m_AdInfo; }
    }
    public bool HasAdInfo {
        get {
            return m_AdInfo != null && m_AdInfo.Count > 0;
        }
    }
    public Error LastError {
        get { return m_LastError; }
    }
    /// <summary>
    /// Always true, so Request always builds a WWW and its ConnectionNotAvailable branch is never
    /// taken.
    /// </summary>
    protected bool ConnectionAvailable {
        get { return true; }
    }
    #endregion
    #region API
    public static string GetString (string name, string defaultValue = null) {
		if (sharedDB != null && sharedDB.HasGameInfo) {
			return sharedDB.GameInfo.GetString (name, defaultValue);
		}
		return defaultValue;
	}
	/// <summary>
	/// int.MaxValue here, and float.MaxValue in GetFloat, are the values returned when no shared
	/// instance has game info, letting callers recognise "not set".
	/// </summary>
	public static int GetInt (string name, int defaultValue = int.MaxValue) {
		if (sharedDB != null && sharedDB.HasGameInfo) {
            return sharedDB.GameInfo.GetInt (name, defaultValue);
		}
		return defaultValue;
	}
	public static float GetFloat (string name, float defaultValue = float.MaxValue) {
		if (sharedDB != null && sharedDB.HasGameInfo) {
            return sharedDB.GameInfo.GetFloat (name, defaultValue);
		} 
		return defaultValue;
	}
	/// <summary>
	/// Returns the shared instance's live list, not a copy, or a fresh empty list on every call
	/// when no ads are loaded.
	/// </summary>
	public static List<DBAdInfo> AdInfoList {
		get {
			if (sharedDB != null && sharedDB.HasAdInfo) {
				return sharedDB.AdInfo;
			}
            return new List<DBAdInfo> ();
		}
	}
    #endregion
    #region Object
    /// <summary>
    /// Example: paused at 10:00 and resumed at 10:20 with a 15-minute threshold, 20 &gt;= 15, so
    /// FetchAll runs if resume fetching is enabled and the current scene type is MainMenu.
    /// </summary>
    private void OnApplicationPause (bool paused) {
        if (paused) {
		    if (!mPaused) {
			    datePausedUtc = System.DateTime.UtcNow;
                mPaused = true;
            }
       	} else {
		    if (mPaused) {
			    mPaused = false;
			    System.TimeSpan diff = System.DateTime.UtcNow - datePausedUtc;
			    if (fetchDataOnAppResume && diff.TotalMinutes >= minResumeFetchDelayInMinutes && MainController.actualSceneType == FSceneType.MainMenu) {
				    Debug.Log (this + " refreshing data. pausedFor: " + diff + " minResumeFetchDelayInMinutes: " + minResumeFetchDelayInMinutes);
                    FetchAll ();
			    }
            }
        }
	}
    /// <summary>
    /// Fills an empty GameIdentifier with the name of the folder that contains
    /// Application.dataPath; the value is sent as the g parameter of every request.
    /// </summary>
    private void Reset() {
        if (string.IsNullOrEmpty (GameIdentifier)) {
            GameIdentifier = Directory.GetParent (Application.dataPath).Name;
        }
    }
    /// <summary>
    /// m_GameInfo must exist before LoadLocalData, because ParseGameInfo calls TryParse on it and
    /// GameInfoURL reads its Version.
    /// </summary>
    private void Awake () {
        if (m_GameInfo == null) {
            m_GameInfo = new DBGameInfo ();
        }
        // Later instances do not replace sharedDB, but they still load data and fetch for
        // themselves.
        if (sharedDB == null) sharedDB = this;
        mGamePlatform = GamePlatform;

        this.LoadLocalData ();
    }
    void Start () {		
        if (fetchDataAtStart) FetchAll ();
    }
    private void OnDestroy () {
        if (sharedDB == this) {
            sharedDB = null;
        }
    }
    #endregion
    #region Data
    /// <summary>
    /// Defaults are parsed before the cache so that a readable cached file overrides the bundled
    /// data; the same order holds for each of the three kinds.
    /// </summary>
    private void LoadLocalData() {
        this.LoadDefaultGameInfo ();
        this.LoadLocalGameInfo ();

        this.LoadDefaultAdInfo();
        this.LoadLocalAdInfo();

        this.LoadDefaultNewsInfo();
        this.LoadLocalNewsInfo();
    }
    /// <summary>
    /// Starts three independent coroutines that run at the same time and share m_LastError.
    /// </summary>
    public void FetchAll() {
        FetchGameInfo();
        FetchAdInfo();
        FetchNewsInfo();
    }
    public void FetchGameInfo() {
        this.StartCoroutine(this.DownloadGameInfo());
    }
    public void FetchAdInfo() {
        this.StartCoroutine (DownloadAdInfo ());
	}
    public void FetchNewsInfo() {
        this.StartCoroutine(DownloadNewsInfo());
    }
	#endregion
	#region Events
	/// <summary>
	/// A throwing listener is logged instead of aborting the calling download coroutine, but
	/// handlers after it in the invocation list are not called that time.
	/// </summary>
	public void GameInfoUpdateEvent() {
        if (FGameDB.onGameInfoUpdate != null) {
            try {
                FGameDB.onGameInfoUpdate ();
            } catch (System.Exception ex) {
                Debug.LogException(ex);
            }
        }
    }
    public void AdInfoUpdateEvent() {
        if (FGameDB.onAdInfoUpdate != null) {
            try {
                FGameDB.onAdInfoUpdate ();
            } catch (System.Exception ex) {
                Debug.LogException(ex);
            }
        }
    }
    public void NewsInfoUpdateEvent() {
        if (FGameDB.onNewsInfoUpdate != null) {
            try {
                FGameDB.onNewsInfoUpdate ();
            } catch (System.Exception ex) {
                Debug.LogException (ex);
            }
        }
    }
    #endregion
    #region Game Info
    public static string LocalGameDataDirectory {
        get {
            return string.Format("{0}/{1}", Application.persistentDataPath, LocalGameDataDirName);
        }
    }
    /// <summary>
    /// Example: identifier "My Game", cached version "3" and Android give
    /// ".../gamedata/gamedata_info.php?g=My+Game&amp;v=3&amp;p=2".
    /// </summary>
    public string GameInfoURL(Platform gamePlatform) {
        return string.Format("{0}{1}?g={2}&v={3}&p={4}",
            GAMEDATADB_SERVER_URL, 
            script_gamedata_info,
            WWW.EscapeURL(this.GameIdentifier),
            WWW.EscapeURL(this.m_GameInfo.Version),
            (int)gamePlatform);
    }
    /// <summary>
    /// Example for Standalone: persistentDataPath + "/gamedata/1/gameinfo.xml".
    /// </summary>
    public static string LocalGameInfoPath(Platform gamePlatform) {
        return string.Format("{0}/{1}/{2}", LocalGameDataDirectory, (int)gamePlatform, LocalGameInfoFileName);
    }
    /// <summary>
    /// The platform is captured before the request. If GamePlatform changes while waiting, the
    /// response is still saved under the platform it was asked for, and the update event is
    /// skipped. Local data is reloaded first so the version sent as v matches the cache.
    /// doneCallback runs on every outcome, errors included.
    /// </summary>
    public IEnumerator DownloadGameInfo(Action<FGameDB> doneCallback = null) {
        while (downloadingGameInfo)
            yield return null;

        downloadingGameInfo = true;

		Platform downloadForPlatform = mGamePlatform;

        this.LoadDefaultGameInfo ();
        this.LoadLocalGameInfo ();

        using (WWW www = this.Request(this.GameInfoURL(downloadForPlatform))) {
            yield return this.StartCoroutine(this.HandleRequest(www));
            // m_LastError is read before any further yield, so it still holds the result that
            // HandleRequest just set for this request.
            if (m_LastError == Error.Success) {
               DataParseResult parseResult = this.ParseGameInfo(www.text);
                if (parseResult == DataParseResult.Error) {
                    m_LastError = Error.InconsistentServerData;
                    Debug.LogError("PARSE ERROR: " + m_LastError);
                } else if (parseResult == DataParseResult.DataUpdated) {
                    Debug.LogWarning("GAME INFO UPDATED downloadForPlatform: " + downloadForPlatform);
                    // The raw server text is written, so the cache file has exactly the format
                    // that ParseGameInfo just accepted.
                    this.SaveGameInfo(www.text, downloadForPlatform);
					if(mGamePlatform == downloadForPlatform) {
						GameInfoUpdateEvent();
					}
                }
            }
        }
        downloadingGameInfo = false;
        if (doneCallback != null) {
            doneCallback(this);
        }
    }
    /// <summary>
    /// Creates the platform subfolder on first save; write failures are logged and swallowed so the
    /// calling coroutine still finishes and runs its callback.
    /// </summary>
    protected void SaveGameInfo(string gameData, Platform gamePlatform) {
        try {
            if (!this.dontSaveDownloadedData) {
                string gameInfoPath = LocalGameInfoPath(gamePlatform);
                Directory.CreateDirectory(Path.GetDirectoryName(gameInfoPath));
                File.WriteAllText(gameInfoPath, gameData);
            }
            else Debug.Log("[" + Time.time + "] " + this + " would have saved game info to: " + LocalGameInfoPath(gamePlatform));
        } catch (System.Exception ex) {
            Debug.LogException(ex);
        }
    }
    /// <summary>
    /// A read failure leaves gameData null, which is still handed to ParseGameInfo. Both
    /// DataUpdated and DataUnchanged count as a successful load.
    /// </summary>
    protected bool LoadLocalGameInfo() {
        string gameInfoPath = LocalGameInfoPath(mGamePlatform);
        if (File.Exists(gameInfoPath)) {
            string gameData = null;
            try {
                gameData = File.ReadAllText(gameInfoPath);
            } catch (System.Exception ex) {
                Debug.LogException(ex);
            }
            if (ParseGameInfo(gameData) != DataParseResult.Error) {
                return true;
            }
        }
        return false;
    }
    protected bool LoadDefaultGameInfo() {
        if (defaultGameInfo != null) {
            return (ParseGameInfo(defaultGameInfo.text) != DataParseResult.Error);
        }
        return false;
    }
    /// <summary>
    /// Delegates to the DBGameInfo created in Awake, so it must not run before Awake.
    /// </summary>
    protected DataParseResult ParseGameInfo(string gameData) {
        return m_GameInfo.TryParse(gameData);
    }
	#endregion
	#region News
    /// <summary>
    /// Example without a timestamp: "...gamedata_news.php?g=X&amp;n=5&amp;p=0"; with one,
    /// "&amp;ts=" plus the escaped timestamp is inserted before p.
    /// </summary>
    public string GameNewsURL(Platform gamePlatform) {
        string url;
        if (lastNewsDownloadTime == null) {
            url = string.Format ("{0}{1}?g={2}&n={3}&p={4}",
                GAMEDATADB_SERVER_URL,
                script_gamedata_news,
                WWW.EscapeURL (this.GameIdentifier),
                newsToDownload,
                (int)gamePlatform);

        } else {
            url = string.Format ("{0}{1}?g={2}&n={3}&ts={4}&p={5}",
                GAMEDATADB_SERVER_URL, 
                script_gamedata_news,
                WWW.EscapeURL (this.GameIdentifier),
                newsToDownload,
                WWW.EscapeURL(lastNewsDownloadTime),
                (int)gamePlatform);
        }
        return url;
    }
    public static string LocalNewsInfoPath(Platform gamePlatform) {
		return string.Format("{0}/{1}/{2}", LocalGameDataDirectory, (int)gamePlatform ,LocalNewsInfoFileName);
    }
    /// <summary>
    /// newsUpdated and latestNewsStatus are reset at the start so they describe only this run. If
    /// the request fails, latestNewsStatus stays DataUnchanged.
    /// </summary>
    public IEnumerator DownloadNewsInfo(Action<FGameDB> doneCallback = null) {

        while (downloadingNewsInfo)
            yield return null;

		newsUpdated = false;
        downloadingNewsInfo = true;
		latestNewsStatus = DataParseResult.DataUnchanged;

		Platform downloadForPlatform = mGamePlatform;

		// Loading the cache sets newsList and lastNewsDownloadTime, which GameNewsURL then sends
		// as ts.
		this.LoadDefaultNewsInfo();
		this.LoadLocalNewsInfo();

        using (WWW www = this.Request(this.GameNewsURL(downloadForPlatform))) {
            yield return this.StartCoroutine(this.HandleRequest(www));
            if (m_LastError == Error.Success) {
                DataParseResult parseResult = this.ParseNewsInfo(www.text);
                if (parseResult == DataParseResult.Error) {
                    m_LastError = Error.InconsistentServerData;
                } else if (parseResult == DataParseResult.DataUpdated) {
                    newsUpdated = true;
                    this.SaveNewsInfo(www.text, downloadForPlatform);
					if(mGamePlatform == downloadForPlatform) {
						NewsInfoUpdateEvent();
					}
				}
				// Recorded only after a successful request, so it can be Error, DataUpdated or
				// DataUnchanged.
				latestNewsStatus = parseResult;
            }
        }
        downloadingNewsInfo = false;
        if (doneCallback != null) {
           doneCallback (this);
        }
    }
    protected void SaveNewsInfo(string newsData, Platform gamePlatform) {
        try {
            if (!dontSaveDownloadedData) {
                var newsInfoPath = LocalNewsInfoPath(gamePlatform);
                Directory.CreateDirectory(Path.GetDirectoryName(newsInfoPath));
                File.WriteAllText(newsInfoPath, newsData);
            }
            else Debug.Log("[" + Time.time + "] " + this + " would have saved ad info to: " + LocalNewsInfoPath(gamePlatform));
        } catch (System.Exception ex) {
            Debug.LogException(ex);
        }
    }
    /// <summary>
    /// Rebuilds a news file from the in-memory list for the current platform, using the /r/ts and
    /// /r/n layout that ParseNewsInfo reads back. The item XML comes from FNews.ToString, and the
    /// timestamp is inserted as is.
    /// </summary>
    public void SaveNews() {

        string newsString = string.Empty;
        if (lastNewsDownloadTime != null)
            newsString = "<ts>" + lastNewsDownloadTime + "</ts>";

        for (int i = 0; i < newsList.Count; i++) {
            newsString += newsList [i].ToString ();
        }

        newsString = "<r>" + newsString + "</r>";

        try {
            var newsInfoPath = LocalNewsInfoPath (mGamePlatform);
            Directory.CreateDirectory (Path.GetDirectoryName (newsInfoPath));
            File.WriteAllText (newsInfoPath, newsString);
        } catch (System.Exception ex) {
            Debug.LogException (ex);
        }
    }
    protected bool LoadLocalNewsInfo() {
        var newsInfoPath = LocalNewsInfoPath(mGamePlatform);
        if (File.Exists(newsInfoPath)) {
            string newsData = null;
            try {
                newsData = File.ReadAllText(newsInfoPath);
            } catch (System.Exception ex) {
                Debug.LogException(ex);
            }
            if (ParseNewsInfo(newsData) != DataParseResult.Error) {
                return true;
            }
        }
        return false;
    }
    protected bool LoadDefaultNewsInfo() {
        if (defaultNewsInfo != null) {
            return (ParseNewsInfo(defaultNewsInfo.text) != DataParseResult.Error);
        }
        return false;
    }
    /// <summary>
    /// On an empty string this returns Error at once. Every successful load overwrites
    /// lastNewsDownloadTime, and a missing ts resets it to null, which switches the URL back to the
    /// form without ts. Without n nodes, the list is left as it was and the result is
    /// DataUnchanged. Otherwise the list is cleared and rebuilt and the result is DataUpdated, even
    /// if every node is skipped.
    /// </summary>
    protected DataParseResult ParseNewsInfo(string newsData) {

        if (string.IsNullOrEmpty(newsData)) {
            return DataParseResult.Error;
        }

		DataParseResult newDataStatus = DataParseResult.Error;
		try {
			var doc = new XmlDocument();
			// With no resolver, LoadXml fetches no external DTDs or entities referenced by the
			// data.
			doc.XmlResolver = null;
			doc.LoadXml(newsData);
            
            XmlNodeList nodes = doc.SelectNodes("/r/ts");

			if (nodes != null && nodes.Count > 0) {
				lastNewsDownloadTime = nodes [0].InnerText;
			} else {
				lastNewsDownloadTime = null;
			}

			nodes = doc.SelectNodes("/r/n");

			if (nodes != null && nodes.Count > 0) {

				if (newsList != null && newsList.Count > 0) {
					newsList.Clear();
				} 

				// A non-numeric i, o, tn or tl makes Convert.ToInt32 throw. The catch below then
				// returns Error, with newsList already cleared and only partly refilled.
				foreach (XmlNode node in nodes) {
					if (node.Attributes.Count <= 0) {
						continue;
					}

					int n_ID;
					XmlNode attribute = node.Attributes.GetNamedItem("i");
					// Nodes without an id or a time are dropped; title and the remaining
					// attributes are optional and default to empty text.
					if (attribute == null || attribute.InnerText.Length <= 0) {
						continue;
					} else {
						n_ID = Convert.ToInt32(attribute.InnerText);
					}

					int n_Time;
					attribute = node.Attributes.GetNamedItem("o");
					if (attribute == null || attribute.InnerText.Length <= 0) {
						continue;
					} else {
						n_Time = Convert.ToInt32(attribute.InnerText);
					}

					string s_Title;
					attribute = node.Attributes.GetNamedItem("t");
					if (attribute == null || attribute.InnerText.Length <= 0) {
						s_Title = string.Empty;
					} else {
						s_Title = attribute.InnerText;
					}

					string s_Text = node.InnerText;

					// tn and tl default to Text and Url, and any integer present is cast to the
					// enum as is.
					FNewsType n_Type = FNewsType.Text;
					attribute = node.Attributes.GetNamedItem("tn");
					if (attribute != null && attribute.InnerText.Length > 0) {
						n_Type = (FNewsType)Convert.ToInt32(attribute.InnerText);
					}

					FNewsLinkType n_LinkType = FNewsLinkType.Url;
					attribute = node.Attributes.GetNamedItem("tl");
					if (attribute != null && attribute.InnerText.Length > 0) {
						n_LinkType = (FNewsLinkType)Convert.ToInt32(attribute.InnerText);
					}

					string s_ImageURL = string.Empty;
					attribute = node.Attributes.GetNamedItem("s");
					if (attribute != null && attribute.InnerText.Length > 0) {
						s_ImageURL = attribute.InnerText;
					}

					string s_GameMaps = string.Empty;
					attribute = node.Attributes.GetNamedItem("gm");
					if (attribute != null && attribute.InnerText.Length > 0) {
						s_GameMaps = attribute.InnerText;
					}

					string s_VehicleHangars = string.Empty;
					attribute = node.Attributes.GetNamedItem("vh");
					if (attribute != null && attribute.InnerText.Length > 0) {
						s_VehicleHangars = attribute.InnerText;
					}

					string s_IosURL = string.Empty;
					attribute = node.Attributes.GetNamedItem("iu");
					if (attribute != null && attribute.InnerText.Length > 0) {
						s_IosURL = attribute.InnerText;
					}

					string s_AndroidURL = string.Empty;
					attribute = node.Attributes.GetNamedItem("xu");
					if (attribute != null && attribute.InnerText.Length > 0) {
						s_AndroidURL = attribute.InnerText;
					}

					string s_ButtonText = string.Empty;
					attribute = node.Attributes.GetNamedItem("bt");
					if (attribute != null && attribute.InnerText.Length > 0) {
						s_ButtonText = attribute.InnerText;
					}

					string s_LaunchInPlayer = string.Empty;
					attribute = node.Attributes.GetNamedItem("lip");
					if (attribute != null && attribute.InnerText.Length > 0) {
						s_LaunchInPlayer = attribute.InnerText;
					}

					FNews news = new FNews(n_Type, 
					                       s_Title, 
					                       s_Text,
					                       n_ID, 
					                       n_Time, 
					                       s_IosURL, 
					                       n_LinkType, 
					                       s_AndroidURL, 
					                       s_ImageURL,
					                       s_GameMaps,
										   s_VehicleHangars,
					                       s_ButtonText,
                                           s_LaunchInPlayer);
					newsList.Add(news);
				}

				newDataStatus = DataParseResult.DataUpdated;
			}
			else {
				newDataStatus = DataParseResult.DataUnchanged;
			}

		} catch (System.Exception exc) {
			Debug.Log("[ERROR] " + this + ":ParseAdInfo() " + exc.ToString());
		}

		return newDataStatus;
	}
    #endregion
    #region Ad Info
    /// <summary>
    /// v carries m_AdInfoVersion, which is empty until some ad data has been parsed.
    /// </summary>
    public string GameAdURL(Platform gamePlatform) {
        return string.Format("{0}{1}?g={2}&v={3}&p={4}",
            GAMEDATADB_SERVER_URL, 
            script_gamedata_ad,
            WWW.EscapeURL(this.GameIdentifier),
            WWW.EscapeURL(m_AdInfoVersion),
            (int)gamePlatform);
    }
    public static string LocalAdInfoPath(Platform gamePlatform) {
        return string.Format("{0}/{1}/{2}", LocalGameDataDirectory, (int)gamePlatform, LocalAdInfoFileName);
    }
    /// <summary>
    /// Follows the same steps as DownloadGameInfo: wait on its flag, capture the platform, reload
    /// local data, request, parse, save and notify only for an unchanged platform.
    /// </summary>
    public IEnumerator DownloadAdInfo(Action<FGameDB> doneCallback = null) {
        while (downloadingAdInfo)
            yield return null;

        downloadingAdInfo = true;

		Platform downloadForPlatform = mGamePlatform;

        this.LoadDefaultAdInfo ();
		this.LoadLocalAdInfo();

        using (WWW www = this.Request(this.GameAdURL(downloadForPlatform))) {
            yield return this.StartCoroutine(this.HandleRequest(www));
            if (m_LastError == Error.Success) {
                DataParseResult parseResult = this.ParseAdInfo(www.text);
                if (parseResult == DataParseResult.Error) {
                    m_LastError = Error.InconsistentServerData;
                } else if (parseResult == DataParseResult.DataUpdated) {
                    this.SaveAdInfo(www.text, downloadForPlatform);
					if(mGamePlatform == downloadForPlatform) {
						AdInfoUpdateEvent();
					}
				}
            }
		}
        downloadingAdInfo = false;

        if (doneCallback != null) {
            doneCallback(this);
        }
	}

    protected void SaveAdInfo(string adData, Platform gamePlatform) {
        try {
            if (!this.dontSaveDownloadedData) {
                string adInfoPath = LocalAdInfoPath(gamePlatform);
                Directory.CreateDirectory(Path.GetDirectoryName(adInfoPath));
                File.WriteAllText(adInfoPath, adData);
            }
            else Debug.Log("[" + Time.time + "] " + this + " would have saved ad info to: " + LocalAdInfoPath(gamePlatform));
        } catch (System.Exception ex) {
            Debug.LogException(ex);
        }
    }
    protected bool LoadLocalAdInfo() {
        string adInfoPath = LocalAdInfoPath(mGamePlatform);
        if (File.Exists(adInfoPath)) {
            string adData = null;
            try {
                adData = File.ReadAllText(adInfoPath);
            } catch (System.Exception ex) {
                Debug.LogException(ex);
            }
            if (ParseAdInfo(adData) != DataParseResult.Error) {
                return true;
            }
        }
        return false;
    }
    protected bool LoadDefaultAdInfo() {
        if (defaultAdInfo != null) {
            return (ParseAdInfo(defaultAdInfo.text) != DataParseResult.Error);
        }
        return false;
    }
    /// <summary>
    /// A missing /r/v node leaves the result at Error. A version equal to the stored one gives
    /// DataUnchanged and touches nothing. Example: stored "7", received "8" with two valid ads, so
    /// the list is replaced, sorted, and the result is DataUpdated.
    /// </summary>
    protected DataParseResult ParseAdInfo(string adData) {

        if (string.IsNullOrEmpty(adData)) {
            return DataParseResult.Error;
        }

        DataParseResult newDataStatus = DataParseResult.Error;
        try {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(adData);
            XmlNodeList nodes = doc.SelectNodes("/r/v");
            if (nodes != null && nodes.Count > 0) {
                string version = nodes[0].InnerText;
                if (m_AdInfoVersion.CompareTo(version) != 0) {
					List<DBAdInfo> info = new List<DBAdInfo>();
                    nodes = doc.SelectNodes("/r/a");
                    foreach (XmlNode node in nodes) {
						// Ads missing any of image, link or priority, or having one empty, are
						// skipped.
						if (node.Attributes.Count <= 0) { //bad info or version nodes if any
                            continue;
                        }
						XmlNode attribute = node.Attributes.GetNamedItem("i"); //image
						XmlNode attribute2 = node.Attributes.GetNamedItem("u"); //url
						XmlNode attribute3 = node.Attributes.GetNamedItem("p"); //priority
						if (attribute == null || attribute2 == null || attribute3 == null
						    || attribute.InnerText.Length <= 0 || attribute2.InnerText.Length <= 0
						    || attribute3.InnerText.Length <= 0) {
							continue;
						}

						DBAdInfo newAd = new DBAdInfo();
						newAd.imageURL = attribute.InnerText;
						newAd.linkURL = attribute2.InnerText;
						// A non-numeric priority throws here, so the catch returns Error before
						// m_AdInfoVersion or the list has changed.
						newAd.priority = Convert.ToInt32(attribute3.InnerText);
						info.Add(newAd);
                    }
                    // The new version is kept even when no valid ads were found, so the same
                    // server data is not treated as new again.
                    m_AdInfoVersion = version;
					if (info.Count > 0) { //no reason to update if no ads have downloaded
						if(m_AdInfo != null) {
							// The old list is emptied in place, so any caller still holding it
							// from AdInfoList sees it become empty.
							m_AdInfo.Clear();
						}
						m_AdInfo = info;
						// The order comes from DBAdInfo's own comparison.
						m_AdInfo.Sort();
					}
                    newDataStatus = DataParseResult.DataUpdated;
                } else {
                    newDataStatus = DataParseResult.DataUnchanged;
                }
            }
        } catch (System.Exception exc) {
            Debug.Log("[ERROR] " + this + ":ParseAdInfo() " + exc.ToString());
        }

        return newDataStatus;
	}
    #endregion
    #region Error Handling
    /// <summary>
    /// With postData the body is sent as ASCII bytes; without it a plain request is made. null is
    /// returned only when ConnectionAvailable is false.
    /// </summary>
    public WWW Request(string URL, string postData = null) {
        if (this.ConnectionAvailable == false) {
            m_LastError = Error.ConnectionNotAvailable;
            return null;
        }
        WWW www = null;
        if (postData != null) {
            www = new WWW(URL, Encoding.ASCII.GetBytes(postData));
        } else {
            www = new WWW(URL);
        }
        return www;
    }
    /// <summary>
    /// yield return www waits until the request finishes. The checks then run in order: not done
    /// gives Timeout, an error text gives WWWError (kept for ErrorDescription), an empty body gives
    /// ServerError, and anything else gives Success. A null www gives ConnectionNotAvailable. Every
    /// path sets m_LastError.
    /// </summary>
    protected IEnumerator HandleRequest(WWW www) {
        if (www == null) {
            m_LastError = Error.ConnectionNotAvailable;
            yield break;
        }

        yield return www;

        if (!www.isDone) {
            m_LastError = Error.Timeout;
        }
        else if (!string.IsNullOrEmpty(www.error)) {
            this.m_LastError = Error.WWWError;
            this.m_LastWWWErrorDescription = www.error;
            Debug.LogError(this + " WWW Error: " + www.error + " url: " + www.url);
        }
        else if (string.IsNullOrEmpty(www.text)) {
            this.m_LastError = Error.ServerError;
        }
        else {
            this.m_LastError = Error.Success;
        }
    }
    /// <summary>
    /// For WWWError this returns the text stored by the most recent HandleRequest that failed, not
    /// one tied to the error passed in.
    /// </summary>
    public string ErrorDescription(Error error) {
        switch (error) {
            case Error.Success:
                return "Success";
            case Error.ConnectionNotAvailable:
                return "Internet not reachable";
            case Error.Timeout:
                return "Request timed out";
            case Error.WWWError:
                return this.m_LastWWWErrorDescription;
            case Error.ServerError:
                return "Remote server error";
            case Error.InconsistentServerData:
                return "Inconsistent server data.";
            default:
                return "Unnown error (this is a bug)";
        }
    }
    #endregion
}

/*
 * Drives the program's account and cloud code end to end: each test boots the game host, runs the
 * engine loop frame by frame until a condition holds, and then checks both the GUI and what the
 * test server recorded. Every test gets its own server, started with 0 and addressed through its
 * BaseUrl, which becomes the client's login URL. The helpers build on one another:
 * BootToFirstLogin feeds FastRegister and BootToLoginPanel, and the latter feeds RegisterOnTheWeb
 * and TypeAndLogIn. A restart within a test is EngineLoop.Reset followed by another boot,
 * sometimes with a new persistentDataPath so the second start has none of the first one's local
 * files. PauseAndResume is the step that makes the game upload progress and read inter-app links.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using LorsaVex;
using Start;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The account and cloud features (accounts and login, progress, stats, scoreboards, news, codes, purchases, the offline save) through the program's managers and the
    /// persistent GUI, against the server stand-in started for each test.
    /// </summary>
    public class CloudTests : EngineTest
    {
        /// <summary>
        /// The game key under which the server's stored values and stat counts are looked up.
        /// </summary>
        const string Game = LoaderSceneBuilder.GameIdentifier;

        /// <summary>
        /// xUnit makes a new instance of the class for each test, so each test has its own server
        /// and its own live data.
        /// </summary>
        readonly CloudServer.Server server = new CloudServer.Server();

        /// <summary>
        /// Runs after the EngineTest constructor and before each test.
        /// </summary>
        public CloudTests()
        {
            server.Start(0);
            // The client reads the login URL from this static field, so it must be set before any
            // boot.
            LorsaVexConst.kLoginServerURLBase = server.BaseUrl;
            // The client caches, for up to an hour, which host holds a key or a user's data: a host
            // of the previous test's server, which has gone.
            foreach (string cache in new[] { "key2host", "uid2loc" })
            {
                ((Dictionary<string, string>)typeof(LorsaVexConnection).GetField(cache, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            }
        }

        /// <summary>
        /// The engine is torn down first, while the server still answers; only then is the server
        /// stopped and the URL cleared, so nothing that runs later points at a stopped server.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            server.Stop();
            LorsaVexConst.kLoginServerURLBase = null;
        }

        #region helpers
        static FGUIPersistantController Gui
        {
            get { return MainController.persistantGUI; }
        }

        static FAccountsManager Accounts
        {
            get { return FAccountsManager.sharedManager; }
        }

        /// <summary>
        /// Turns seconds into a frame budget and fails the test if the condition never becomes
        /// true. For example, with a frame duration of 0.02 s the default 30 s is 1500 frames;
        /// CeilToInt rounds up, so a part of a frame still counts as a whole one.
        /// </summary>
        static void Until(Func<bool> condition, float seconds = 30f)
        {
            Assert.True(EngineLoop.RunUntil(condition, Mathf.CeilToInt(seconds / EngineLoop.frameDuration)));
        }

        /// <summary>
        /// Half a second of frames passes before the button is checked, so a control that was just
        /// shown has time to settle. The click must then be accepted: DoClick returning false fails
        /// the test.
        /// </summary>
        static void Click(dfControl button)
        {
            EngineLoop.RunFor(0.5f);
            Until(() => button.AcceptsUserInput);
            Assert.True(button.DoClick());
        }

        static bool LoggedInAs(string alias)
        {
            // The manager may not exist yet before the first boot, hence the null check.
            FAccountBase a = Accounts != null ? Accounts.LoggedInAccount : null;
            // A login still in progress does not count, even when the alias already matches.
            return a != null && a.UserAlias == alias && a.IsLoggedIn && !Accounts.IsProcessingAccountLogin;
        }

        static bool AcceptWindowSays(string title)
        {
            // Both the window's shown state and its title must match, so a window still showing an
            // earlier title is not taken for the new one.
            return Gui.acceptWindow.actualStatus && Gui.acceptWindow.titleLabel.Text == title;
        }

        /// <summary>What the player does to every object when the app goes to the background and back.</summary>
        static void PauseAndResume()
        {
            // Pausing and then resuming, in that order, is what the game code reacts to when it
            // uploads progress or reads inter-app data.
            foreach (bool paused in new[] { true, false })
            {
                // ToList takes a snapshot before any message is sent, so handlers that create or
                // destroy objects do not change the loop. Distinct sends each object the message
                // only once, because SendMessage already reaches every component on it.
                foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Select(b => b.gameObject).Distinct().ToList())
                {
                    go.SendMessage("OnApplicationPause", paused, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        /// <summary>The program starts and shows its first-login (fast register) panel.</summary>
        static FGUILoginPanel BootToFirstLogin()
        {
            GameHost.Boot();
            // The panel must be open and in its first-login mode; the game's own boot decides when
            // that happens.
            Until(() => Gui != null && Gui.loginPanel.actualStatus && Gui.loginPanel.first);
            return Gui.loginPanel;
        }

        /// <summary>First start: the pilot's name is typed in the welcome panel and sent.</summary>
        static void FastRegister(string name)
        {
            FGUILoginPanel login = BootToFirstLogin();
            login.usernameFirstTime_textBox.Text = name;
            Click(login.loginButton);
            // Registration goes to the server, so this waits on the logged-in state rather than on
            // the panel.
            Until(() => LoggedInAs(name));
        }

        /// <summary>First start of a player who has an account: "already registered" opens the login panel.</summary>
        static FGUILoginPanel BootToLoginPanel()
        {
            FGUILoginPanel login = BootToFirstLogin();
            Click(login.alreadyRegisteredButton);
            // Leaving the first mode is the sign that the full login form is showing.
            Until(() => login.actualStatus && !login.first);
            return login;
        }

        /// <summary>The panel's register button opens the server's form; the player fills it in the browser.</summary>
        static void RegisterOnTheWeb(FGUILoginPanel login, string alias, string mail, string password)
        {
            // The button opens a URL, which the game records in Application.lastOpenedURL; the
            // test posts the form fields u, m and p to it, blocking on each Result.
            Click(login.createButton);
            using (HttpClient browser = new HttpClient())
            {
                FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> { { "u", alias }, { "m", mail }, { "p", password } });
                Assert.Contains("Account created", browser.PostAsync(Application.lastOpenedURL, form).Result.Content.ReadAsStringAsync().Result);
            }
        }

        static void TypeAndLogIn(FGUILoginPanel login, string alias, string password)
        {
            // Lets the panel settle before its text boxes are filled.
            EngineLoop.RunFor(0.5f);
            login.username_textBox.Text = alias;
            login.password_textBox.Text = password;
            Click(login.loginButton);
        }

        /// <summary>First start of a new player who registers on the web form and logs in.</summary>
        static void RegisterAndLogIn(string alias, string password)
        {
            FGUILoginPanel login = BootToLoginPanel();
            RegisterOnTheWeb(login, alias, alias + "@example.com", password);
            TypeAndLogIn(login, alias, password);
            Until(() => LoggedInAs(alias));
        }

        /// <summary>A start on which the registered player logs in through the login panel.</summary>
        static void StartAndLogIn(string alias, string password)
        {
            TypeAndLogIn(BootToLoginPanel(), alias, password);
            Until(() => LoggedInAs(alias));
        }

        /// <summary>The persistent GUI's change-of-password window, which no button of the game opens.</summary>
        static FGUIChangeOfPasswordWindow ChangeOfPasswordWindow()
        {
            // Reached through its path in the GUI hierarchy, since no game button shows it.
            return Gui.transform.Find("UI Root/ChangeOfPasswordWindow").GetComponent<FGUIChangeOfPasswordWindow>();
        }

        /// <summary>The main menu's account button (top left), once the menu takes input.</summary>
        static void OpenAccountPanel()
        {
            // The menu builds this button some frames after login, so its existence is waited for
            // before it is looked up.
            Until(() => GameObject.Find("MenuGUI/UI Root/AccountButtonPanel/AccountButton") != null);
            Click(GameObject.Find("MenuGUI/UI Root/AccountButtonPanel/AccountButton").GetComponent<dfButton>());
            Assert.True(Gui.accountPanel.actualStatus);
        }

        static List<Ranking> HighScores(string board, bool local)
        {
            List<Ranking> list = null;
            // A null result becomes an empty list, so the wait ends even when the lookup fails and
            // the test fails on its own assertion.
            FScoreboardManager.GetHighScores(board, 0, 10, FDTTimeScope.All, (id, r) => list = r ?? new List<Ranking>(), local);
            Until(() => list != null);
            return list;
        }
        #endregion

        #region player flows
        [Fact]
        public void FirstStartCreatesTheAccountAndLogsInAndTheNextStartLogsItInAgain()
        {
            // The counters are bumped by static events; the finally block unsubscribes them so
            // they outlive neither this test nor its failure.
            int dataLoaded = 0, checks = 0;
            Action loaded = () => dataLoaded++;
            Action check = () => checks++;
            FAccountsManager.onAccountDataLoaded += loaded;
            FAccountsManager.onWillRefreshConnectionStatus += check;
            try
            {
                FastRegister("Pilot");

                FAccount online = Assert.IsType<FAccount>(Accounts.LoggedInAccount);
                // The online account is linked to the local shadow account that has the same
                // alias.
                Assert.Same(Accounts.FindShadowAccountByAlias("Pilot"), online.linkedAccount.Value);
                Assert.NotNull(server.Live.UserIdOf("Pilot"));
                Assert.True(dataLoaded > 0);

                EngineLoop.Reset();
                // The second start logs in again by itself, with no login panel shown.
                GameHost.Boot();
                Until(() => LoggedInAs("Pilot"));
                Assert.IsType<FAccount>(Accounts.LoggedInAccount);
                Assert.False(Gui.loginPanel.actualStatus);

                // Resetting the count after the login leaves only the periodic checks; five
                // seconds more than one interval must bring exactly one.
                checks = 0;
                EngineLoop.RunFor(FAccountsManager.CONNECTION_CHECK_INTERVAL_SECONDS + 5f);
                Assert.Equal(1, checks);
            }
            finally
            {
                FAccountsManager.onAccountDataLoaded -= loaded;
                FAccountsManager.onWillRefreshConnectionStatus -= check;
            }
        }

        [Fact]
        public void RegisterLogInChangeThePasswordAndLogOut()
        {
            RegisterAndLogIn("pilot1", "secret1");
            Assert.IsType<FAccount>(Accounts.LoggedInAccount);

            // Filled and accepted directly, as a player would once the window is open.
            FGUIChangeOfPasswordWindow change = ChangeOfPasswordWindow();
            change.Show();
            change.oldPasswordField.Text = "secret1";
            change.newPasswordField.Text = "secret2";
            change.newPasswordVerifyField.Text = "secret2";
            change.AcceptButton();
            Until(() => Gui.statusDisplayPanel.contentDisplay.Text == "Password changed successfully");

            OpenAccountPanel();
            Click(Gui.accountPanel.logoutButton);
            // Logging out leaves no account and returns to the first-login panel.
            Until(() => Gui.firstLoginPanel.actualStatus);
            Assert.Null(Accounts.LoggedInAccount);

            // The first-login panel's own login button opens the full form, where only the new
            // password is used.
            Click(Gui.firstLoginPanel.transform.Find("LoginButton").GetComponent<dfButton>());
            Until(() => Gui.loginPanel.actualStatus && !Gui.loginPanel.first);
            TypeAndLogIn(Gui.loginPanel, "pilot1", "secret2");
            Until(() => LoggedInAs("pilot1"));
        }

        [Fact]
        public void WrongPasswordIsRefusedWithTheGameErrorText()
        {
            FGUILoginPanel login = BootToLoginPanel();
            RegisterOnTheWeb(login, "pilot1", "pilot1@example.com", "secret1");
            TypeAndLogIn(login, "pilot1", "wrong");

            Until(() => AcceptWindowSays("Login Failed"));
            // The message is the game's own text for an authentication failure, not the server's
            // wording.
            Assert.Equal(LorsaVexConst.GetHumanReadableErrorDescription(Error.AuthenticationFailed), Gui.acceptWindow.mainLabel.Text);
            Until(() => login.actualStatus && !login.first);
            // An "is" test is false for null too, so this passes whether a shadow account remains
            // or no account at all.
            Assert.False(Accounts.LoggedInAccount is FAccount);
        }

        [Fact]
        public void ForgotPasswordMailsTheAccount()
        {
            FGUILoginPanel login = BootToLoginPanel();
            RegisterOnTheWeb(login, "pilot1", "pilot1@example.com", "secret1");
            // The forgot flow uses the alias typed in the box, so it is filled before the click.
            login.username_textBox.Text = "pilot1";

            Click(login.forgotButton);
            Until(() => AcceptWindowSays("Forgot"));
            // The first window asks for confirmation; the mail is requested only after it is
            // accepted.
            Click(Gui.acceptWindow.acceptButton);

            Until(() => AcceptWindowSays("Forgot Password"));
            Assert.Equal("We have sent you an e-mail.", Gui.acceptWindow.mainLabel.Text);
            Assert.Contains(server.Live.Outbox, m => m.To == "pilot1@example.com");
        }

        [Fact]
        public void ProgressSetWithPlayerPrefsIsUploadedAndComesBackOnANewLogin()
        {
            RegisterAndLogIn("pilot1", "secret1");
            string uid = Accounts.LoggedInAccount.UserID;

            FPlayerPrefs.SetInt("unlockedHangar", 3);
            PauseAndResume();
            // The server sees the value only after the pause and resume.
            Until(() => server.Live.StoredValue(uid, Game, "unlockedHangar") == "3");

            EngineLoop.Reset();
            // A fresh data path gives the second start no local copy, so the 3 read below can only
            // have come from the server.
            Application.persistentDataPath = Path.Combine(dataPath, "otherDevice");
            StartAndLogIn("pilot1", "secret1");
            Assert.Equal(3, FPlayerPrefs.GetInt("unlockedHangar"));
        }

        [Fact]
        public void ProgressBeyondOneUploadBatchIsSentOnTheNextPause()
        {
            RegisterAndLogIn("pilot1", "secret1");
            string uid = Accounts.LoggedInAccount.UserID;

            // Seventy keys are more than one upload sends: the first pause stores hangar0, and
            // only after a second pause does hangar69 arrive.
            for (int i = 0; i < 70; i++)
            {
                FPlayerPrefs.SetInt("hangar" + i, i);
            }
            PauseAndResume();
            Until(() => server.Live.StoredValue(uid, Game, "hangar0") == "0");
            EngineLoop.RunFor(1f);
            PauseAndResume();
            Until(() => server.Live.StoredValue(uid, Game, "hangar69") == "69");
        }

        [Fact]
        public void EachStartCountsAnAnonymousStat()
        {
            string device = SystemInfo.graphicsDeviceName;
            GameHost.Boot();
            // The first boot counts one access and one start for this graphics device.
            Until(() => server.Live.StatCount(Game, "general.access.counter") == 1 && server.Live.StatCount(Game, device) == 1);

            EngineLoop.Reset();
            GameHost.Boot();
            Until(() => server.Live.StatCount(Game, "general.access.counter") == 2);
            // The access counter grows on every start, but after another second the device stat is
            // still 1.
            EngineLoop.RunFor(1f);
            Assert.Equal(1, server.Live.StatCount(Game, device));
        }

        [Fact]
        public void AnOfflineScoreGoesToTheLocalScoreboard()
        {
            // A host under .invalid never resolves, so the game falls back to offline mode.
            LorsaVexConst.kLoginServerURLBase = "http://cloud.invalid/lv";
            FastRegister("Solo");
            Assert.True(Accounts.offlineMode);
            Assert.IsType<FAccountShadow>(Accounts.LoggedInAccount);

            // The test expects a score of 1200 to appear on the board as 12000000, ten thousand
            // times larger.
            new FGameModeStat("Score", 1200f) { leaderboardId = GameCatalogue.RodeoBoard }.HandleScoreboard();
            PauseAndResume();

            Assert.Contains(HighScores(GameCatalogue.RodeoBoard, true), r => r.userAlias == "Solo" && r.score == 12000000);
            // The local board is saved in the file prefs under this key.
            Assert.Contains("Solo", FilePrefs.GetString("locsb/sc", ""));
        }

        [Fact]
        public void GameDbLoadsNewsAndGameInfoFromTheServerAndFallsBackToItsCache()
        {
            int updates = 0;
            Action updated = () => updates++;
            FGameDB.onGameInfoUpdate += updated;
            FGameDB.onAdInfoUpdate += updated;
            FGameDB.onNewsInfoUpdate += updated;
            try
            {
                GameHost.Boot();
                // Each of the three events fires once when game info, ads and news have arrived.
                Until(() => updates == 3);
                Assert.Equal(server.BaseUrl + "/gamedata/faq.html", FGameDB.GetString("FaqLink"));
                Assert.Equal(2, FGameDB.sharedDB.newsList.Count);
                Assert.Single(FGameDB.AdInfoList);

                // With the server gone, the second boot fails to download and must fall back on
                // what the first boot cached.
                server.Stop();
                EngineLoop.Reset();
                GameHost.Boot();
                FGameDB db = FGameDB.sharedDB;
                Until(() => db.LastError == FGameDB.Error.WWWError);
                Assert.Equal(server.BaseUrl + "/gamedata/faq.html", FGameDB.GetString("FaqLink"));
                Assert.Equal(2, db.newsList.Count);
                Assert.Single(FGameDB.AdInfoList);
            }
            finally
            {
                FGameDB.onGameInfoUpdate -= updated;
                FGameDB.onAdInfoUpdate -= updated;
                FGameDB.onNewsInfoUpdate -= updated;
            }
        }

        [Fact]
        public void ASocialLoginWithNoPlatformOnTheDesktopIsReported()
        {
            FGUILoginPanel login = BootToFirstLogin();
            Assert.Null(FSocialPlatform.ActiveSocialPlatform);

            // The answer comes at once: the asserts below need no frames to pass.
            FLoginManager.instance.LoginThroughSocialPlatform();

            Assert.True(Gui.acceptWindow.actualStatus);
            Assert.Equal("Login Failed:\nNo social platform to login to", Gui.acceptWindow.mainLabel.Text);
            Assert.True(login.actualStatus && login.first);
        }

        [Fact]
        public void TheSisterAppGiftLinkWithNoDataChangesNothing()
        {
            FastRegister("Pilot");
            EngineLoop.RunFor(3f);

            // With no link data, a pause changes nothing.
            PauseAndResume();
            Assert.False(Gui.acceptWindow.actualStatus);
            Assert.False(PlayerPrefs.HasKey("kRCP2GiftURL"));
            Assert.False(FPlayerPrefs.HasKey("rcp2gift"));

            // A value under the sister app's prefix is read on the next resume, stored as
            // rcp2gift, shown in a window and then removed.
            PlayerPrefs.SetString("com.dorvelin.rcplane2." + FInterApp.kFInterAppDataKey, "setkey?rcp2gift=1");
            PauseAndResume();
            Assert.Equal(1, FPlayerPrefs.GetInt("rcp2gift"));
            Assert.True(AcceptWindowSays("RC Plane 2 Gift"));
            Assert.Null(FInterApp.GetInterAppData("com.dorvelin.rcplane2"));

            // A link whose query holds a nested address is still read.
            PlayerPrefs.SetString("com.dorvelin.rcplane2." + FInterApp.kFInterAppDataKey, "setkey?rcp2gift=2&back=rcp2://home");
            PauseAndResume();
            Assert.Equal(2, FPlayerPrefs.GetInt("rcp2gift"));
        }

        [Fact]
        public void TheAccountPanelsAchievementsButtonListsTheGamesAchievementsByName()
        {
            FastRegister("Pilot");
            OpenAccountPanel();

            Click(Gui.accountPanel.transform.Find("AchievementsButton").GetComponent<dfButton>());

            FGUIAchievementPanel panel = Gui.achievementPanel;
            Assert.True(panel.actualStatus);
            // The expected names are in alphabetical order, so the panel's order must match.
            Assert.Equal(new[] { "Diamond", "Hundred coins", "Rodeo rider", "Rodeo star", "Three-ship", "Wingman" }, panel.achievementLines.Select(l => l.achievementName.Text));
            Assert.False(panel.emptyMessage.IsVisible);
        }
        #endregion

        #region rules and error paths
        [Fact]
        public void MergeRulesKeepTheBiggerTheSmallerTheLatestOrTheSum()
        {
            BootToFirstLogin();
            FAccountShadow account = Accounts.DefaultAccount;

            // IfBigger keeps 10 over 5 and then takes 20.
            account.SetInt("best", 10, GameDatumMergeCondition.IfBigger);
            account.SetInt("best", 5, GameDatumMergeCondition.IfBigger);
            Assert.Equal(10, account.GetInt("best", 0));
            account.SetInt("best", 20, GameDatumMergeCondition.IfBigger);
            Assert.Equal(20, account.GetInt("best", 0));

            // IfSmaller keeps 50 over 60 and then takes 40.
            account.SetInt("lap", 50, GameDatumMergeCondition.IfSmaller);
            account.SetInt("lap", 60, GameDatumMergeCondition.IfSmaller);
            Assert.Equal(50, account.GetInt("lap", 0));
            account.SetInt("lap", 40, GameDatumMergeCondition.IfSmaller);
            Assert.Equal(40, account.GetInt("lap", 0));

            account.SetInt("opt", 7, GameDatumMergeCondition.Always);
            // AlwaysFromClient overwrites the earlier 7 with 3.
            account.SetInt("opt", 3, GameDatumMergeCondition.AlwaysFromClient);
            Assert.Equal(3, account.GetInt("opt", 0));

            // Add mode sums the values: 2 + 3 = 5.
            account.SetStat("count", 2L, GameDatumMergeCondition.Always, GDBSetMode.Add);
            account.SetStat("count", 3L, GameDatumMergeCondition.Always, GDBSetMode.Add);
            Assert.Equal(5L, account.GetStat("count", 0L));

            // A server value of 15 merged with IfBigger loses to the local 20.
            account.ServerMergeDatum(new GameDatum("best", "15", GDBKeyType.Pref, GDBValueType.Int, GDBSetMode.Overwrite, GameDatumMergeCondition.IfBigger));
            Assert.Equal(20, account.GetInt("best", 0));
        }

        [Fact]
        public void APromoCodeTheServerDoesNotKnowIsRefused()
        {
            FastRegister("Pilot");
            OpenAccountPanel();

            Click(Gui.accountPanel.redeemCodeButton);
            Until(() => Gui.textFieldPanel.actualStatus);
            Gui.textFieldPanel.textBox.Text = "FREEPLANES";
            // The server does not know this code, so the game shows the failed-operation error
            // text and the player stays logged in.
            Click(Gui.textFieldPanel.okButton);

            Until(() => Gui.statusDisplayPanel.contentDisplay.Text == "Error: " + LorsaVexConst.GetHumanReadableErrorDescription(Error.OperationFailed));
            Assert.True(LoggedInAs("Pilot"));
        }

        [Fact]
        public void APurchaseClaimIsRefusedByTheServerAndUnlocksNothingOnTheAccount()
        {
            RegisterAndLogIn("pilot1", "secret1");
            FAccountBase account = Accounts.LoggedInAccount;

            Error? result = null;
            account.BuyItemOSX("fullEdition", "com.example.full", "NOT-A-RECEIPT", (e, m) => result = e);
            Until(() => result != null);
            Assert.NotEqual(Error.OperationSuccess, result);
            // Nothing was stored under the purchase key, and a second device that logs in gets no
            // unlock either.
            Assert.Null(server.Live.StoredValue(account.UserID, "gpvt", "fullEdition"));

            EngineLoop.Reset();
            Application.persistentDataPath = Path.Combine(dataPath, "otherDevice");
            StartAndLogIn("pilot1", "secret1");
            Assert.False(FPlayerPrefs.GetBool("fullEdition"));
        }

        [Fact]
        public void TheOfflineSaveIsReadBackButATamperedFileIsRejected()
        {
            BootToFirstLogin();
            FPlayerPrefs.SetInt("unlockedHangar", 7);
            string file = Path.Combine(dataPath, "accdata", FAccountsManager.DefaultAccountID + "_gdata.dat");
            // The key name never shows as plain text in the saved file.
            Assert.DoesNotContain("unlockedHangar", File.ReadAllText(file));

            EngineLoop.Reset();
            BootToFirstLogin();
            Assert.Equal(7, FPlayerPrefs.GetInt("unlockedHangar"));

            byte[] bytes = File.ReadAllBytes(file);
            // Flipping one bit of byte 20 is enough for the next start to reject the file and fall
            // back to the default of 0.
            bytes[20] ^= 1;
            File.WriteAllBytes(file, bytes);
            EngineLoop.Reset();
            BootToFirstLogin();
            Assert.Equal(0, FPlayerPrefs.GetInt("unlockedHangar"));
        }
        #endregion
    }
}

/*
 * Exercises the start flow end to end through HostSession or the Host wrapper. Each test types
 * into and taps scene objects by hierarchy path, then asserts on the rendered screen text, whose
 * first heading names the top view. Tests that need an existing account sign up in a first Host,
 * then Restart on a different data folder against the same db.json; the account then exists, but
 * the app opens at Start View. Refused points the sign-in URL at a closed loopback port and
 * restores it before asserting. PlayerPrefs and the manager singletons are read directly to check
 * stored state.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using SolviviaHost;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using ZALDELIA;
using ZALDELIA.Solvivia;

namespace Solvivia.Tests;

/// <summary>Start, account, login, forgot password, logout, back navigation and restart.</summary>
public class StartJobsTests
{
    /// <summary>
    /// Hierarchy path prefixes of each form's panel; commands append a child name to them.
    /// </summary>
    const string Create = "Create Account View/Panel image/";
    const string Login = "Login View/Panel image/";
    const string Forgot = "Forgot Login View/Panel image/";
    /// <summary>
    /// Dismisses the Confirm View dialog with its Ok button.
    /// </summary>
    const string Ok = "tap Confirm View/Panel image/Row null/Ok button";

    static T Find<T>(string path) where T : Component
    {
        // Resolves the path in the running scene and returns the T component on that object; the
        // second result of Resolve is discarded.
        return HostSession.Resolve(path, out _).GetComponent<T>();
    }

    /// <summary>A loopback URL whose port nothing listens on: a connection to it is refused.</summary>
    static string ClosedPortUrl()
    {
        // Port 0 lets the OS pick a free port. Stopping the listener at once leaves that port with
        // no listener, so a connect is refused instead of waiting.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return "http://127.0.0.1:" + port + "/";
    }

    /// <summary>Runs the commands with the sign-in service at a closed port (a refused connection); returns the screen.</summary>
    static string Refused(Host h, params string[] commands)
    {
        string url = FirebaseAuthenticationManager.I.authUrl;
        FirebaseAuthenticationManager.I.authUrl = ClosedPortUrl();
        string screen = h.Do(commands);
        // The URL is restored right after the commands and before any assertion, so the dismissing
        // Ok and later steps use the real service.
        FirebaseAuthenticationManager.I.authUrl = url;
        Assert.StartsWith("== Confirm View ==", screen);
        Assert.Contains("unknown problem", screen);
        // A refused connection must end in an error dialog with no overlay left behind.
        Assert.DoesNotContain("Overlay View", screen);
        // Returns the screen after dismissing the dialog, so callers can see which view stayed
        // open.
        return h.Do(Ok);
    }

    /// <summary>Closes the two help frames that the first visit of a screen shows.</summary>
    static string[] SkipHelp(string help) => new[] { "tap " + help + "/Button click through", "tap " + help + "/Button click through" };

    /// <summary>
    /// Each row gives screen size, DPI, platform and optional stored int prefs. It also gives the
    /// expected layout and UI size, which is read back as the height of a dialog row.
    /// </summary>
    [Theory]
    [InlineData(1080, 1920, 420f, RuntimePlatform.Android, null, DisplayType.Portrait, 40)]
    // a desktop player; a first start drops what was stored
    [InlineData(1080, 1920, 420f, RuntimePlatform.WindowsPlayer, "\"ZALDELIA_UISize\":60", DisplayType.PortraitLarge, 40)]
    // a stored landscape preference without a landscape scene; the stored UI size of a second start
    [InlineData(1536, 2048, 264f, RuntimePlatform.Android, "\"ZALDELIA_APOC_VER_2\":1,\"ZALDELIA_DisplayType\":1,\"ZALDELIA_UISize\":60", DisplayType.PortraitLarge, 60)]
    public void Start_ChoosesLayoutLoadsContentShowsStart(int width, int height, float dpi, RuntimePlatform platform, string storedInts, DisplayType layout, int uiSize)
    {
        string dir = Path.Combine(Path.GetTempPath(), "solvivia-test-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        // The prefs file is written before the session exists, so the app finds these values on
        // its start as if a previous run had stored them.
        if (storedInts != null) File.WriteAllText(Path.Combine(dir, "data.prefs.json"), "{\"ints\":{" + storedInts + "}}");
        // settle: false lets the test see the loading screen before startup finishes.
        using var session = new HostSession(Path.Combine(dir, "data"), Path.Combine(dir, "db.json"), width, height, dpi, null, platform, settle: false);

        // After a tenth of a second of frames, the package check is still on screen.
        HostSession.RunFrames(0.1f);
        Assert.Contains("CHECKING FOR NEW PACKAGES", session.Screen());
        session.Settle();
        string screen = session.Screen();
        Assert.StartsWith("== Start View ==", screen);
        Assert.DoesNotContain("Overlay View", screen);
        Assert.Equal(layout, AppManager.I.displayType);
        // Settling finishes the content download, so the database file exists and cards are
        // loaded.
        Assert.True(File.Exists(Path.Combine(dir, "data", "database.json")));
        Assert.NotEmpty(ContentManager.I.allCardsRC);

        session.Run("tap Start View/Create account button");
        // Submitting the empty form raises a validation dialog, whose row height shows the UI size
        // in effect.
        session.Run("tap " + Create + "Row null/Ok button");
        Assert.Contains("All three input fields must be populated.", session.Screen());
        Assert.Equal(uiSize, Find<RectTransform>("Confirm View/Panel image/Row null").sizeDelta.y);
    }

    [Fact]
    public void CreateAccount_ValidatesThenOpensMainAndRemembersUser()
    {
        using var first = new Host();
        first.SignUp("taken@mail.io");
        using var h = first.Restart("other");
        h.Do("tap Start View/Create account button");
        (string email, string pw, string confirm, string message)[] bad =
        {
            ("", "password1", "password1", "All three input fields must be populated."),
            ("nomail", "password1", "password1", "Email is not valid."),
            ("a@b.io", "password1", "password2", "Passwords don't match."),
            ("a@b.io", "short", "short", "Password must be 8 or more characters."),
            ("taken@mail.io", "password1", "password1", "this email address is already in use"),
        };
        // Each row breaks one rule, keeps the other inputs valid and expects its message. Ok
        // dismisses the dialog and leaves the form open for the next row.
        foreach (var c in bad)
        {
            string screen = h.Do("type " + Create + "Email inputField " + c.email, "type " + Create + "Password inputField " + c.pw,
                "type " + Create + "Password confirm inputField " + c.confirm, "tap " + Create + "Row null/Ok button");
            Assert.StartsWith("== Confirm View ==", screen);
            Assert.Contains(c.message, screen);
            h.Do(Ok);
        }
        h.Do("type " + Create + "Email inputField new@mail.io", "type " + Create + "Password inputField password1",
            "type " + Create + "Password confirm inputField password1");
        // After a refused request the dialog returns to the create form with its fields still in
        // place.
        Assert.Contains("== Create Account View ==", Refused(h, "tap " + Create + "Row null/Ok button"));
        // The passwords are typed again before the attempt that reaches the service; the email
        // stays as typed.
        h.Do("type " + Create + "Password inputField password1", "type " + Create + "Password confirm inputField password1",
            "tap " + Create + "Row null/Ok button");
        // A successful sign-up opens Main View under its two help frames.
        Assert.Contains("== Main View ==", h.Do(SkipHelp("Main Help View")));
        // The validated email is stored in PlayerPrefs; the restart tests rely on it to skip Start
        // View.
        Assert.Equal("new@mail.io", PlayerPrefs.GetString("APOC_validatedUserEmail"));
    }

    [Fact]
    public void Login_ValidatesThenOpensMainAndPrefillsEmail()
    {
        using var first = new Host();
        first.SignUp("user@mail.io", "password1");
        using var h = first.Restart("other");
        h.Do("tap Start View/Login button");
        (string email, string pw, string message)[] bad =
        {
            ("user@mail.io", "", "Both input fields must be populated."),
            ("usermailio", "password1", "Email is not valid."),
            ("user@mail.io", "short", "Password must be 8 or more characters."),
            ("nobody@mail.io", "password1", "Oops, that attempt failed."),
            ("user@mail.io", "password2", "Oops, that attempt failed."),
        };
        // Each row breaks one rule. The last two reach the service and both show the same failure
        // text, whether the account is unknown or the password is wrong.
        foreach (var c in bad)
        {
            string screen = h.Do("type " + Login + "Email inputField " + c.email, "type " + Login + "Password inputField " + c.pw,
                "tap " + Login + "Row null/Ok button");
            Assert.StartsWith("== Confirm View ==", screen);
            Assert.Contains(c.message, screen);
            h.Do(Ok);
        }
        h.Do("type " + Login + "Email inputField user@mail.io", "type " + Login + "Password inputField password1");
        Assert.Contains("== Login View ==", Refused(h, "tap " + Login + "Row null/Ok button"));
        h.Do("type " + Login + "Password inputField password1", "tap " + Login + "Row null/Ok button");
        // Do with no commands only returns the current screen; after login the Main help frames
        // are on top.
        Assert.StartsWith("== Main Help View ==", h.Do());

        // A second restart on the same "other" folder finds the remembered user. It opens Main
        // View directly, with the login email field prefilled.
        using var again = h.Restart("other");
        string restarted = again.Do();
        Assert.Contains("== Main View ==", restarted);
        Assert.DoesNotContain("Start View", restarted);
        Assert.Equal("user@mail.io", Find<TMPro.TMP_InputField>(Login + "Email inputField").text);
    }

    [Fact]
    public void ForgotPassword_ValidatesAndReportsUnknownOrSent()
    {
        using var first = new Host();
        first.SignUp("known@mail.io");
        using var h = first.Restart("other");
        string[] open = { "tap Start View/Login button", "tap " + Login + "Forgot button" };
        // a request closes the form first; a local check keeps it open
        (string email, string message, bool sent)[] cases =
        {
            ("", "The email field must be populated.", false),
            ("knownmail", "Email is not valid.", false),
            ("nobody@mail.io", "That email may not exist in our system.", true),
            ("known@mail.io", "Email Sent", true),
        };
        // Each case reopens the form from Start View. A row that reaches the service finds the
        // form already closed, so Ok lands on Start View. A local validation failure leaves the
        // form open, and Cancel closes it.
        foreach (var c in cases)
        {
            h.Do(open);
            string screen = h.Do("type " + Forgot + "Email inputField " + c.email, "tap " + Forgot + "Row null/Ok button");
            Assert.StartsWith("== Confirm View ==", screen);
            Assert.Contains(c.message, screen);
            h.Do(Ok);
            if (c.sent) Assert.StartsWith("== Start View ==", h.Do());
            else h.Do("tap " + Forgot + "Row null/Cancel button");
        }
        h.Do(open);
        h.Do("type " + Forgot + "Email inputField known@mail.io");
        // A refused reset request also ends at Start View, because the form closed before the
        // request.
        Assert.StartsWith("== Start View ==", Refused(h, "tap " + Forgot + "Row null/Ok button"));
    }

    [Fact]
    public void Logout_NoKeepsUser_YesShowsStartAndForgetsUser()
    {
        using var h = new Host();
        h.SignUp("out@mail.io");
        // Opens the menu and taps the entry that raises the "Log Out?" confirmation.
        string[] logout = { "tap Main View/Menu button", "tap Menu View/Shift null/Menu options null/Menu(Clone)#6" };
        h.Do(SkipHelp("Main Help View"));
        Assert.Contains("Log Out?", h.Do(logout));
        // No closes the dialog, stays on Main View and keeps the stored email.
        string no = h.Do("tap Confirm View/Panel image/Row null/No button");
        Assert.Contains("== Main View ==", no);
        Assert.DoesNotContain("Log Out?", no);
        Assert.Equal("out@mail.io", PlayerPrefs.GetString("APOC_validatedUserEmail"));

        h.Do(logout);
        // Yes returns to Start View and clears the stored email to an empty string. A restart on
        // the same folders therefore opens at Start View too.
        string screen = h.Do("tap Confirm View/Panel image/Row null/Yes button");
        Assert.StartsWith("== Start View ==", screen);
        Assert.DoesNotContain("Main View", screen);
        Assert.Equal("", PlayerPrefs.GetString("APOC_validatedUserEmail"));
        using var again = h.Restart();
        Assert.StartsWith("== Start View ==", again.Do());
    }

    [Fact]
    public void EscapeAndBack_GoBackOneScreenEach()
    {
        using var h = new Host();
        h.SignUp("nav@mail.io");
        h.Do(SkipHelp("Main Help View"));
        h.Do("tap Main View/Play groups button");
        h.Do(SkipHelp("All Groups Help View"));
        // Opens the gallery and taps a card header, then a card in the following entry, to reach
        // Card Examine.
        h.Do("tap All Groups View/Gallery button", "tap Generic Search View/Layout/ScrollRect null/Contents null/Placeholder(Clone)#1/Card Header(Clone)",
            "tap Generic Search View/Layout/ScrollRect null/Contents null/Placeholder(Clone)#2/Card(Clone)");
        Assert.StartsWith("== Card Examine View ==", h.Do(SkipHelp("Card Examine Help View")));

        // Escape and each Back button pop exactly one screen.
        Assert.StartsWith("== Generic Search View ==", h.Do("key Escape"));
        Assert.StartsWith("== All Groups View ==", h.Do("tap Generic Search View/Back button"));
        string back = h.Do("tap All Groups View/Back button");
        Assert.Contains("== Main View ==", back);
        Assert.StartsWith("== Confirm View ==", back);           // the startup message, once per version
        // After Ok, Escape leaves Main View with neither the dialog nor the groups view on screen.
        string main = h.Do(Ok, "key Escape");
        Assert.StartsWith("== Main View ==", main);
        Assert.DoesNotContain("Confirm View", main);
        Assert.DoesNotContain("All Groups View", main);
    }

    [Fact]
    public void Restart_OpensMainWithGroupsAndSaintsKept()
    {
        using var h = new Host();
        h.SignUp("keep@mail.io");
        h.Do(SkipHelp("Main Help View"));
        h.Do("tap Main View/Play groups button");
        h.Do(SkipHelp("All Groups Help View"));
        // Adds a group, opens it and adds the first saint from the search list.
        h.Do("tap All Groups View/Add group button", "tap All Groups View/Groups null/Contents null/Placeholder(Clone)#0/Group(Clone)");
        h.Do(SkipHelp("Group Help View"));
        h.Do("tap Group View/Add saint button", "tap Generic Search View/Layout/ScrollRect null/Contents null/Placeholder(Clone)#1/Card(Clone)/Background image/Edit button");
        // meanwhile a chapter this content lacks is chosen
        Firebase.Database.FirebaseDatabase.DefaultInstance.RootReference.Child("groups/" + ContentManager.I.playerDataModel.groups[0].guid)
            .Child("currentChapterName").SetValueAsync("The Sunken Archive").Wait();

        // The restart opens Main with the stored user. The group list still shows the group and
        // its saint, and the chapter written straight into the database shows as "No chapter : No
        // mission" because this content lacks it.
        using var again = h.Restart();
        string screen = again.Do();
        Assert.Contains("== Main View ==", screen);
        Assert.DoesNotContain("Start View", screen);
        Assert.Contains(": New Play Group | Brother Tavish | No chapter : No mission", again.Do(Ok, "tap Main View/Play groups button"));
    }

    [Fact]
    public void Auth_HttpErrorBodyGoesToSuccess_RefusedConnectionToFail()
    {
        using var h = new Host();
        h.SignUp("auth@mail.io", "password1");
        var auth = FirebaseAuthenticationManager.I;
        UnityWebRequest ok = null, failed = null;
        // Starts SignInLoop with one callback for success and one for failure, then runs frames
        // until either fires or ten seconds pass.
        void SignIn(string pw)
        {
            ok = failed = null;
            auth.SignInLoop("auth@mail.io", pw, www => ok = www, www => failed = www);
            EngineHost.RunUntil(() => ok != null || failed != null, 10f);
        }

        SignIn("password1");
        Assert.Null(failed);
        Assert.Contains("idToken", ok.downloadHandler.text);

        // A wrong password still reaches the success callback: the request completed with an HTTP
        // error status, and its body names INVALID_PASSWORD.
        SignIn("password2");
        Assert.Null(failed);
        Assert.True(ok.isHttpError);
        Assert.Contains("INVALID_PASSWORD", ok.downloadHandler.text);

        // Only a refused connection reaches the failure callback, with its connection error text.
        auth.authUrl = ClosedPortUrl();
        SignIn("password1");
        Assert.Null(ok);
        Assert.Equal("Cannot connect to destination host", failed.error);
    }

    [Fact]
    public void Content_ForcedReloadRefetches_OfflineKeepsLocalCopy_FirstStartOfflineStillStarts()
    {
        using var h = new Host();
        // sm is a content file in the data folder; its served contents are kept to compare after
        // reloading.
        string sm = Path.Combine(h.Dir, "data", "sm");
        string served = File.ReadAllText(sm);
        int cards = ContentManager.I.allCardsRC.Count;

        // A forced reload while the server is up overwrites the local copy with the served file.
        File.WriteAllText(sm, "0|local|copy");
        ContentManager.I.ForceDownloadData();
        h.Session.Settle();
        Assert.Equal(served, File.ReadAllText(sm));

        File.WriteAllText(sm, "0|local|copy");
        h.Session.Dispose();                      // the server goes away: offline
        ContentManager.I.ForceDownloadData();
        h.Session.Settle();
        // Offline, the reload keeps the local file and the same card count, and leaves no overlay
        // on screen.
        Assert.True(ContentManager.I.DataIsLoaded);
        Assert.Equal("0|local|copy", File.ReadAllText(sm));
        Assert.Equal(cards, ContentManager.I.allCardsRC.Count);
        Assert.DoesNotContain("Overlay View", h.Do());

        // A first start offline, with nothing stored, still reaches Start View with data marked
        // loaded, but it has no cards and writes no database file.
        using var offline = new Host(settle: false);
        offline.Session.Dispose();
        offline.Session.Settle();
        Assert.StartsWith("== Start View ==", offline.Do());
        Assert.True(ContentManager.I.DataIsLoaded);
        Assert.Empty(ContentManager.I.allCardsRC);
        Assert.False(File.Exists(Path.Combine(offline.Dir, "data", "database.json")));
    }
}

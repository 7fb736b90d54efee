/*
 * Drives the whole app through a Host and checks it by the text dump of its screen. Each test
 * signs a user up or restarts, sends text commands (tap a path, key, swipe, wait) through the host
 * session, and reads that dump. In the dump, the top view's line starts with "== " and list rows
 * start with "row ". The helpers parse it: TopView takes the view name, Rows and Row pick list
 * rows under a path, and Options reads the open menu's buttons. Restart hands back a new Host, so
 * tests that restart reassign h and dispose it in finally, since a using variable can't be
 * reassigned. The tests share statics such as ContentManager.I, EngineHost.OpenedUrls and
 * PlayerPrefs, and the assembly runs them one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolviviaHost;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZALDELIA;
using ZALDELIA.Solvivia;

namespace Solvivia.Tests;

/// <summary>Main screen, help, gallery, card examine, quick reference, menus, re-download and frame rate, and the content, card list and help rules they rest on.</summary>
public class ContentJobsTests
{
    /// <summary>
    /// Content of the search list. Its rows are addressed as Placeholder(Clone)#i, where i counts
    /// from 0 in list order, so expanding a header shifts the index of every row below it.
    /// </summary>
    const string SearchList = "Generic Search View/Layout/ScrollRect null/Contents null";
    const string MenuOptions = "Menu View/Shift null/Menu options null";
    /// <summary>
    /// Ok and Yes are whole tap commands rather than paths, so they can be passed straight to Do.
    /// </summary>
    const string Ok = "tap Confirm View/Panel image/Row null/Ok button", Yes = "tap Confirm View/Panel image/Row null/Yes button";
    const string CloseMenu = "tap Menu View/Shift null/Back button";

    /// <summary>
    /// The gallery's type headers in display order, all collapsed. The deck picker drops the first
    /// (Saints) and the last (Missions), as the card list test checks with Skip(1).Take(12).
    /// </summary>
    static readonly string[] Headers = { "Saints", "Fleeting Fragments", "Deaths", "Nexuses", "Mutations", "Symptoms", "Omens",
        "Gifts", "Threats", "True Threats", "Structures", "Archetypes", "Enduring Fragments", "Missions" };

    /// <summary>A signed-up user on the main screen, its first-run tips closed.</summary>
    static Host OnMainScreen(string email)
    {
        var h = new Host();
        h.SignUp(email);
        // Leaves the Main Help View that sign-up opens, as the help test shows, so later commands
        // start on Main View.
        Do(h, "key Escape", "key Escape");
        return h;
    }

    /// <summary>Main → new group → new saint (Sister Maren) → its screen; tips closed.</summary>
    static Host ToSaint(string email)
    {
        var h = OnMainScreen(email);
        // Each screen shows its own help on its first visit, hence the Escape pairs after Play
        // groups, the new group and the saint. The Add saint step taps row 0 of the search, Sister
        // Maren, the first saint in the gallery.
        Do(h, "tap Main View/Play groups button", "key Escape", "key Escape", "tap All Groups View/Add group button",
            "tap All Groups View/Groups null/Contents null/Placeholder(Clone)#0/Group(Clone)", "key Escape", "key Escape",
            "tap Group View/Add saint button", "tap " + SearchList + "/Placeholder(Clone)#0/Card(Clone)/Background image/Edit button",
            "tap Group View/Saints null/Contents null/Placeholder(Clone)#0/Player Saint(Clone)", "key Escape", "key Escape");
        return h;
    }

    /// <summary>Host commands that must not fail, then the screen.</summary>
    static string Do(Host h, params string[] commands)
    {
        foreach (string c in commands)
        {
            string result = h.Session.Run(c);
            // A result starting with "error" fails the test and shows that result. The screen is
            // read once, after every command has run.
            Assert.False(result.StartsWith("error"), result);
        }
        return h.Session.Screen();
    }

    /// <summary>
    /// Trim strips "=" and spaces from both ends, so "== Main View" and "== Main View ==" both give
    /// "Main View".
    /// </summary>
    static string TopView(string screen) => screen.Split('\n').First(l => l.StartsWith("== ")).Trim().Trim('=', ' ');

    /// <summary>
    /// Drops a trailing CR, so CRLF screens match. Only lines that start with the prefix are kept.
    /// </summary>
    static IEnumerable<string> Lines(string screen, string start) => screen.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith(start));

    /// <summary>Texts of the list rows under a path.</summary>
    static List<string> Rows(string screen, string list) =>
        Lines(screen, "row " + list + "/").Select(l => l.Substring(l.IndexOf(": ") + 2).Split("  [tap:")[0]).ToList();

    /// <summary>Path of the row whose text starts with text.</summary>
    static string Row(string screen, string list, string text) =>
        Lines(screen, "row " + list + "/").Select(l => l.Substring(4).Split(": ", 2)).First(p => p[1].StartsWith(text))[0];

    /// <summary>
    /// Text after the first ": " of each option button, in screen order; "button Menu View/Shift
    /// null/Menu options null/Menu(Clone)#0: See Help" gives "See Help".
    /// </summary>
    static List<string> Options(string screen) => Lines(screen, "button " + MenuOptions + "/").Select(l => l.Split(": ", 2)[1]).ToList();

    /// <summary>
    /// Single fails unless exactly one card face line is on screen. The whole line is compared
    /// between sides, not just its size.
    /// </summary>
    static string CardImage(string screen) => Lines(screen, "image Card Examine View/Card face image: ").Single();

    /// <summary>The host's tap, with the screen read before the app settles (to see progress).</summary>
    static string TapNow(Host h, string path)
    {
        GameObject go = HostSession.Resolve(path, out string error);
        Assert.True(go != null, error);
        // The click runs through EngineHost.RunOnMain and nothing waits for what it starts
        // afterwards. The screen therefore shows the first state, such as a download overlay at
        // 0%.
        EngineHost.RunOnMain(() => go.GetComponent<Button>().onClick.Invoke());
        return h.Session.Screen();
    }

    /// <summary>
    /// A file in this host's data folder, under h.Dir/data.
    /// </summary>
    static string Data(Host h, string file) => Path.Combine(h.Dir, "data", file);

    /// <summary>The served mutations with tm01 dated today + days (tm02 yesterday) as the local copy.</summary>
    static void MutationsFile(Host h, int days)
    {
        // Reads the served file from the test output's content folder. Only its two fixed dates
        // are rewritten: 2027-01-15 becomes today plus days, 2027-03-02 becomes yesterday. With
        // days 0 the first mutation falls today; with 1 it falls tomorrow.
        string served = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "content", "temporalMutations.json"));
        File.WriteAllText(Data(h, "temporalMutations.json"), served
            .Replace("2027-01-15", DateTime.Now.AddDays(days).ToString("yyyy-MM-dd"))
            .Replace("2027-03-02", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd")));
    }

    [Fact]
    public void MainScreen_MutationOfTheDay_StartupMessageOncePerVersion()
    {
        var h = new Host();
        try
        {
            string s = h.SignUp("main@test.io");
            Assert.Equal("Main Help View", TopView(s)); // first visit: tips, so no startup message
            Assert.DoesNotContain("Welcome, Keeper", s);

            MutationsFile(h, 0);
            // The rewritten file takes effect after Restart, which also brings up the startup
            // message.
            h = h.Restart();
            s = h.Session.Screen();
            Assert.Contains("text: Feast of Lanterns", s);
            Assert.Contains("text: Every saint gains <color=white><sprite name=\"spr inline icon soul\"></color>. <sprite name=\"spr inline icon target any\"> One threat", s);
            // The startup message is a Confirm View on top of Main View, closed with Ok.
            Assert.Equal("Confirm View", TopView(s));
            Assert.Contains("text: The Drowned Choir chapter is now available.", s);
            Do(h, Ok);

            // With the mutation moved to tomorrow, none is of the day, and no mutation image or
            // name shows.
            MutationsFile(h, 1);
            h = h.Restart();
            s = h.Session.Screen();
            Assert.Equal("Main View", TopView(s)); // message not again
            Assert.Null(GameObject.Find("/Main Canvas/Main View/Temporal mutations image"));
            Assert.DoesNotContain("Lanterns", s);
        }
        finally { h.Dispose(); }
    }

    [Fact]
    public void Help_FirstRunTipsFrameByFrame_SeeHelpFromMenu_NotShownAgain()
    {
        var h = new Host();
        try
        {
            string s = h.SignUp("help@test.io");
            Assert.Equal("Main Help View", TopView(s));
            Assert.Contains("Play groups keeps your groups, their missions and your saints' decks. Tap to go on.", s);
            // One tap on the click-through button moves to the second tip, and the first text goes
            // away.
            s = Do(h, "tap Main Help View/Button click through");
            Assert.Contains("text: Gallery shows every card.", s);
            Assert.DoesNotContain("Play groups keeps", s);
            s = Do(h, "key Escape");
            Assert.Equal("Main View", TopView(s));

            // Every screen shows its own tips on its first visit: All Groups, Group, Player Saint
            // and Card Examine in turn.
            Assert.Equal("All Groups Help View", TopView(Do(h, "tap Main View/Play groups button")));
            Do(h, "key Escape", "key Escape", "tap All Groups View/Add group button");
            Assert.Equal("Group Help View", TopView(Do(h, "tap All Groups View/Groups null/Contents null/Placeholder(Clone)#0/Group(Clone)")));
            Do(h, "key Escape", "key Escape", "tap Group View/Add saint button", "tap " + SearchList + "/Placeholder(Clone)#0/Card(Clone)/Background image/Edit button");
            Assert.Equal("Player Saint Help View", TopView(Do(h, "tap Group View/Saints null/Contents null/Placeholder(Clone)#0/Player Saint(Clone)")));
            Do(h, "key Escape", "key Escape");
            Assert.Equal("Card Examine Help View", TopView(Do(h, "tap Player Saint View/Saint info image/Saint image/Image")));
            Assert.Equal("Card Examine View", TopView(Do(h, "key Escape", "key Escape")));

            s = Do(h, "tap Card Examine View/Back button", "tap Player Saint View/Menu button", "tap " + MenuOptions + "/Menu(Clone)#0"); // See Help
            Assert.Equal("Player Saint Help View", TopView(s));
            Assert.Equal("Player Saint View", TopView(Do(h, "key Escape", "key Escape")));

            // After the restart no tips come back on their own; only the startup message is shown,
            // closed with Ok.
            h = h.Restart();
            s = Do(h, Ok); // startup message: the main tips were seen
            Assert.Equal("Main View", TopView(s));
            Assert.Equal("All Groups View", TopView(Do(h, "tap Main View/Play groups button")));
            // On the main menu See Help is option #2, after the two re-download options.
            s = Do(h, "tap All Groups View/Back button", "tap Main View/Menu button", "tap " + MenuOptions + "/Menu(Clone)#2"); // See Help
            Assert.Equal("Main Help View", TopView(s));
        }
        finally { h.Dispose(); }
    }

    [Fact]
    public void Gallery_CardsUnderTypeHeaders_HeaderToggles_CollapseClosesAll()
    {
        using var h = OnMainScreen("gallery@test.io");
        string s = Do(h, "tap Main View/Gallery button");
        // The gallery opens with every header collapsed, so its rows are just the 14 headers.
        Assert.Equal(Headers, Rows(s, SearchList));

        // Tapping row 0 expands Saints, and its three saints come between it and Fleeting
        // Fragments.
        s = Do(h, "tap " + SearchList + "/Placeholder(Clone)#0/Card Header(Clone)");
        Assert.Equal(new[] { "Saints", "Sister Maren | Saint | Core", "Brother Tavish | Saint | Core", "Abbess Ilse | Saint | Tidebound", "Fleeting Fragments" },
            Rows(s, SearchList).Take(5));
        // A second tap on the same header collapses it again.
        Assert.Equal(Headers, Rows(Do(h, "tap " + SearchList + "/Placeholder(Clone)#0/Card Header(Clone)"), SearchList));

        // Expands every header from the last row up. Opening a header inserts card rows below it,
        // so going bottom-up keeps each header still to be opened at its original index.
        for (int i = Headers.Length - 1; i >= 0; i--) s = Do(h, "tap " + SearchList + "/Placeholder(Clone)#" + i + "/Card Header(Clone)");
        List<string> rows = Rows(s, SearchList);
        // Fully open, the list holds one row per header plus one per card in allCardsRC, with the
        // headers still in order.
        Assert.Equal(Headers.Length + ContentManager.I.allCardsRC.Count, rows.Count);
        Assert.Equal(Headers, rows.Where(Headers.Contains));

        // Collapse closes every header in one tap.
        Assert.Equal(Headers, Rows(Do(h, "tap Generic Search View/Layout/Collapse button"), SearchList));
    }

    [Fact]
    public void CardExamine_FrontBackSwipeAmountBack()
    {
        using var h = ToSaint("examine@test.io");
        string s = Do(h, "tap Player Saint View/Edit cards button");
        // Row finds a path by its text, because expanded headers shift row indexes.
        s = Do(h, "tap " + Row(s, SearchList, "Deaths") + "/Card Header(Clone)");
        string hearth = Row(s, SearchList, "Cold Hearth");
        // Two Edit taps put two copies of Cold Hearth in the deck, which examine shows as "x 2".
        Do(h, "tap " + hearth + "/Card(Clone)/Background image/Edit button", "tap " + hearth + "/Card(Clone)/Background image/Edit button");
        // Tapping the card itself opens Card Examine; the two Escapes close its first-run tips.
        s = Do(h, "tap " + hearth + "/Card(Clone)", "key Escape", "key Escape");
        Assert.Equal("Card Examine View", TopView(s));
        string front = CardImage(s);
        Assert.Contains("sprite 512x717", front);
        Assert.Contains("text: <color=#777777>x</color> 2", s);

        // Switch sides shows the back, a different image of the same size; a left swipe then gives
        // the front again.
        s = Do(h, "tap Card Examine View/Switch sides button");
        Assert.NotEqual(front, CardImage(s));
        Assert.Contains("sprite 512x717", CardImage(s));
        Assert.Equal(front, CardImage(Do(h, "swipe Card Examine View/Card face image left")));

        // The sprite is taken before Back so its release can be checked afterwards. Assert.Null
        // would see a live reference; the test relies on ==, for which a destroyed engine Object
        // equals null.
        Sprite shown = HostSession.Resolve("Card Examine View/Card face image", out _).GetComponent<Image>().sprite;
        s = Do(h, "tap Card Examine View/Back button");
        Assert.Equal("Generic Search View", TopView(s));
        Assert.True(shown == null); // released with its texture
        s = Do(h, "tap " + Row(s, SearchList, "Gifts") + "/Card Header(Clone)");
        s = Do(h, "tap " + Row(s, SearchList, "Promise of Embers") + "/Card(Clone)"); // an override image: no back
        Assert.Contains("sprite 512x717", CardImage(s));
        Assert.DoesNotContain("Switch sides", s);
        // Promise of Embers is not in the deck, so its amount is 0.
        Assert.Contains("text: <color=#777777>x 0", s);

        // a back image missing from the data folder: the front alone, with the amount
        var steady = ContentManager.I.allCardsRC.Cast<CardBaseRuntimeModel>().First(c => c.CardData.displayName == "Steady Hands");
        File.Delete(steady.BackImageFilePath);
        // Gifts is still expanded from before, so Steady Hands' row can be found right after going
        // back.
        s = Do(h, "tap Card Examine View/Back button");
        s = Do(h, "tap " + Row(s, SearchList, "Steady Hands") + "/Card(Clone)");
        Assert.Contains("sprite 512x717", CardImage(s));
        Assert.DoesNotContain("Switch sides", s);
        Assert.Contains("text: <color=#777777>x 0", s);
    }

    [Fact]
    public void QuickReference_TextWithIcons_HintWithoutFile_PdfOpensRulebook()
    {
        using var h = OnMainScreen("qr@test.io");
        // Quick Reference is option #3 on the main menu.
        string s = Do(h, "tap Main View/Menu button", "tap " + MenuOptions + "/Menu(Clone)#3");
        Assert.Equal("Quick Reference View", TopView(s));
        // The reference text's icon markers come out as sprite tags, so no "[[" is left on screen.
        Assert.Contains("text: ROUND\\n1. Draw up to your <color=white><sprite name=\"spr inline icon hand size\"></color>.", s);
        Assert.DoesNotContain("[[", s);

        // Comparing counts before and after shows that the PDF tap opened exactly one URL.
        int urls = EngineHost.OpenedUrls.Count;
        Do(h, "tap Quick Reference View/PDF button");
        Assert.Equal(urls + 1, EngineHost.OpenedUrls.Count);
        Assert.EndsWith("/Rulebook.pdf", EngineHost.OpenedUrls.Last());

        // With the qr data file gone, the view shows a hint in place of the reference text.
        File.Delete(Data(h, "qr"));
        s = Do(h, "tap Quick Reference View/Back button", "tap Main View/Menu button", "tap " + MenuOptions + "/Menu(Clone)#3");
        Assert.Contains("text: Couldn't find reference data. Try downloading data again on main screen.", s);
    }

    [Fact]
    public void Menus_OwnOptionsPerScreen_PdfsAndBugReportAskFirst()
    {
        using var h = OnMainScreen("menus@test.io");
        // Options shared by the play screens. The main menu adds the two re-downloads before them
        // and Logout after them.
        string[] play = { "See Help", "Quick Reference", "Download PDFs", "Report a Bug" };
        Assert.Equal(new[] { "Re-Download Data", "Re-Download\\nImage Packages", "See Help", "Quick Reference", "Download PDFs", "Report a Bug", "Logout" },
            Options(Do(h, "tap Main View/Menu button")));
        // All Groups shows its tips on this first visit, hence the two Escapes before its menu.
        Assert.Equal(play, Options(Do(h, CloseMenu, "tap Main View/Play groups button", "key Escape", "key Escape", "tap All Groups View/Menu button")));
        Assert.Equal(new[] { "Quick Reference", "Download PDFs", "Report a Bug" },
            Options(Do(h, CloseMenu, "tap All Groups View/Gallery button", "tap Generic Search View/Menu button")));

        // In the gallery's menu #1 is Download PDFs, which asks first: No opens nothing, Yes opens
        // one URL.
        int urls = EngineHost.OpenedUrls.Count;
        string s = Do(h, "tap " + MenuOptions + "/Menu(Clone)#1");
        Assert.Equal("Confirm View", TopView(s));
        Assert.Contains("text: Go To Download Page", s);
        Assert.Equal("Generic Search View", TopView(Do(h, "tap Confirm View/Panel image/Row null/No button")));
        Assert.Equal(urls, EngineHost.OpenedUrls.Count);
        Assert.Equal("Generic Search View", TopView(Do(h, "tap Generic Search View/Menu button", "tap " + MenuOptions + "/Menu(Clone)#1", Yes)));
        Assert.Equal(urls + 1, EngineHost.OpenedUrls.Count);

        // Expands Saints and opens its first saint (row 1) in Card Examine, then closes the
        // examine tips.
        Do(h, "tap " + SearchList + "/Placeholder(Clone)#0/Card Header(Clone)", "tap " + SearchList + "/Placeholder(Clone)#1/Card(Clone)", "key Escape", "key Escape");
        Assert.Equal(play, Options(Do(h, "tap Card Examine View/Menu button")));
        Do(h, "tap " + MenuOptions + "/Menu(Clone)#1"); // Quick Reference
        Assert.Equal(new[] { "Report a Bug" }, Options(Do(h, "tap Quick Reference View/Menu button")));
        // With a single option, its path carries no index.
        s = Do(h, "tap " + MenuOptions + "/Menu(Clone)");
        Assert.Contains("text: Report a Bug?", s);
        Assert.Equal("Quick Reference View", TopView(Do(h, Yes)));
        string mail = EngineHost.OpenedUrls.Last();
        Assert.Equal(urls + 2, EngineHost.OpenedUrls.Count);
        Assert.StartsWith("mailto:", mail);
        // The mailto body ends with the platform and the build, with spaces encoded as %20.
        Assert.EndsWith("body=PLATFORM:%20Android%20Handheld%20Device%20%20%20%20BUILD%20ID:%201.0.0%20(1)", mail);
    }

    [Fact]
    public void ReDownload_DataWithProgressShowsNewContent_ImagePackagesAfterYes()
    {
        var h = OnMainScreen("redownload@test.io");
        try
        {
            // Renames a saint in the local database copy, so the gallery tells local data from
            // freshly downloaded data.
            File.WriteAllText(Data(h, "database.json"), File.ReadAllText(Data(h, "database.json")).Replace("Sister Maren", "Sister Stale"));
            h = h.Restart();
            // Ok closes the startup message that follows the restart.
            string s = Do(h, Ok, "tap Main View/Gallery button", "tap " + SearchList + "/Placeholder(Clone)#0/Card Header(Clone)");
            Assert.Contains("Sister Stale | Saint | Core", Rows(s, SearchList));

            Do(h, "tap Generic Search View/Back button", "tap Main View/Menu button");
            s = TapNow(h, MenuOptions + "/Menu(Clone)#0"); // Re-Download Data
            Assert.Equal("Overlay View", TopView(s));
            Assert.Contains("text: DOWNLOADING DATA\ntext: 0%", s.Replace("\r", ""));
            // "wait 1" lets the download finish; the served data brings back Sister Maren.
            s = Do(h, "wait 1", "tap Main View/Gallery button", "tap " + SearchList + "/Placeholder(Clone)#0/Card Header(Clone)");
            Assert.Equal("Generic Search View", TopView(s));
            Assert.Contains("Sister Maren | Saint | Core", Rows(s, SearchList));

            string[] images = { Data(h, "Images/Front_0001.png"), Data(h, "Images/Front_0003.png") }; // one of each package
            foreach (string f in images) File.Delete(f);
            // Main menu option #1 re-downloads image packages, and it asks before downloading.
            s = Do(h, "tap Generic Search View/Back button", "tap Main View/Menu button", "tap " + MenuOptions + "/Menu(Clone)#1");
            Assert.Contains("text: Re-Download Images", s);
            s = TapNow(h, "Confirm View/Panel image/Row null/Yes button");
            Assert.Contains("text: DOWNLOADING IMAGES\ntext: 0%", s.Replace("\r", ""));
            Assert.Equal("Main View", TopView(Do(h, "wait 1")));
            // Both deleted images are back once the download has ended.
            Assert.All(images, f => Assert.True(File.Exists(f), f));
        }
        finally { h.Dispose(); }
    }

    [Fact]
    public void FrameRate_IdleFallsTo15Then4_InputRestores()
    {
        using var h = new Host();
        // After 5 idle seconds the target frame rate is 15, after a further 30 it is 4, and a key
        // press brings it back to 30.
        Assert.EndsWith("target frame rate: 15", Do(h, "wait 5"));
        Assert.EndsWith("target frame rate: 4", Do(h, "wait 30"));
        Assert.EndsWith("target frame rate: 30", Do(h, "key Tab"));
    }

    [Fact]
    public void ContentManager_SortsCardsByTypeAndPackage_MapsFrontImages_MissionSprites()
    {
        using var h = new Host();
        ContentManager cm = ContentManager.I;
        // The Ashen Vigil's cards are split into one list per card type, each in the order shown.
        PackageModel ashen = cm.chapterNameToPackageModels["The Ashen Vigil"];
        Assert.Equal(new[] { "0101_a" }, ashen.cardFleetingFragmentJsonModels.Select(c => c.id));
        Assert.Equal(new[] { "0102_a" }, ashen.cardFragmentJsonModels.Select(c => c.id));
        Assert.Equal(new[] { "018" }, ashen.cardThreatJsonModels.Select(c => c.id));
        Assert.Equal(new[] { "019" }, ashen.cardTrueThreatJsonModels.Select(c => c.id));
        Assert.Equal(new[] { "015", "016", "017" }, ashen.cardGiftJsonModels.Select(c => c.id));
        Assert.Equal(new[] { "030", "031" }, ashen.cardMissionJsonModels.Select(c => c.id));
        Assert.Equal(18, ashen.allIds.Count); // 2 saints, 16 cards
        Assert.Equal(new[] { "The Ashen Vigil", "The Drowned Choir" }, cm.chapters.Select(c => c.Data.id));
        // Mission ids of every package, The Ashen Vigil's first.
        Assert.Equal(new[] { "030", "031", "060", "0061_mission" }, cm.cardMissionIdToJsonModels.Keys);
        Assert.Equal(new[] { "001", "002", "003" }, cm.cardSaints.Select(c => c.Data.id));
        // Hand cards are all cards minus the three saints and the four missions.
        Assert.Equal(cm.allCardsRC.Count - 3 - 4, cm.handCards.Count);
        Assert.DoesNotContain(cm.handCards, c => ((CardBaseRuntimeModel)c).CardType.Contains("Mission"));

        // Front images map to persistentDataPath/Images/Front_<id>.png.
        Assert.Equal(Application.persistentDataPath + "/Images/Front_0001.png", cm.cardIdToImageFilePath["0001"]);
        Assert.EndsWith("/Images/Doom_0014.png", cm.cardIdToImageFilePath["0014"]); // Doom before Hope
        Assert.EndsWith("/Images/Front_0061_mission.png", cm.cardIdToImageFilePath["0061_mission"]);
        Assert.Equal(2, cm.temporalMutations.Count);

        // A mission with an image gets its own 512x277 sprite; an unknown id gets the shared empty
        // sprite.
        Sprite mission = cm.GetMissionSprite("0061_mission");
        Assert.NotSame(cm.EmptyChapMissSprite, mission);
        Assert.Equal(new Vector2(512, 277), new Vector2(mission.rect.width, mission.rect.height));
        Assert.Same(cm.EmptyChapMissSprite, cm.GetMissionSprite("0099"));
    }

    [Fact]
    public void CardList_GiftsByCheckType_MissionRows_PickerWithoutEmptyGroups_DeckWithoutHeaders()
    {
        using var h = ToSaint("list@test.io");
        string s = Do(h, "tap Player Saint View/Edit cards button");
        Assert.Equal(Headers.Skip(1).Take(12), Rows(s, SearchList)); // hand cards only: no Saints, no Missions
        s = Do(h, "tap " + Row(s, SearchList, "Gifts") + "/Card Header(Clone)");
        Assert.Equal(new[] { "Steady Hands", "Clear Sight", "Deep Breath", "Promise of Embers" }, // Body, Mind, Rage, Soul
            Rows(s, SearchList).SkipWhile(r => r != "Gifts").Skip(1).Take(4).Select(r => r.Split(" <color")[0]));
        // Adds Steady Hands, then Clear Sight; the saint's card list then shows them in that
        // order, without headers.
        Do(h, "tap " + Row(s, SearchList, "Steady Hands") + "/Card(Clone)/Background image/Edit button",
            "tap " + Row(s, SearchList, "Clear Sight") + "/Card(Clone)/Background image/Edit button");

        s = Do(h, "tap Generic Search View/Back button");
        Assert.Equal(new[] { "Steady Hands", "Clear Sight" }, Rows(s, "Player Saint View/Cards null").Select(r => r.Split(" | ")[0]));

        // The saint's Gallery button opens a search that includes Missions, which the deck picker
        // leaves out.
        s = Do(h, "tap Player Saint View/Gallery button");
        s = Do(h, "tap " + Row(s, SearchList, "Missions") + "/Card Header(Clone)");
        Assert.Equal(new[] { "Light the Beacons", "Hold the Gate", "Silence the Choir", "Raise the Bells" }, // mission rows
            Rows(s, SearchList).SkipWhile(r => r != "Missions").Skip(1));
    }

    [Fact]
    public void HelpView_FramesInOrder_TapsWhileAnimatingIgnored_GapEndsSequence()
    {
        using var h = new Host();
        // Drives the Main Help View directly rather than through tap commands. SettleEngine is
        // called after each step, before the state is read.
        Transform mainView = GameObject.Find("/Main Canvas/Main View").transform;
        HelpView help = mainView.Find("Main Help View").GetComponent<HelpView>();
        CanvasGroup Frame(int i) => help.transform.Find("Frame " + i).GetComponent<CanvasGroup>();

        // A new host hasn't seen the main tips, so NeedsFirstRun is true.
        Assert.True(help.NeedsFirstRun());
        help.Present();
        help.AdvanceFrame(); // still animating: ignored
        help.Present();      // already displaying: ignored
        HostSession.SettleEngine();
        Assert.Same(help, ViewStackManager.I.CurrentHelpView);
        Assert.Equal(HostSession.CanvasName, help.transform.parent.name); // on top of the canvas while shown
        Assert.Equal((1f, 0f), (Frame(0).alpha, Frame(1).alpha));
        Assert.Equal(1, PlayerPrefs.GetInt("HELP_Main", 0)); // seen once the first step is done
        Assert.False(help.NeedsFirstRun());

        // Each settled AdvanceFrame moves one frame. The advance after the last frame hides the
        // view and puts it back under Main View.
        help.AdvanceFrame();
        HostSession.SettleEngine();
        Assert.Equal((0f, 1f), (Frame(0).alpha, Frame(1).alpha));
        help.AdvanceFrame();
        HostSession.SettleEngine();
        Assert.False(help.Displaying);
        Assert.Null(ViewStackManager.I.CurrentHelpView);
        Assert.Same(mainView, help.transform.parent);
        Assert.False(help.CanvasGroup().IsShown());

        // Renaming Frame 1 leaves no Frame 1, so the first advance after frame 0 ends the
        // sequence.
        Frame(1).name = "Frame 2"; // a gap after frame 0
        help.Present();
        HostSession.SettleEngine();
        help.AdvanceFrame();
        HostSession.SettleEngine();
        Assert.False(help.Displaying);
    }
}

/*
 * Drives the app through a host that runs UI commands such as tap, type, screen and wait, and
 * returns the screen as text. Each test then checks three places: the listed row texts, the local
 * playerData.json and the shared database. Helpers build paths to list rows, which sit under
 * indexed placeholders, and chain common steps: sign up and open groups, make and open a group,
 * add a saint, open the gift cards. Tests that need two users run one host, dispose it, then start
 * a second on the same directory with its own data folder; the database is the process-wide
 * default instance, so both hosts see the same records.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Firebase.Database;
using Newtonsoft.Json.Linq;
using SolviviaHost;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZALDELIA;
using ZALDELIA.Solvivia;

namespace Solvivia.Tests;

/// <summary>Play groups, joining, the group and saint screens and deck editing, through the host.</summary>
public class GroupJobsTests
{
    /// <summary>
    /// List rows sit under indexed placeholder clones, and the helpers below append the index and
    /// the row prefab name, so Row(0) is the first group row.
    /// </summary>
    const string Rows = "All Groups View/Groups null/Contents null/Placeholder(Clone)#";
    const string Saints = "Group View/Saints null/Contents null/Placeholder(Clone)#";
    const string Picks = "Generic Search View/Layout/ScrollRect null/Contents null/Placeholder(Clone)#";
    const string Deck = "Player Saint View/Cards null/Contents null/Placeholder(Clone)#";
    const string Join = "Join Group View/Panel image/";
    const string Splash = "Group View/Group splash image/";

    static string Row(int i) => Rows + i + "/Group(Clone)";
    static string Saint(int i) => Saints + i + "/Player Saint(Clone)";
    static string Pick(int i, string prefab = "Card") => Picks + i + "/" + prefab + "(Clone)";

    /// <summary>
    /// Reads the save file from the host's directory; a second user on the same directory passes
    /// its own data folder, such as data2.
    /// </summary>
    static JObject Saved(Host h, string data = "data") => JObject.Parse(File.ReadAllText(Path.Combine(h.Dir, data, "playerData.json")));
    static DataSnapshot Db(string path) => FirebaseDatabase.DefaultInstance.RootReference.Child(path).GetValueAsync().Result;
    static string Uid => AppManager.CurrentUser.uid;
    /// <summary>
    /// Resolves a UI path to its object and takes its component of type T; the out value is
    /// dropped.
    /// </summary>
    static T Find<T>(string path) where T : Component => HostSession.Resolve(path, out _).GetComponent<T>();

    /// <summary>Signs up and opens the play groups screen.</summary>
    static Host GroupsScreen(Host h, string email = "ann@x.io")
    {
        h.SignUp(email);
        h.Do("tap Main View/Play groups button");
        return h;
    }

    /// <summary>Adds a group and opens it; returns its share key.</summary>
    static string NewGroupOpened(Host h)
    {
        // The new group lands as row 0, and its share key is read from the first group in the save
        // file, so this relies on there being no earlier group.
        h.Do("tap All Groups View/Add group button", "tap " + Row(0));
        return (string)Saved(h)["groups"][0]["shareKey"];
    }

    /// <summary>On the open group: adds the saint picked at index i (0 Sister Maren, 1 Brother Tavish, 2 Abbess Ilse).</summary>
    static string AddSaint(Host h, int i = 0) =>
        h.Do("tap Group View/Add saint button", "tap " + Pick(i) + "/Background image/Edit button");

    /// <summary>On the saint screen: opens Edit cards and the Gifts header (Steady Hands #7, Clear Sight #8).</summary>
    static string EditGifts(Host h) =>
        h.Do("tap Player Saint View/Edit cards button", "tap " + Picks + "6/Card Header(Clone)");

    /// <summary>The texts of the rows of a list on the screen, e.g. "Generic Search View/".</summary>
    static string[] RowTexts(string screen, string list) => screen.Split('\n')
        .Where(l => l.StartsWith("row " + list)).Select(l => l.Substring(l.IndexOf(": ") + 2).Split("  [")[0]).ToArray();

    /// <summary>The first user makes a group with Sister Maren holding Steady Hands; returns the share key.</summary>
    static string SharedGroup(Host first)
    {
        string key = NewGroupOpened(GroupsScreen(first));
        AddSaint(first);
        first.Do("tap " + Saint(0));
        EditGifts(first);
        // Adds one copy of the card at picker row 7, then leaves the picker so the saint screen is
        // showing again.
        first.Do(Plus(7), "tap Generic Search View/Back button");
        return key;
    }

    /// <summary>
    /// Types the key into the join dialog and confirms; the screen after the last step is returned.
    /// </summary>
    static string JoinWith(Host second, string key) => second.Do("tap All Groups View/Join group button",
        "type " + Join + "Share key inputField " + key, "tap " + Join + "Row null/Ok button");

    static string Plus(int i) => "tap " + Pick(i) + "/Background image/Edit button";
    static string Minus(int i) => "tap " + Pick(i) + "/Background image/Delete button";

    [Fact]
    public void AddGroup_ListsNewGroupWithFreshKeySavedLocallyAndInDb()
    {
        using var h = GroupsScreen(new Host());
        string s = h.Do("tap All Groups View/Add group button", "tap All Groups View/Add group button");

        // Both rows show the same default text, so Distinct gives one entry while the count stays
        // two.
        Assert.Equal(new[] { "New Play Group | No Saints Yet | No chapter : No mission" }, RowTexts(s, "All Groups View/").Distinct());
        Assert.Equal(2, RowTexts(s, "All Groups View/").Length);
        var groups = Saved(h)["groups"].ToArray();
        Assert.Equal(2, groups.Length);
        // Each key is six uppercase hex characters, and the two keys differ.
        Assert.All(groups, g => Assert.Matches("^[0-9A-F]{6}$", (string)g["shareKey"]));
        Assert.NotEqual((string)groups[0]["shareKey"], (string)groups[1]["shareKey"]);
        foreach (var g in groups)
        {
            // For each group, the database holds the key-to-guid index, the group's name and the
            // link from the current user.
            Assert.Equal((string)g["guid"], Db("shareKeys/" + g["shareKey"] + "/groupGuid").Value);
            Assert.Equal("New Play Group", Db("groups/" + g["guid"] + "/displayName").Value);
            Assert.True(Db("users/" + Uid + "/groupIds/" + g["guid"]).Exists);
        }
    }

    [Fact]
    public void JoinWithKey_BringsGroupWithItsSaintsAndCards()
    {
        var first = new Host();
        string key = SharedGroup(first);
        string g = (string)Saved(first)["groups"][0]["guid"];
        first.Dispose();
        // a mission this content lacks
        FirebaseDatabase.DefaultInstance.RootReference.Child("groups/" + g).UpdateChildrenAsync(new Dictionary<string, object> {
            ["currentChapterName"] = "The Ashen Vigil", ["currentMissionGuid"] = "999" }).Wait();

        // Same directory, a separate data folder and a new email, so the second user starts with
        // no local groups.
        using var second = GroupsScreen(new Host(first.Dir, "data2"), "bo@x.io");
        string s = JoinWith(second, key);

        Assert.DoesNotContain("== Join Group View ==", s);
        // The chapter name shows as stored, but the unknown mission falls back to No mission, and
        // the saint's name replaces No Saints Yet.
        Assert.Equal(new[] { "New Play Group | Sister Maren | The Ashen Vigil : No mission" }, RowTexts(s, "All Groups View/"));
        Assert.Equal(new[] { "Sister Maren | 1 cards in deck" }, RowTexts(second.Do("tap " + Row(0)), "Group View/"));
        var saved = Saved(second, "data2");
        Assert.Equal(key, (string)saved["groups"][0]["shareKey"]);
        Assert.Equal("Sister Maren", (string)saved["playerSaints"][0]["displayName"]);
        // The joined saint keeps the one card value the first user picked.
        Assert.Equal(new[] { "015" }, ((JObject)saved["playerSaints"][0]["cardGuids"]).Properties().Select(p => (string)p.Value));
        Assert.True(Db("users/" + Uid + "/groupIds/" + saved["groups"][0]["guid"]).Exists);
    }

    [Fact]
    public void LeaveGroup_GoneFromListSaveAndBothDbLinks()
    {
        using var h = GroupsScreen(new Host());
        h.Do("tap All Groups View/Add group button");
        string g = (string)Saved(h)["groups"][0]["guid"];

        Assert.Equal(new[] { "Leave | New Play Group | No Saints Yet | No chapter : No mission" },
            RowTexts(h.Do("tap " + Row(0) + "/Background image/Edit button"), "All Groups View/"));
        Assert.Empty(RowTexts(h.Do("tap " + Row(0) + "/Leave group button"), "All Groups View/"));
        Assert.Empty(Saved(h)["groups"]);
        // Leaving removes both directions of the link: the user under the group and the group
        // under the user.
        Assert.False(Db("groups/" + g + "/userIds/" + Uid).Exists);
        Assert.False(Db("users/" + Uid + "/groupIds/" + g).Exists);
    }

    [Fact]
    public void GroupScreen_ChapterItsMissionsResultAndSplash()
    {
        using var h = GroupsScreen(new Host());
        string key = NewGroupOpened(h);
        string s = h.Do("screen");
        // The group screen shows the name and then the share key, in that order.
        Assert.Contains("text: New Play Group\ntext: Share Key: " + key + "\n", s);
        Assert.Contains("Group splash image: No chapter selected | No mission selected", s);

        s = h.Do("tap " + Splash + "Select chapter button");
        Assert.Equal(new[] { "The Ashen Vigil", "The Drowned Choir" }, RowTexts(s, "Generic Search View/"));
        // After chapter row 1 is picked, the mission picker lists two missions, each labelled
        // Select.
        s = h.Do("tap " + Pick(1, "Chapter"), "tap " + Splash + "Select mission button");
        Assert.Equal(new[] { "Silence the Choir | Select", "Raise the Bells | Select" }, RowTexts(s, "Generic Search View/"));
        s = h.Do("tap " + Pick(1, "Mission") + "/Edit button");
        Assert.Contains("Group splash image: The Drowned Choir | Raise the Bells", s);

        const string result = "Mission result button/Image: spr ui icon thumbs ";
        // No records a failure and Yes a success; the icon follows the latest answer, while the
        // saved group keeps the mission in both lists.
        s = h.Do("tap " + Splash + "Mission result button", "tap Confirm View/Panel image/Row null/No button");
        Assert.Contains(result + "down", s);
        s = h.Do("tap " + Splash + "Mission result button", "tap Confirm View/Panel image/Row null/Yes button");
        Assert.Contains(result + "up", s);
        var g = Saved(h)["groups"][0];
        Assert.Equal(new[] { "0061_mission" }, g["missionFailedGuids"].Values<string>());
        Assert.Equal(new[] { "0061_mission" }, g["missionSucceededGuids"].Values<string>());
        Assert.True(Db("groups/" + g["guid"] + "/missionSucceededGuids/0061_mission").Exists);
        Assert.Equal("The Drowned Choir", Db("groups/" + g["guid"] + "/currentChapterName").Value);

        // Tapping the splash opens the current mission as a card to examine.
        Assert.Contains("== Card Examine View ==", h.Do("tap Group View/Group splash image"));
        Assert.Equal("Raise the Bells", AppManager.CurrentCard.DisplayName);
        const string tip = "tap Card Examine Help View/Button click through";
        // The help view takes two click-through taps before the back buttons return to the list,
        // whose row now shows the chapter and the mission.
        Assert.Equal(new[] { "New Play Group | No Saints Yet | The Drowned Choir : Raise the Bells" },
            RowTexts(h.Do(tip, tip, "tap Card Examine View/Back button", "tap Group View/Back button"), "All Groups View/"));
    }

    [Fact]
    public void EditName_EmptyIgnored_SameCloses_NewSavedAndShown()
    {
        const string name = "Edit Name View/Panel image/Display name inputField", ok = "tap Edit Name View/Panel image/Row null/Ok button";
        using var h = GroupsScreen(new Host());
        NewGroupOpened(h);
        string g = (string)Saved(h)["groups"][0]["guid"];
        // The stamp is kept to show later that an unchanged name writes nothing.
        object stamp = Db("groups/" + g + "/lastModifiedGuid").Value;

        Assert.Contains("input " + name + ": New Play Group", h.Do("tap Group View/Edit name button"));
        // An empty name keeps the dialog open.
        Assert.Contains("== Edit Name View ==", h.Do("type " + name + " \"\"", ok));
        Assert.DoesNotContain("== Edit Name View ==", h.Do("type " + name + " New Play Group", ok));
        // The same name closes the dialog but leaves the stamp unchanged, so nothing was written.
        Assert.Equal(stamp, Db("groups/" + g + "/lastModifiedGuid").Value);

        string s = h.Do("tap Group View/Edit name button", "type " + name + " The Lanterns", ok);
        Assert.DoesNotContain("== Edit Name View ==", s);
        // A new name shows at once above the share key, then in the list row, the save file and
        // the database.
        Assert.Contains("text: The Lanterns\ntext: Share Key", s);
        Assert.StartsWith("The Lanterns |", RowTexts(h.Do("tap Group View/Back button"), "All Groups View/")[0]);
        Assert.Equal("The Lanterns", (string)Saved(h)["groups"][0]["displayName"]);
        Assert.Equal("The Lanterns", Db("groups/" + g + "/displayName").Value);
    }

    [Fact]
    public void AddSaint_PickedCardBecomesSaintSavedLocallyAndInDb()
    {
        using var h = GroupsScreen(new Host());
        NewGroupOpened(h);
        // The saint picker lists three saint cards; picking row 1 adds that one.
        Assert.Equal(new[] { "Sister Maren | Saint | Core", "Brother Tavish | Saint | Core", "Abbess Ilse | Saint | Tidebound" },
            RowTexts(h.Do("tap Group View/Add saint button"), "Generic Search View/"));
        string s = h.Do("tap " + Pick(1) + "/Background image/Edit button");

        Assert.DoesNotContain("== Generic Search View ==", s);
        Assert.Equal(new[] { "Brother Tavish | 0 cards in deck" }, RowTexts(s, "Group View/"));
        var saved = Saved(h);
        var saint = saved["playerSaints"][0];
        string g = (string)saved["groups"][0]["guid"], sg = (string)saint["guid"];
        // The saint stores the picked card's id, its group and the current user as creator.
        Assert.Equal(new[] { "002", g, Uid }, new[] { (string)saint["saintCardId"], (string)saint["playGroupGuid"], (string)saint["creatorGuid"] });
        Assert.Equal(new[] { sg }, saved["groups"][0]["playerSaintGuids"].Values<string>());
        Assert.Equal("002", Db("saints/" + sg + "/saintCardId").Value);
        Assert.True(Db("groups/" + g + "/playerSaintGuids/" + sg).Exists);

        // back out of the picker while it still fills (one entry a frame): the chapter picker then shows chapters
        GeneralPresenter.I.genericSearchListView.maxMilliseconds = -1;
        // The two taps are invoked straight on the main thread, one after the other, so the back
        // press lands before the fill ends; the chapter picker opened next must then list only the
        // two chapters.
        EngineHost.RunOnMain(() => Find<Button>("Group View/Add saint button").onClick.Invoke());
        EngineHost.RunOnMain(() => Find<Button>("Generic Search View/Back button").onClick.Invoke());
        Assert.Equal(new[] { "The Ashen Vigil", "The Drowned Choir" }, RowTexts(h.Do("tap " + Splash + "Select chapter button"), "Generic Search View/"));
    }

    [Fact]
    public void RetireSaint_NoClosesRow_YesRemovesEverywhere()
    {
        string edit = "tap " + Saint(0) + "/Background image/Edit button", retire = "tap " + Saint(0) + "/Retrire saint button";
        using var h = GroupsScreen(new Host());
        NewGroupOpened(h);
        AddSaint(h);
        var saved = Saved(h);
        string g = (string)saved["groups"][0]["guid"], sg = (string)saved["playerSaints"][0]["guid"];

        // The row's edit button reveals the retire button, which asks for confirmation.
        Assert.Contains("text: Confirm Delete", h.Do(edit, retire));
        // No dismisses the dialog and the saint stays.
        Assert.Equal(new[] { "Sister Maren | 0 cards in deck" }, RowTexts(h.Do("tap Confirm View/Panel image/Row null/No button"), "Group View/"));
        string s = h.Do(edit, retire, "tap Confirm View/Panel image/Row null/Yes button");

        // Yes removes the saint from the list, the save's saints, the group's saint list, the
        // saint record and the group's link.
        Assert.Empty(RowTexts(s, "Group View/"));
        Assert.Empty(Saved(h)["playerSaints"]);
        Assert.Empty(Saved(h)["groups"][0]["playerSaintGuids"]);
        Assert.False(Db("saints/" + sg).Exists);
        Assert.False(Db("groups/" + g + "/playerSaintGuids/" + sg).Exists);
    }

    [Fact]
    public void SaintScreen_NameProfessionImageStatsDeck_EditOnlyForOwner()
    {
        const string info = "Player Saint View/Saint info image/";
        var first = new Host();
        SharedGroup(first);
        string s = first.Do("tap " + Saint(0));

        Assert.Contains("== Player Saint View ==\ntext: Sister Maren\ntext: Lantern Keeper\nbutton Player Saint View/Edit cards button", s);
        // Reads each of the four stat positions as the attribute label plus the die sprite name
        // with its "Die " prefix removed, so each entry reads like MIND: 3.
        Assert.Equal(new[] { "MIND: 3", "RAGE: 1", "BODY: 2", "SOUL: 4" }, new[] { "upper", "left", "right", "lower" }
            .Select(p => Find<TMPro.TextMeshProUGUI>(info + "Stat " + p + " image/Attribute name text").text + " " +
                Find<Image>(info + "Stat " + p + " image/Die face image/Die image").sprite.name.Replace("Die ", "")));
        Assert.Equal("9E699FFF".HexToColor(), Find<Image>(info + "Stat upper image").color);
        Assert.Equal("412448FF".HexToColor(), Find<Image>(info + "Stat upper image/Die face image/Die image").color);
        Sprite saintSprite = Find<Image>(info + "Saint image/Image").sprite;
        // The saint art comes out as a sprite of 512 by 717 pixels.
        Assert.Equal(new Rect(0, 0, 512, 717), saintSprite.rect);
        Assert.StartsWith("Steady Hands |", RowTexts(s, "Player Saint View/").Single());
        // Leaving and reopening replaces the art; Unity's == against null is true for a destroyed
        // object, and the next check relies on that.
        first.Do("tap Player Saint View/Back button", "tap " + Saint(0));
        Assert.True(saintSprite == null); // released with its texture
        first.Dispose();

        using var second = GroupsScreen(new Host(first.Dir, "data2"), "bo@x.io");
        JoinWith(second, (string)Saved(first)["groups"][0]["shareKey"]);
        s = second.Do("tap " + Row(0), "tap " + Saint(0));
        Assert.Contains("text: Sister Maren\ntext: Lantern Keeper\n", s);
        // The joined user sees the saint but not the edit button, which the creator's screen
        // showed.
        Assert.DoesNotContain("Edit cards button", s);
    }

    [Fact]
    public void DeckEditing_PlusMinusCountsAndSlideDelete_Saved()
    {
        using var h = GroupsScreen(new Host());
        NewGroupOpened(h);
        AddSaint(h);
        h.Do("tap " + Saint(0));
        string s = EditGifts(h);
        // Row 6 is the header just opened, so rows 7, 8 and 9 are its cards; a zero count keeps
        // the x inside the grey colour tag, while a positive count closes the tag before the
        // number.
        Assert.StartsWith("Steady Hands <color=#777777>x 0 |", RowTexts(s, "Generic Search View/")[7]);

        // Three copies of row 7 and one of row 8 give four card keys in the save.
        s = h.Do(Plus(7), Plus(7), Plus(7), Plus(8));
        Assert.StartsWith("Steady Hands <color=#777777>x</color> 3 |", RowTexts(s, "Generic Search View/")[7]);
        Assert.StartsWith("Clear Sight <color=#777777>x</color> 1 |", RowTexts(s, "Generic Search View/")[8]);
        string[] copies = ((JObject)Saved(h)["playerSaints"][0]["cardGuids"]).Properties().Select(p => p.Name).ToArray();

        // Minus on row 9, which has no copies, changes nothing, and its count stays 0.
        s = h.Do(Minus(7), Minus(9));
        Assert.StartsWith("Steady Hands <color=#777777>x</color> 2 |", RowTexts(s, "Generic Search View/")[7]);
        Assert.StartsWith("Deep Breath <color=#777777>x 0 |", RowTexts(s, "Generic Search View/")[9]);
        // On the saint screen, deck row 0's edit button reveals its delete button, which removes
        // one more card.
        s = h.Do("tap Generic Search View/Back button", "tap " + Deck + "0/Card(Clone)/Background image/Edit button",
            "tap " + Deck + "0/Card(Clone)/Delete card button");

        Assert.Equal(new[] { "Steady Hands", "Clear Sight" }, RowTexts(s, "Player Saint View/").Select(r => r.Split(" | ")[0]));
        var cards = (JObject)Saved(h)["playerSaints"][0]["cardGuids"];
        // Two of the four keys remain, the second and the fourth in the save file's order; the
        // database's children are compared after sorting, so their order is not checked.
        Assert.Equal(new[] { copies[1], copies[3] }, cards.Properties().Select(p => p.Name));
        var db = Db("saints/" + Saved(h)["playerSaints"][0]["guid"] + "/cards");
        Assert.Equal(new[] { copies[1], copies[3] }.OrderBy(k => k), db.Children.Select(c => c.Key).OrderBy(k => k));

        // back out of this deck while it still fills (one card a frame): the next saint shows its own, empty deck
        h.Do("tap Player Saint View/Back button");
        AddSaint(h, 1);
        PlayPresenter.I.playerSaintCardsListView.maxMilliseconds = -1;
        // With the fill slowed to one card a frame, opening the first saint and backing out at
        // once leaves its deck unfinished; after a frame passes, the second saint's screen must
        // show none of those cards.
        EngineHost.RunOnMain(() => Find<Button>(Saint(0)).onClick.Invoke());
        EngineHost.RunOnMain(() => Find<Button>("Player Saint View/Back button").onClick.Invoke());
        Assert.Contains("text: Brother Tavish", h.Do("wait 1", "tap " + Saint(1)));
        // The deck's content object has no children, so no card from the interrupted fill was
        // added.
        Assert.Equal(0, PlayPresenter.I.playerSaintView.cardsContentNull.childCount);
    }

    [Fact]
    public void JoinErrors_EmptyIgnored_UnknownNotFound_OwnGroupAlreadyIn()
    {
        using var h = GroupsScreen(new Host());
        h.Do("tap All Groups View/Add group button");
        string key = (string)Saved(h)["groups"][0]["shareKey"];

        // Confirming an empty key leaves the dialog open without starting a search.
        string s = h.Do("tap All Groups View/Join group button", "tap " + Join + "Row null/Ok button");
        Assert.Contains("== Join Group View ==", s);
        Assert.DoesNotContain("SEARCHING", s);

        s = h.Do("type " + Join + "Share key inputField zz99zz", "tap " + Join + "Row null/Ok button");
        // An unknown key typed in lowercase is shown uppercased in the message; the \\n is the two
        // characters backslash and n as they appear in the screen text.
        Assert.Contains("No group was found with the share key:\\nZZ99ZZ", s);
        s = h.Do("tap Confirm View/Panel image/Row null/Ok button");
        // Ok on the message closes the overlay.
        Assert.DoesNotContain("== Overlay View ==", s);

        // The user's own key, typed in lowercase, is recognised as a group already joined, and no
        // second copy is saved.
        s = h.Do("type " + Join + "Share key inputField " + key.ToLowerInvariant(), "tap " + Join + "Row null/Ok button");
        Assert.Contains("You are already in the group with the share key:\\n" + key, s);
        Assert.Single(Saved(h)["groups"]);
    }

    [Fact]
    public void Sync_OnRestart_KnownGroupAndSaintTakeEveryChangedField()
    {
        var first = new Host();
        string key = SharedGroup(first);
        first.Do("tap Player Saint View/Back button");
        AddSaint(first, 1);
        var saved = Saved(first);
        string g = (string)saved["groups"][0]["guid"], maren = (string)saved["playerSaints"][0]["guid"], tavish = (string)saved["playerSaints"][1]["guid"];
        first.Dispose();
        // The second host is disposed right after joining, so it only meets the later edits when
        // it starts again.
        var second = GroupsScreen(new Host(first.Dir, "data2"), "bo@x.io");
        JoinWith(second, key);
        second.Dispose();

        // meanwhile the first user renames the group, picks a chapter and mission, loses it, swaps Maren's card and retires Tavish
        var root = FirebaseDatabase.DefaultInstance.RootReference;
        // Setting a path to null in an update deletes it, which drops the second saint from the
        // group; SetValueAsync on cards then replaces the whole map with a single entry.
        root.Child("groups/" + g).UpdateChildrenAsync(new Dictionary<string, object> { ["displayName"] = "Renamed",
            ["currentChapterName"] = "The Ashen Vigil", ["currentMissionGuid"] = "031", ["missionFailedGuids/031"] = 0,
            ["playerSaintGuids/" + tavish] = null }).Wait();
        root.Child("saints/" + maren + "/cards").SetValueAsync(new Dictionary<string, object> { ["c2"] = "016" }).Wait();

        // The restarted host goes straight to the main view without signing up, and the list row
        // already shows the database's changes, with mission 031 shown by its name.
        using var again = new Host(first.Dir, "data2");
        Assert.Equal(new[] { "Renamed | Sister Maren | The Ashen Vigil : Hold the Gate" },
            RowTexts(again.Do("tap Main View/Play groups button"), "All Groups View/"));
        // One saint remains, with one card that now comes from the replaced card map.
        Assert.Equal(new[] { "Sister Maren | 1 cards in deck" }, RowTexts(again.Do("tap " + Row(0)), "Group View/"));
        Assert.StartsWith("Clear Sight |", RowTexts(again.Do("tap " + Saint(0)), "Player Saint View/").Single());
        var group = Saved(again, "data2")["groups"][0];
        // The save file takes the new name, chapter and mission, the failure and the shortened
        // saint list.
        Assert.Equal(new[] { "Renamed", "The Ashen Vigil", "031" },
            new[] { (string)group["displayName"], (string)group["currentChapterName"], (string)group["currentMissionGuid"] });
        Assert.Equal(new[] { "031" }, group["missionFailedGuids"].Values<string>());
        Assert.Equal(new[] { maren }, group["playerSaintGuids"].Values<string>());
    }
}

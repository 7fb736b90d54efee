/*
 * Checks how group, user and saint records read back from database snapshots, and how the local
 * JSON models write themselves out. Each test either seeds paths through Set and builds a Firebase
 * model from what Snap returns, or calls SaveToDB and reads the written paths back. The
 * constructor resets the engine host, the SOLVIVIA_DB variable and the database, so no test sees
 * another's data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Firebase.Database;
using UnityEngine;
using Xunit;
using ZALDELIA.Solvivia;

namespace Solvivia.Tests;

public class FirebaseModelsTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so these resets run before every test; Snap and
    /// Set both go through the shared default database instance, which would otherwise carry data
    /// between tests.
    /// </summary>
    public FirebaseModelsTests()
    {
        EngineHost.Reset();
        Environment.SetEnvironmentVariable("SOLVIVIA_DB", null);
        FirebaseDatabase.ResetStandIn();
    }

    /// <summary>
    /// Blocks on the read task with Result so assertions see the stored value; the child path may
    /// span several segments, such as groups/g1.
    /// </summary>
    static DataSnapshot Snap(string path) => FirebaseDatabase.DefaultInstance.RootReference.Child(path).GetValueAsync().Result;
    static void Set(string path, object value) => FirebaseDatabase.DefaultInstance.RootReference.Child(path).SetValueAsync(value).Wait();
    /// <summary>
    /// Pairs alternating arguments as key and value, so Obj("a", 1, "b", 2) gives {a: 1, b: 2}. A
    /// key that is not a string makes the cast throw, an odd count throws when reading kv[i + 1],
    /// and a repeated key keeps its last value.
    /// </summary>
    static Dictionary<string, object> Obj(params object[] kv)
    {
        var d = new Dictionary<string, object>();
        for (int i = 0; i < kv.Length; i += 2) d[(string)kv[i]] = kv[i + 1];
        return d;
    }

    [Fact]
    public void GroupSnapshot_SetKeysBecomeListsAbsentOnesEmpty()
    {
        // Set-like fields are stored as maps whose keys are the members, and their values play no
        // part. The unrelated key x sits beside them and does not break reading.
        Set("groups/g1", Obj("shareKey", "K7Q2ZP", "creatorGuid", "u1", "displayName", "Crew", "currentChapterName", "Ch 1",
            "userIds", Obj("u1", 0, "u2", 0), "missionFailedGuids", Obj("m9", 0), "x", "y"));
        var g = new GroupFirebaseModel(Snap("groups/g1"));
        // The guid comes from the snapshot's key, not from any stored field.
        Assert.Equal(new[] { "g1", "K7Q2ZP", "u1", "Crew", "Ch 1" }, new[] { g.guid, g.shareKey, g.creatorGuid, g.displayName, g.currentChapterName });
        Assert.Equal(new[] { "u1", "u2" }, g.userIds);
        Assert.Equal(new[] { "m9" }, g.missionFailedGuids);
        Assert.All(new[] { g.playerSaintGuids, g.missionStartedGuids, g.missionSucceededGuids }, Assert.Empty);
    }

    [Fact]
    public void UserSnapshot_AbsentListsStayNull()
    {
        Set("users/u1", Obj("userName", "Ann", "email", "a@b.c", "groupIds", Obj("g1", 0)));
        var u = new UserFirebaseModel(Snap("users/u1"));
        Assert.Equal(new[] { "u1", "Ann" }, new[] { u.guid, u.userName });
        Assert.Equal(new[] { "g1" }, u.groupIds);
        // Unlike the group model, which turns absent sets into empty lists, a user's absent set is
        // left null.
        Assert.Null(u.playerSaintGuids);
    }

    [Fact]
    public void SaintSnapshot_CardsAsTextMapEmptyWhenAbsent()
    {
        Set("saints/s1", Obj("displayName", "Ada", "saintCardId", "S01", "playGroupGuid", "g1", "cards", Obj("c1", "12a", "c2", 7)));
        Set("saints/s2", Obj("displayName", "Bo"));
        var s1 = new PlayerSaintFirebaseModel(Snap("saints/s1"));
        Assert.Equal(new[] { "s1", "Ada", "S01", "g1" }, new[] { s1.guid, s1.displayName, s1.saintCardId, s1.playGroupGuid });
        // A number stored as a card value reads back as its text, so 7 becomes "7".
        Assert.Equal(new Dictionary<string, string> { { "c1", "12a" }, { "c2", "7" } }, s1.cardGuids);
        Assert.Empty(new PlayerSaintFirebaseModel(Snap("saints/s2")).cardGuids);
    }

    [Fact]
    public void SaintUpdateWithFBData_MergesEveryChangedField()
    {
        var local = new PlayerSaintJsonModel { guid = "s1", creatorGuid = "u1", playGroupGuid = "g1", saintCardId = "S01", displayName = "Old" };
        // The runtime model is built with no first argument and wraps the local JSON model, so the
        // merge shows up by reading local afterwards.
        var psrm = new PlayerSaintRuntimeModel(null, local);
        Set("saints/s1", Obj("creatorGuid", "u1", "playGroupGuid", "g2", "saintCardId", "S01", "displayName", "New", "archivedDate", "2024-05-01"));
        psrm.UpdateWithFBData(new PlayerSaintFirebaseModel(Snap("saints/s1")));
        Assert.Equal(new[] { "g2", "New", "2024-05-01" }, new[] { local.playGroupGuid, local.displayName, local.archivedDate });
    }

    [Fact]
    public void GroupSaveToDB_WritesGroupUserLinkAndShareKey()
    {
        // A current user is set before saving, and the link checked under users/u1 below matches
        // its uid.
        AppManager.CurrentUser = new UserModel("u1", "a@b.c", null);
        var gjm = new GroupJsonModel { guid = "g1", shareKey = "K7Q2ZP", creatorGuid = "u1", displayName = "Crew", currentChapterName = "Ch 1", currentMissionGuid = "m1" };
        gjm.userIds.Add("u1");
        gjm.playerSaintGuids.Add("s1");
        gjm.missionSucceededGuids.Add("m1");
        gjm.SaveToDB();
        var back = new GroupFirebaseModel(Snap("groups/g1"));
        // The stamp read back must equal the one SaveToDB left on the local model, and an archive
        // field that was never set reads back as null.
        Assert.Equal(new[] { gjm.lastModifiedGuid, "K7Q2ZP", "u1", "Crew", "Ch 1", "m1", null },
            new[] { back.lastModifiedGuid, back.shareKey, back.creatorGuid, back.displayName, back.currentChapterName, back.currentMissionGuid, back.archivedDate });
        Assert.Equal(new[] { "u1", "s1", "m1" }, back.userIds.Concat(back.playerSaintGuids).Concat(back.missionSucceededGuids));
        Assert.True(Snap("users/u1/groupIds/g1").Exists);
        Assert.Equal("g1", Snap("shareKeys/K7Q2ZP/groupGuid").Value);
        gjm.playerSaintGuids.Clear(); // an update adds set members, it never removes them
        gjm.SaveToDB();
        Assert.True(Snap("groups/g1/playerSaintGuids/s1").Exists);
    }

    [Fact]
    public void SaintSaveToDB_WritesSaintAndGroupAndUserLinks()
    {
        var pjm = new PlayerSaintJsonModel { guid = "s1", creatorGuid = "u1", playGroupGuid = "g1", saintCardId = "S01", displayName = "Ada" };
        pjm.cardGuids["c1"] = "12a";
        pjm.SaveToDB();
        var back = new PlayerSaintFirebaseModel(Snap("saints/s1"));
        Assert.Equal(new[] { pjm.lastModifiedGuid, "u1", "g1", "S01", "Ada" }, new[] { back.lastModifiedGuid, back.creatorGuid, back.playGroupGuid, back.saintCardId, back.displayName });
        // The card map round-trips key for key through the stored cards.
        Assert.Equal(pjm.cardGuids, back.cardGuids);
        // Saving a saint also writes membership keys under its group and under its creator's user.
        Assert.True(Snap("groups/g1/playerSaintGuids/s1").Exists);
        Assert.True(Snap("users/u1/playerSaintGuids/s1").Exists);
    }
}

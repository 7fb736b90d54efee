/*
 * Unit tests for card and runtime-model rules that need no running screen. They cover how a card
 * id becomes its padded id string, and how front and back image paths come from the content
 * manager's path table or an override filename. They also cover how inline icon tokens become
 * sprite markup, how a data hierarchy path is built from parent, prefix and instance name, and
 * when UpdateIfNeeded replaces a local value. Node reaches BaseRuntimeModel's fields and
 * UpdateIfNeeded for the runtime-model tests.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using ZALDELIA;
using ZALDELIA.Solvivia;

namespace Solvivia.Tests;

public class CardRulesTests
{
    /// <summary>
    /// xUnit builds a new instance for every case, so EngineHost.Reset runs before each card test;
    /// some of those tests write into the shared path table of Managers.Content().
    /// </summary>
    public CardRulesTests() { EngineHost.Reset(); }

    /// <summary>
    /// Builds a card with no parent and a fixed display name; only the fields these tests read (id,
    /// type, subtype and override image) vary.
    /// </summary>
    static CardBaseRuntimeModel Card(string id, string type = "", string subtype = "", string overrideImage = "") =>
        new CardBaseRuntimeModel(null, new CardJsonModel { id = id, displayName = "C", type = type, subtype = subtype, overrideCardImageFilename = overrideImage });

    [Theory]
    [InlineData("12a", "0012a")]     // digits padded to four, trailing letter kept
    [InlineData("C7", "0007")]       // a leading letter is dropped
    [InlineData("abcd_x", "abcd_x")] // '_' as fifth character: fragment id kept
    [InlineData("Q", "0000Q")]       // no digits
    public void CardIDStr_PadsDigitsOrKeepsFragmentId(string id, string expected)
    {
        Assert.Equal(expected, Card(id).CardIDStr);
    }

    /// <summary>
    /// The back prefix is derived from the front prefix: Front_ gives Back_, and Doom_ and Hope_
    /// swap. A Mission type or subtype, or an unpaired prefix such as Card_, is expected to give no
    /// back image.
    /// </summary>
    [Theory]
    [InlineData("/d/", "Front_", "", "", "Back_")]
    [InlineData("/d/", "Doom_", "", "", "Hope_")]
    [InlineData("/d/", "Hope_", "", "", "Doom_")]
    [InlineData("/d/", "Front_", "Mission", "", null)]
    [InlineData("/d/", "Front_", "Threat", "Mission", null)]
    [InlineData("/d/", "Card_", "", "", null)]
    public void ImagePaths_BackFollowsFrontPrefix(string dir, string prefix, string type, string subtype, string backPrefix)
    {
        // The table is keyed by the padded id, so the card built from "12a" finds this entry under
        // "0012a", and its front path is the stored string unchanged.
        Managers.Content().cardIdToImageFilePath["0012a"] = dir + prefix + "0012a.png";
        var card = Card("12a", type, subtype);
        Assert.Equal(dir + prefix + "0012a.png", card.FrontImageFilePath);
        // A null backPrefix means the row expects a null back path, not an empty string.
        Assert.Equal(backPrefix == null ? null : dir + backPrefix + "0012a.png", card.BackImageFilePath);
    }

    [Fact]
    public void ImagePaths_OverrideFileOrUnlistedCard()
    {
        // The result is discarded, and unlike the theory above, this test adds no entry to the
        // path table.
        Managers.Content();
        var over = Card("12a", overrideImage: "Set 1/Saint A");
        // With an override, '/' becomes a space and the file sits in an Images folder under the
        // persistent data path: "Set 1/Saint A" gives ".../Images/Set 1 Saint A.png". An override
        // is expected to have no back image.
        Assert.Equal(Application.persistentDataPath + "/Images/Set 1 Saint A.png", over.FrontImageFilePath);
        Assert.Null(over.BackImageFilePath);
        // "99" pads to "0099", which this test never adds to the table, so both paths are expected
        // null.
        var unlisted = Card("99");
        Assert.Null(unlisted.FrontImageFilePath);
        Assert.Null(unlisted.BackImageFilePath);
    }

    /// <summary>
    /// Only exact uppercase tokens in double brackets are replaced, at every occurrence. BODY and
    /// MIND get a white colour wrapper and the TARGET tokens do not. Single brackets, unknown names
    /// and lowercase names pass through unchanged.
    /// </summary>
    [Theory]
    [InlineData("Plain [text]", "Plain [text]")]
    [InlineData("[[BODY]] or [[BODY]]", "<color=white><sprite name=\"spr inline icon body\"></color> or <color=white><sprite name=\"spr inline icon body\"></color>")]
    [InlineData("[[TARGET_ANY]]/[[TARGET_ANYALL]]", "<sprite name=\"spr inline icon target any\">/<sprite name=\"spr inline icon target anyall\">")]
    [InlineData("[[NOPE]] [[mind]] [[MIND]]", "[[NOPE]] [[mind]] <color=white><sprite name=\"spr inline icon mind\"></color>")]
    public void ProcessInlineIcons_ReplacesKnownTokensOnly(string text, string expected)
    {
        Assert.Equal(expected, text.ProcessInlineIcons());
    }
}

/// <summary>
/// Sets BaseRuntimeModel's data and hierarchy-name fields directly and forwards UpdateIfNeeded
/// through public Merge overloads, one for each value type the tests check.
/// </summary>
class Node : BaseRuntimeModel
{
    public Node(Node parent, string id, string prefix = null, string noParentPrefix = null, string overrideName = null, bool noInst = false)
    {
        Initialize(parent, noInst);
        // A null id leaves _data unset; the last DataHierPath row relies on this for the
        // empty-path case.
        if (id != null) _data = new BaseJsonModel { id = id };
        _dataHierPathPrefix = prefix;
        _dataHierPathPrefixNoParent = noParentPrefix;
        _overrideDataHierName = overrideName;
    }
    public bool Merge(ref bool shouldUpdate, ref string local, string remote) => UpdateIfNeeded(ref shouldUpdate, ref local, remote);
    public bool Merge(ref bool shouldUpdate, ref List<string> local, List<string> remote) => UpdateIfNeeded(ref shouldUpdate, ref local, remote);
    public bool Merge(ref bool shouldUpdate, ref Dictionary<string, string> local, Dictionary<string, string> remote) => UpdateIfNeeded(ref shouldUpdate, ref local, remote);
}

public class RuntimeModelTests
{
    /// <summary>
    /// The parent Node(null, "RootA") has no prefix, so its own path is just "RootA". With a
    /// parent, the path is parent path + prefix + name, and the no-parent prefix is ignored: RootA
    /// + /Sub/ + x7 gives RootA/Sub/x7. Without a parent, a set no-parent prefix replaces the
    /// prefix. overrideName replaces the id, and noInst drops the name.
    /// </summary>
    [Theory]
    [InlineData(true, "/Sub/", null, null, false, "x7", "RootA/Sub/x7")]
    [InlineData(false, "/Sub/", null, null, false, "x7", "/Sub/x7")]
    [InlineData(false, "/Sub/", "Top/", null, false, "x7", "Top/x7")]
    [InlineData(true, "/Sub/", "Top/", null, false, "x7", "RootA/Sub/x7")]
    [InlineData(true, "/Sub/", null, "Named", false, "x7", "RootA/Sub/Named")]
    [InlineData(true, "/Sub/", null, null, true, "x7", "RootA/Sub/")]
    [InlineData(false, null, null, null, false, null, "")]
    public void DataHierPath_ParentPrefixThenInstanceName(bool withParent, string prefix, string noParentPrefix, string overrideName, bool noInst, string id, string expected)
    {
        var node = new Node(withParent ? new Node(null, "RootA") : null, id, prefix, noParentPrefix, overrideName, noInst);
        Assert.Equal(expected, node.DataHierPath);
    }

    [Fact]
    public void UpdateIfNeeded_CopiesOnlyWhenDifferent()
    {
        var n = new Node(null, "n");
        bool shouldUpdate = false;
        string text = "a";
        // An equal string returns false and leaves text as it was.
        Assert.False(n.Merge(ref shouldUpdate, ref text, "a"));
        // A different value is assigned, returns true and sets shouldUpdate.
        Assert.True(n.Merge(ref shouldUpdate, ref text, "b") && shouldUpdate);
        Assert.Equal("b", text);

        List<string> list = new List<string> { "1", "2" }, same = new List<string> { "1", "2" }, swapped = new List<string> { "2", "1" };
        shouldUpdate = false;
        // Lists compare by contents, so an equal list returns false and the local object is kept
        // rather than swapped for the remote one.
        Assert.False(n.Merge(ref shouldUpdate, ref list, same));
        Assert.NotSame(same, list);
        Assert.True(n.Merge(ref shouldUpdate, ref list, swapped)); // order counts
        // On a change the remote list object itself is assigned, not a copy of it.
        Assert.Same(swapped, list);
        List<string> none = null;
        shouldUpdate = false;
        Assert.True(n.Merge(ref shouldUpdate, ref none, new List<string>())); // null is not empty

        var dict = new Dictionary<string, string> { { "a", "1" }, { "b", "2" } };
        shouldUpdate = false;
        // Dictionaries compare by key and value regardless of insertion order, so the reordered
        // copy counts as equal.
        Assert.False(n.Merge(ref shouldUpdate, ref dict, new Dictionary<string, string> { { "b", "2" }, { "a", "1" } }));
        var changed = new Dictionary<string, string> { { "a", "1" }, { "b", "3" } };
        Assert.True(n.Merge(ref shouldUpdate, ref dict, changed));
        // As with lists, a changed dictionary replaces the local reference with the remote object.
        Assert.Same(changed, dict);
    }
}

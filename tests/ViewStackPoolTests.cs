/*
 * Tests a view stack manager and an object pool manager on an EngineHost that simulates scenes,
 * frames and key presses. Each test class constructor resets the host and loads a Managers scene
 * through the helper below, so every test starts from fresh managers. ViewStackTests logs show and
 * hide callbacks and checks their order after pushes, NavigateBack calls and Escape presses.
 * PoolTests sets up two poolables, one prefab with BaseInstance and one plain, and checks filling,
 * popping, returning, recycling and duplicate managers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZALDELIA;
using ZALDELIA.Solvivia;

namespace Solvivia.Tests;

static class Managers
{
    // Loads a scene with "/Managers" built by the caller (Awake runs on load).
    public static GameObject Load(Action<GameObject> build)
    {
        // The build callback runs inside the scene factory, so components are added to the object
        // that the load creates.
        EngineHost.RegisterScene("managers", () => build(new GameObject("Managers")));
        EngineHost.LoadScene("managers");
        return GameObject.Find("/Managers");
    }

    public static ContentManager Content() => Load(go => go.AddComponent<ContentManager>()).GetComponent<ContentManager>();
}

public class ViewStackTests
{
    readonly ViewStackManager _vsm;
    /// <summary>
    /// Collects "show N" and "hide N" entries in the order the callbacks fire; the asserts compare
    /// this exact sequence.
    /// </summary>
    readonly List<string> _log = new List<string>();

    public ViewStackTests()
    {
        EngineHost.Reset();
        Managers.Load(go =>
        {
            go.AddComponent<ViewStackManager>();
            var help = new GameObject("Help");
            help.transform.SetParent(go.transform, false);
            // The Help object is found later by the path /Managers/Help in the Escape test.
            new GameObject("Button click through").AddComponent<Button>().transform.SetParent(help.transform, false);
            help.AddComponent<HelpView>();
        });
        _vsm = ViewStackManager.I;
        _vsm.Initialize();
    }

    /// <summary>
    /// Passing withShow or withHide as false sends a null callback, which tests how the manager
    /// treats views without actions.
    /// </summary>
    void Push(int type, bool ignoreBack = false, bool showNow = true, bool withShow = true, bool withHide = true)
    {
        Action<object[]> show = a => _log.Add("show " + type), hide = a => _log.Add("hide " + type);
        _vsm.AddToViewStackAndShow(type, null, withShow ? show : null, withHide ? hide : null, ignoreBack, showNow);
    }

    /// <summary>
    /// The frame is advanced after the key press so the manager can see the Escape key.
    /// </summary>
    static void Escape() { EngineHost.PressKey(KeyCode.Escape); EngineHost.Frame(); }

    [Fact]
    public void Push_ShowsUnlessDeferred_RemoveLastPopsSilently()
    {
        Push(1);
        // Deferred with showNow false, type 2 is pushed but never logs a show.
        Push(2, showNow: false);
        Assert.Equal(new[] { "show 1" }, _log);
        Assert.Equal(2, _vsm.ViewStack.Peek().typeId);
        _vsm.RemoveLastViewFromStack();
        _vsm.RemoveLastViewFromStack();
        // The third removal runs on an empty stack and must not fail or log a hide.
        _vsm.RemoveLastViewFromStack();
        Assert.Empty(_vsm.ViewStack);
        Assert.Equal(new[] { "show 1" }, _log);
    }

    [Fact]
    public void NavigateBack_HidesTopShowsPrevious()
    {
        Push(1);
        Push(2, showNow: false, withShow: false);
        Push(3, withHide: false);
        _log.Clear();
        _vsm.NavigateBack(); // top without hide action still pops; previous without show action is skipped
        Assert.Empty(_log);
        _vsm.NavigateBack();
        Assert.Equal(new[] { "hide 2", "show 1" }, _log);
        // Type 1 is now the only entry, so this logs "hide 1" and empties the stack; the next call
        // on the empty stack logs nothing.
        _vsm.NavigateBack();
        _vsm.NavigateBack();
        Assert.Equal(new[] { "hide 2", "show 1", "hide 1" }, _log);
        Assert.Empty(_vsm.ViewStack);
    }

    [Fact]
    public void Escape_GoesBackUnlessIgnoredStartScreenHelpOrEmpty()
    {
        // Escape on an empty stack must do nothing.
        Escape(); // empty stack
        Push(0);
        Push(1);
        Push(2, ignoreBack: true);
        _log.Clear();
        // Type 2 was pushed with ignoreBack, so Escape leaves all three entries.
        Escape();
        Assert.Equal(3, _vsm.ViewStack.Count);
        _vsm.RemoveLastViewFromStack();
        _vsm.CurrentHelpView = GameObject.Find("/Managers/Help").GetComponent<HelpView>();
        // While a help view is set, neither Escape nor NavigateBack changes the log.
        Escape();
        _vsm.NavigateBack();
        Assert.Empty(_log);
        _vsm.CurrentHelpView = null;
        Escape();
        Assert.Equal(new[] { "hide 1", "show 0" }, _log);
        Escape(); // start screen stays
        Assert.Equal(0, _vsm.ViewStack.Peek().typeId);
        // Clearing the stack directly runs no callbacks, so the final Escape meets an empty stack
        // and adds nothing.
        _vsm.ViewStack.Clear();
        Escape();
        Assert.Equal(new[] { "hide 1", "show 0" }, _log);
    }
}

public class PoolTests
{
    readonly GameObject _rowPrefab, _plainPrefab;

    public PoolTests()
    {
        EngineHost.Reset();
        _rowPrefab = new GameObject("Row");
        // Only the Row prefab carries BaseInstance, which lets its clones record their pooler.
        _rowPrefab.AddComponent<BaseInstance>();
        EngineHost.MakePrefab(_rowPrefab);
        _plainPrefab = EngineHost.MakePrefab(new GameObject("Plain"));
        Managers.Load(go => go.AddComponent<PoolManager>().poolableTypes = new[] {
            new Poolable { key = "Row", prefab = _rowPrefab, amountToSpawn = 2 },
            new Poolable { key = "Plain", prefab = _plainPrefab, amountToSpawn = 0 } });
        PoolManager.I.Init();
    }

    static Pooler Rows => PoolManager.I.GetPooler("Row");

    [Fact]
    public void Init_FillsEachPoolToAmountToSpawn()
    {
        Assert.Equal(2, Rows.transform.childCount);
        foreach (Transform child in Rows.transform)
            Assert.Same(Rows, child.GetComponent<BaseInstance>().pooler);
        // A clone name such as "Row(Clone)" resolves to the same pooler as the key.
        Assert.Same(Rows, PoolManager.I.GetPooler("Row(Clone)"));
        Assert.Null(PoolManager.I.GetPooler("Nope"));
        // Init with 3 counts the 2 children already present and adds 1 more.
        Rows.Init(new Poolable { key = "Row", prefab = _rowPrefab, amountToSpawn = 3 }); // counts those present
        Assert.Equal(3, Rows.transform.childCount);
    }

    [Fact]
    public void Pop_TakesPooledThenGrowsFromPrefab()
    {
        // Pop detaches the object from the pool, and Pop(5) also sets layer 5; after these two the
        // pool is empty, so the third pop instantiates from the prefab and poolSize becomes 3.
        GameObject first = Rows.Pop(), second = Rows.Pop(5);
        Assert.Null(first.transform.parent);
        Assert.Equal(5, second.layer);
        Assert.True(Rows.IsEmpty());
        var third = Rows.Pop<BaseInstance>();
        Assert.Same(Rows, third.pooler);
        Assert.Equal(3, Rows.poolSize);
    }

    [Fact]
    public void Return_PutsBackAndResetsInstance()
    {
        var inst = BaseInstance.GetInstance("Row");
        inst.Initialize(null, null, "arg", null);
        // Return reparents under the pooler, clears arg and disposes subscriptions.
        inst.Return();
        Assert.Same(Rows.transform, inst.transform.parent);
        Assert.Equal(2, Rows.transform.childCount);
        Assert.Null(inst.arg);
        Assert.True(inst.subscriptions.IsDisposed);
    }

    [Fact]
    public void Recycle_ByInstancePoolerOrNameElseDestroys()
    {
        var row = Rows.Pop();
        PoolManager.I.Recycle(row);
        Assert.Same(Rows.transform, row.transform.parent);
        var plains = PoolManager.I.GetPooler("Plain");
        var plain = plains.Pop();
        Assert.Equal("Plain(Clone)", plain.name);
        PoolManager.I.Recycle(plain);
        Assert.Same(plains.transform, plain.transform.parent);
        var stray = new GameObject("Stray");
        // Stray belongs to no pooler and is destroyed; the check waits one frame because
        // destruction completes at frame end.
        PoolManager.I.Recycle(stray);
        EngineHost.Frame();
        Assert.True(stray == null);
    }

    [Fact]
    public void Duplicate_PoolOrFrameRateManager_IsDestroyedAndLeavesTheFirst()
    {
        PoolManager pools = PoolManager.I;
        FrameRateManager rates = null;
        GameObject second = null;
        Managers.Load(go => rates = go.AddComponent<FrameRateManager>());
        // The second Managers object carries duplicate managers; after a frame it is destroyed
        // entirely while the first instances stay.
        Managers.Load(go => { second = go; go.AddComponent<PoolManager>(); go.AddComponent<FrameRateManager>(); });
        EngineHost.Frame();
        Assert.True(second == null);
        Assert.Same(pools, PoolManager.I);
        Assert.Same(Rows, pools.GetPooler("Row"));
        Assert.Same(rates, FrameRateManager.I);
        Assert.True(rates.gameObject.activeSelf);
    }
}

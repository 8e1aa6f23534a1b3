/*
 * Checks that the Harmony hook catalog is installed as one owner's patches, that each patched call
 * reaches every subscriber of RealmHooks.Observed, and that Install refuses a whole descriptor set
 * when any single entry is bad. Installation and subscriptions are both disposables, and the tests
 * depend on their order: notifications stop when a subscription is disposed, and patches go away
 * when the installation is disposed. After every refused set, no patch remains under the owner id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Obberix.RealmApi;
using Obberix.RealmApi.Hooks;
using UnityEngine;
using Xunit;

public class HookTests
{
    /// <summary>
    /// Harmony owner id. Dispose, HasAnyPatches and the patch-info owner lists are all keyed by
    /// this string.
    /// </summary>
    const string Owner = "com.obberix.realmapi";
    /// <summary>
    /// Assembly in which descriptors resolve their type names, such as "GameLogic".
    /// </summary>
    static readonly Assembly Game = typeof(GameLogic).Assembly;
    /// <summary>
    /// Valid descriptor that the refusal test puts first in each set, so a later bad entry has to
    /// undo or prevent this one too.
    /// </summary>
    static readonly HookDescriptor Turn = new HookDescriptor("combat.turn-started", "GameLogic", "StartNewTurn", false, "System.Void");

    [Fact]
    public void InstallPatchesTheCatalogAndDisposeRemovesIt()
    {
        var installation = HookInstallation.Install(Game, HookCatalog.All, Owner);
        Assert.Equal(HookCatalog.All.Select(d => d.Id).OrderBy(id => id), installation.InstalledIds.OrderBy(id => id));
        // Exactly four patched methods carry this owner, one for each catalog hook.
        Assert.Equal(4, Harmony.GetAllPatchedMethods().Count(m => Harmony.GetPatchInfo(m).Owners.Contains(Owner)));
        installation.Dispose();
        Assert.False(Harmony.HasAnyPatches(Owner));
        // A second install succeeds after Dispose, so Dispose also releases the install's own
        // record of being active, not only the patches.
        HookInstallation.Install(Game, HookCatalog.All, Owner).Dispose();
    }

    [Fact]
    public void HookedCallsArePublishedToEachSubscriberUntilItLeaves()
    {
        var seen = new List<HookNotification>();
        var errors = new List<Exception>();
        // The error callback receives the exceptions that subscribers throw. Without it, the
        // throwing subscriber below would stop the test.
        var installation = HookInstallation.Install(Game, HookCatalog.All, Owner, errors.Add);
        // The throwing subscriber is registered first. The seen subscriber still gets all four
        // notifications, and each throw lands in errors, which makes errors.Count 4.
        using (RealmHooks.Observed.Subscribe(_ => throw new InvalidOperationException("falha")))
        using (RealmHooks.Observed.Subscribe(seen.Add))
        {
            var logic = new GameLogic();
            logic.StartNewTurn();
            new GameObject("tree").AddComponent<SkillTreeManager>().UpdateSkillTreeItems();
            // Adding the component runs its Awake, which publishes "game.awake".
            new GameObject("game").AddComponent<Burst2Flame.Game>();
            // Localize is static, so its notification has a null Instance. Its arguments are
            // recorded in call order and its return value is recorded as Result.
            var text = OptionsManager.Localize("menu", LanguageGender.Feminine, Gender.Female);

            Assert.Equal(new[] { "combat.turn-started", "ui.skill-tree.updated", "game.awake", "ui.localized" },
                seen.Select(n => n.HookId));
            Assert.Same(logic, seen[0].Instance);
            Assert.Null(seen[3].Instance);
            Assert.Equal(new object[] { "menu", LanguageGender.Feminine, Gender.Female }, seen[3].Arguments);
            Assert.Equal(text, seen[3].Result);
            Assert.Equal(4, errors.Count);
        }
        // The subscriptions are disposed here, so this call adds nothing to seen.
        new GameLogic().StartNewTurn();
        Assert.Equal(4, seen.Count);

        installation.Dispose();
        // After the installation is disposed, the method is no longer patched, so even a fresh
        // subscriber sees nothing.
        using (RealmHooks.Observed.Subscribe(seen.Add)) new GameLogic().StartNewTurn();
        Assert.Equal(4, seen.Count);
    }

    [Fact]
    public void InstallRefusesTheWholeSetAndPatchesNothing()
    {
        using (HookInstallation.Install(Game, new[] { Turn }, Owner))
            Assert.Throws<InvalidOperationException>(() => HookInstallation.Install(Game, new[] { Turn }, Owner));
        // An id already used by another descriptor in the set is refused, even when it targets a
        // different method.
        Assert.Throws<ArgumentException>(() => Install(
            new HookDescriptor(Turn.Id, "SkillTreeManager", "UpdateSkillTreeItems", false, "System.Void")));
        // Two ids aimed at the same method are refused as well.
        Assert.Throws<ArgumentException>(() => Install(
            new HookDescriptor("combat.turn-again", "GameLogic", "StartNewTurn", false, "System.Void")));
        Assert.Throws<NotSupportedException>(() => Install(
            new HookDescriptor("ui.slot", "Skillbar", "HasAvailableSlot", false, "System.Boolean")));
        // A method name that does not resolve throws MissingMethodException.
        Assert.Throws<MissingMethodException>(() => Install(
            new HookDescriptor("combat.turn-ended", "GameLogic", "EndTurn", false, "System.Void")));
        // An overload set that the descriptor cannot tell apart is treated as not found, not as
        // one chosen at random.
        Assert.Throws<MissingMethodException>(() => HookInstallation.Install(typeof(Overloaded).Assembly,
            new[] { new HookDescriptor("twice", nameof(Overloaded), nameof(Overloaded.Run), false, "System.Void") }, Owner));
        // None of the refused pairs leaves Turn patched.
        Assert.False(Harmony.HasAnyPatches(Owner));
    }

    static void Install(HookDescriptor second) => HookInstallation.Install(Game, new[] { Turn, second }, Owner);
}

// Two methods that one descriptor cannot tell apart.
public class Overloaded
{
    public void Run() { }
    public void Run<T>() { }
}

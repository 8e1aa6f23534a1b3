/*
 * Keeps process-wide static registries of action bar buttons, skill tree tabs and menu tabs, plus
 * one pending tooltip request. Each mutating method calls UiFamily.Require, validates its
 * arguments, resolves a host through UiFamily and only then changes its registry. Most of them
 * then issue a follow-up UiFamily.Read on that host and return the host to the caller. Reset
 * clears everything at once.
 */
using System;
using System.Collections.Generic;
using Obberix.RealmApi.Skills;

namespace Obberix.RealmApi;

internal static class UiOperations {
    /// <summary>
    /// Immutable pair of icon and click callback; changing the icon builds a new entry rather than
    /// editing this one.
    /// </summary>
    internal sealed class ActionBarEntry {
        internal readonly object Icon;
        internal readonly Action OnClick;
        internal ActionBarEntry(object icon, Action onClick) => (Icon, OnClick) = (icon, onClick);
    }

    internal sealed class MenuEntry {
        internal readonly object Builder;
        internal readonly Action OnClose;
        internal MenuEntry(object builder, Action onClose) => (Builder, OnClose) = (builder, onClose);
    }

    internal sealed class TooltipRequest {
        internal readonly string Title;
        internal readonly string Description;
        internal readonly object Icon;
        internal TooltipRequest(string title, string description, object icon) => (Title, Description, Icon) = (title, description, icon);
    }

    /// <summary>
    /// Keys compare ordinally, so ids that differ only in case are separate buttons.
    /// </summary>
    private static readonly Dictionary<string, ActionBarEntry> actionBarButtons = new(StringComparer.Ordinal);
    /// <summary>
    /// Keyed by tree, so each tree holds at most one tab, while the same name may be used under
    /// several trees.
    /// </summary>
    private static readonly Dictionary<SkillTree, string> skillTreeTabs = new();
    private static readonly Dictionary<string, MenuEntry> menuTabs = new(StringComparer.Ordinal);
    /// <summary>
    /// Holds only the latest request: TooltipShow overwrites it and TooltipHide sets it back to
    /// null.
    /// </summary>
    private static TooltipRequest tooltipRequest;

    internal static int ActionBarCount => actionBarButtons.Count;
    internal static int SkillTreeTabCount => skillTreeTabs.Count;
    internal static int MenuTabCount => menuTabs.Count;
    internal static TooltipRequest TooltipRequested => tooltipRequest;
    internal static bool ActionBarHas(string id) => actionBarButtons.ContainsKey(id);
    internal static bool MenuHas(string id) => menuTabs.ContainsKey(id);

    /// <summary>
    /// The state is static, so clearing it affects every caller in the process, not just one
    /// session.
    /// </summary>
    internal static void Reset() {
        actionBarButtons.Clear();
        skillTreeTabs.Clear();
        menuTabs.Clear();
        tooltipRequest = null;
    }

    internal static object FactoryHost() {
        UiFamily.Require(UiRequirements.FamilyFactory, false);
        return UiFamily.Host("ui.factory.host");
    }

    /// <summary>
    /// Throws instead of returning null, so no caller goes on to probe or refresh a missing
    /// skillbar.
    /// </summary>
    private static object ActiveSkillbar() {
        var host = UiFamily.Host("ui.action-bar.host");
        return UiFamily.Read("ui.action-bar.skillbar", host)
            ?? throw new InvalidOperationException("Barra de acao indisponivel: CurrentCharacterUI.ActiveSkillbar devolveu null");
    }

    internal static object ActionBarAdd(string id, object icon, Action onClick) {
        UiFamily.Require(UiRequirements.FamilyActionBar, true);
        if (string.IsNullOrWhiteSpace(id)) throw new ArgumentException("Id do botao vazio", nameof(id));
        // All argument checks run before the skillbar is touched, so a blank id such as "  " or a
        // repeated id fails without any UiFamily call.
        if (actionBarButtons.ContainsKey(id)) throw new ArgumentException("Botao ja registrado: " + id, nameof(id));

        var skillbar = ActiveSkillbar();
        // `is not true` also fails on a null or non-boolean result. The entry is added only after
        // this probe, so a failed probe leaves the registry unchanged.
        if (UiFamily.Read("ui.action-bar.probe", skillbar) is not true)
            throw new InvalidOperationException("Sem slot disponivel na barra de acao: Skillbar.HasAvailableSlot() = false");

        actionBarButtons.Add(id, new ActionBarEntry(icon, onClick));
        UiFamily.Read("ui.action-bar.refresh", skillbar);
        return skillbar;
    }

    internal static object ActionBarRemove(string id) {
        UiFamily.Require(UiRequirements.FamilyActionBar, true);
        if (string.IsNullOrWhiteSpace(id)) throw new ArgumentException("Id do botao vazio", nameof(id));
        // The skillbar is resolved before removal; if it is unavailable the exception leaves the
        // button registered.
        var skillbar = ActiveSkillbar();
        if (!actionBarButtons.Remove(id)) throw new InvalidOperationException("Botao nao registrado: " + id);
        UiFamily.Read("ui.action-bar.refresh", skillbar);
        return skillbar;
    }

    internal static object ActionBarUpdateIcon(string id, object icon) {
        UiFamily.Require(UiRequirements.FamilyActionBar, true);
        if (string.IsNullOrWhiteSpace(id)) throw new ArgumentException("Id do botao vazio", nameof(id));
        var skillbar = ActiveSkillbar();
        if (!actionBarButtons.TryGetValue(id, out var entry)) throw new InvalidOperationException("Botao nao registrado: " + id);
        // The entry's fields are readonly, so a new entry is built that keeps the original click
        // callback and only swaps the icon.
        actionBarButtons[id] = new ActionBarEntry(icon, entry.OnClick);
        UiFamily.Read("ui.action-bar.refresh", skillbar);
        return skillbar;
    }

    internal static object SkillTreeAdd(string name, SkillTree tree) {
        UiFamily.Require(UiRequirements.FamilySkillTree, true);
        if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("Nome da aba vazio", nameof(name));
        // Rejects values outside the declared members, such as a cast integer like (SkillTree)99,
        // before any registry lookup.
        if (!Enum.IsDefined(typeof(SkillTree), tree)) throw new ArgumentOutOfRangeException(nameof(tree), tree, "Arvore fora do contrato");
        if (skillTreeTabs.ContainsKey(tree)) throw new ArgumentException("Aba ja registrada: " + tree, nameof(tree));

        var host = UiFamily.Host("ui.skill-tree.host");
        // Availability comes from a static lookup rather than a read on the host, and the tab is
        // stored only when it yields exactly true.
        if (UiFamily.Static("ui.skill-tree.probe") is not true)
            throw new InvalidOperationException("Arvore de habilidades indisponivel: SkillTreeManager.IsNotNullAndIsActive = false");
        skillTreeTabs.Add(tree, name);
        UiFamily.Read("ui.skill-tree.refresh", host);
        return host;
    }

    internal static object SkillTreeRemove(SkillTree tree) {
        UiFamily.Require(UiRequirements.FamilySkillTree, true);
        if (!Enum.IsDefined(typeof(SkillTree), tree)) throw new ArgumentOutOfRangeException(nameof(tree), tree, "Arvore fora do contrato");
        var host = UiFamily.Host("ui.skill-tree.host");
        if (!skillTreeTabs.Remove(tree)) throw new InvalidOperationException("Aba nao registrada: " + tree);
        UiFamily.Read("ui.skill-tree.refresh", host);
        return host;
    }

    internal static bool SkillTreeHas(SkillTree tree) {
        // Passes false to Require, as FactoryHost does, while the skill tree add and remove pass
        // true; the method only queries the registry.
        UiFamily.Require(UiRequirements.FamilySkillTree, false);
        if (!Enum.IsDefined(typeof(SkillTree), tree)) throw new ArgumentOutOfRangeException(nameof(tree), tree, "Arvore fora do contrato");
        return skillTreeTabs.ContainsKey(tree);
    }

    internal static object MenuAdd(string name, object builder, Action onClose) {
        UiFamily.Require(UiRequirements.FamilyMenu, true);
        if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("Nome da aba vazio", nameof(name));
        // Duplicate detection is ordinal and case-sensitive, so "Map" and "map" are distinct tabs.
        // Unlike the action bar and skill tree, no availability probe follows.
        if (menuTabs.ContainsKey(name)) throw new ArgumentException("Aba ja registrada: " + name, nameof(name));

        var host = UiFamily.Host("ui.menu.host");
        menuTabs.Add(name, new MenuEntry(builder, onClose));
        // The host is read at "ui.menu.instance" after registration; MenuRemove repeats this read
        // after removal.
        UiFamily.Read("ui.menu.instance", host);
        return host;
    }

    internal static object MenuRemove(string name) {
        UiFamily.Require(UiRequirements.FamilyMenu, true);
        if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("Nome da aba vazio", nameof(name));
        var host = UiFamily.Host("ui.menu.host");
        if (!menuTabs.Remove(name)) throw new InvalidOperationException("Aba nao registrada: " + name);
        UiFamily.Read("ui.menu.instance", host);
        return host;
    }

    internal static object TooltipHost() {
        var host = UiFamily.Host("ui.tooltip.host");
        // A null link read throws here, so TooltipShow and TooltipHide fail before touching the
        // stored request.
        return UiFamily.Read("ui.tooltip.link", host)
            ?? throw new InvalidOperationException("Tooltip nativo indisponivel: GUIManager.tooltip e null");
    }

    internal static object TooltipShow(string title, string description, object icon) {
        UiFamily.Require(UiRequirements.FamilyTooltip, true);
        if (string.IsNullOrWhiteSpace(title)) throw new ArgumentException("Titulo vazio", nameof(title));
        // The host is resolved first, so if it throws the previous request stays in place; no show
        // read is issued, the request is only stored.
        var host = TooltipHost();
        // A null description is stored as an empty string; the icon is kept as given.
        tooltipRequest = new TooltipRequest(title, description ?? string.Empty, icon);
        return host;
    }

    internal static object TooltipHide() {
        UiFamily.Require(UiRequirements.FamilyTooltip, true);
        var host = TooltipHost();
        // The hide read runs before clearing, so if it throws the request remains stored.
        UiFamily.Read("ui.tooltip.hide", host);
        tooltipRequest = null;
        return host;
    }
}

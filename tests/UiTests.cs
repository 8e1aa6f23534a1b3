/*
 * Checks the UI facades against a bound scene. UiFamily.Bind resolves every UI requirement against
 * the game assembly and the given host objects, or it binds nothing. While bound, the facades act
 * on those hosts, and the tests confirm this through the hosts' refresh and update counters.
 * Binding is process-wide state: each Scene rebinds to its own objects. Mutations need a binding
 * that allows them and must run on the thread that bound. Refused calls leave counters and
 * registries unchanged.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Obberix.RealmApi;
using Obberix.RealmApi.Skills;
using Obberix.RealmApi.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The stand-in game's UI objects, bound on the calling thread as a mod binds them.
sealed class Scene
{
    public static readonly Assembly Game = typeof(GUIManager).Assembly;
    /// <summary>
    /// Each host is a new GameObject with the component added, so every Scene starts with zeroed
    /// counters.
    /// </summary>
    public readonly GUIManager Gui = new GameObject("GUIManager").AddComponent<GUIManager>();
    public readonly Tooltip Tooltip = new GameObject("Tooltip").AddComponent<Tooltip>();
    public readonly CurrentCharacterUI Character = new GameObject("CurrentCharacterUI").AddComponent<CurrentCharacterUI>();
    public readonly Skillbar Bar = new GameObject("Skillbar").AddComponent<Skillbar>();
    public readonly SkillTreeManager Tree = new GameObject("SkillTreeManager").AddComponent<SkillTreeManager>();
    public readonly MenuTabManager Menu = new GameObject("MenuTabManager").AddComponent<MenuTabManager>();

    /// <summary>
    /// With allowMutation set to false, the binding allows reads such as HasTab but refuses
    /// changes.
    /// </summary>
    public Scene(bool allowMutation = true)
    {
        // The tooltip and active skillbar are wired up before Bind, because the facades reach them
        // through these references later.
        Gui.tooltip = Tooltip;
        Character.ActiveSkillbar = Bar;
        // Rebinding replaces whatever binding an earlier test left, so the facades act on this
        // Scene's objects.
        UiFamily.Bind(Game, Hosts(), allowMutation);
    }

    /// <summary>
    /// Returns a new UiHosts on each call, so a test can swap one host without changing the Scene.
    /// </summary>
    public UiHosts Hosts() => new UiHosts { GuiManager = Gui, CurrentCharacterUi = Character, SkillTreeManager = Tree, MenuTabManager = Menu };
}

/// <summary>
/// Bind refuses a MenuTabManager subclass as the menu host, with ArgumentException.
/// </summary>
public class DerivedMenu : MenuTabManager { }

public class UiTests
{
    [Fact]
    public void BindResolvesEveryRequirementOrNothing()
    {
        var scene = new Scene();
        // BoundRequirementIds comes back sorted in ordinal order and lists every requirement.
        Assert.Equal(UiRequirements.All.Select(r => r.Id).OrderBy(id => id, StringComparer.Ordinal), UiFamily.BoundRequirementIds);
        // ForFamily keeps declaration order, not sorted order.
        Assert.Equal(new[] { "ui.action-bar.host", "ui.action-bar.instance", "ui.action-bar.skillbar", "ui.action-bar.probe",
            "ui.action-bar.refresh" }, UiRequirements.ForFamily(UiRequirements.FamilyActionBar).Select(r => r.Id));

        UiFamily.Unbind();
        var hosts = scene.Hosts();
        hosts.MenuTabManager = new GameObject("menu").AddComponent<DerivedMenu>();
        Assert.Throws<ArgumentException>(() => UiFamily.Bind(Scene.Game, hosts, true));
        // The test assembly lacks the game's types, so resolution fails with a
        // MissingMemberException or a subtype of it.
        Assert.ThrowsAny<MissingMemberException>(() => UiFamily.Bind(typeof(UiTests).Assembly, scene.Hosts(), true));
        // Neither failed Bind leaves a partial binding behind.
        Assert.False(UiFamily.IsBound);
        Assert.Empty(UiFamily.BoundRequirementIds);
    }

    [Fact]
    public void FacadesRefuseWithoutBindingMutationOrTheBoundThread()
    {
        UiFamily.Unbind();
        // Without a binding, even a read is refused.
        Assert.Throws<InvalidOperationException>(() => SkillTreeUI.HasTab(SkillTree.Fire));
        var scene = new Scene(allowMutation: false);
        Assert.Throws<InvalidOperationException>(() => MenuUI.AddTab("Mods", _ => { }));
        Assert.False(SkillTreeUI.HasTab(SkillTree.Fire));

        var child = new GameObject("Filho");
        child.transform.parent = scene.Gui.transform;
        Transform found = null;
        Exception refused = null;
        var other = new Thread(() =>
        {
            try
            {
                // A read from another thread succeeds, but SetText from that thread is refused.
                found = UIFactory.FindChild(scene.Gui.transform, "Filho");
                UIFactory.SetText(child, "x");
            }
            catch (Exception e) { refused = e; }
        });
        other.Start();
        other.Join();
        Assert.Same(child.transform, found);
        Assert.IsType<InvalidOperationException>(refused);

        UiFamily.Unbind();
        // After Unbind, FindChild is refused as well.
        Assert.Throws<InvalidOperationException>(() => UIFactory.FindChild(scene.Gui.transform, "Filho"));
    }

    [Fact]
    public void ActionBarButtonsRefreshTheActiveSkillbar()
    {
        var scene = new Scene();
        ActionBarUI.AddButton("Pulo", new Sprite(), () => { });
        ActionBarUI.UpdateIcon("Pulo", new Sprite());
        ActionBarUI.RemoveButton("Pulo");
        // Adding, updating and removing each refresh the active skillbar once, for three
        // refreshes.
        Assert.Equal(3, scene.Bar.RefreshCount);
    }

    [Fact]
    public void ActionBarRefusalsLeaveTheRegistryAsItWas()
    {
        var scene = new Scene();
        // A null icon and a null action are both accepted.
        ActionBarUI.AddButton("Pulo", null, null);
        Assert.Throws<ArgumentException>(() => ActionBarUI.AddButton("Pulo", null, null));
        Assert.Throws<ArgumentException>(() => ActionBarUI.AddButton(" ", null, null));
        Assert.Throws<InvalidOperationException>(() => ActionBarUI.UpdateIcon("Corrida", null));
        // Filling every slot leaves no room for a new button.
        for (var i = 0; i < scene.Bar.Slots.Length; i++) scene.Bar.Slots[i] = "Golpe";
        Assert.Throws<InvalidOperationException>(() => ActionBarUI.AddButton("Corrida", null, null));
        Assert.Throws<InvalidOperationException>(() => ActionBarUI.RemoveButton("Corrida"));
        ActionBarUI.RemoveButton("Pulo");
        // Only the first add and the final remove refreshed. None of the five refusals did.
        Assert.Equal(2, scene.Bar.RefreshCount);
    }

    [Fact]
    public void MenuTabsRefreshTheSelectedTab()
    {
        var scene = new Scene();
        MenuUI.AddTab("Mods", _ => { });
        Assert.Throws<ArgumentException>(() => MenuUI.AddTab("Mods", _ => { }));
        MenuUI.RemoveTab("Mods");
        Assert.Throws<InvalidOperationException>(() => MenuUI.RemoveTab("Mods"));
        // One refresh for the add and one for the remove. The duplicate add and the second remove
        // refresh nothing.
        Assert.Equal(2, scene.Menu.RefreshCount);
    }

    [Fact]
    public void SkillTreeTabsOnePerTreeWhileTheManagerIsActive()
    {
        var scene = new Scene();
        SkillTreeUI.AddTab("Runas", SkillTree.Fire);
        Assert.True(SkillTreeUI.HasTab(SkillTree.Fire));
        Assert.Throws<ArgumentException>(() => SkillTreeUI.AddTab("Outra", SkillTree.Fire));
        // A SkillTree value outside the enum is refused.
        Assert.Throws<ArgumentOutOfRangeException>(() => SkillTreeUI.AddTab("Runas", (SkillTree)99));
        // While the manager is inactive, AddTab is refused and no tab is recorded.
        scene.Tree.gameObject.SetActive(false);
        Assert.Throws<InvalidOperationException>(() => SkillTreeUI.AddTab("Gelo", SkillTree.Cold));
        Assert.False(SkillTreeUI.HasTab(SkillTree.Cold));
        scene.Tree.gameObject.SetActive(true);
        SkillTreeUI.RemoveTab(SkillTree.Fire);
        Assert.False(SkillTreeUI.HasTab(SkillTree.Fire));
        // Adding Fire and removing Fire each run one update, for two.
        Assert.Equal(2, scene.Tree.UpdateCount);
    }

    [Fact]
    public void TooltipShowsAndHidesTheGameTooltip()
    {
        var scene = new Scene();
        scene.Tooltip.gameObject.SetActive(false);
        TooltipHelper.ShowTooltip("Espada", "Corta");
        Assert.True(scene.Tooltip.gameObject.activeSelf);
        TooltipHelper.HideTooltip();
        Assert.False(scene.Tooltip.gameObject.activeSelf);
        scene.Gui.tooltip = null;
        // With no tooltip on GUIManager, ShowTooltip throws instead of doing nothing.
        Assert.Throws<InvalidOperationException>(() => TooltipHelper.ShowTooltip("Espada", null));
    }

    [Fact]
    public void FactoryClonesUnderTheRightParent()
    {
        var scene = new Scene();
        var panel = new GameObject("Painel");
        var template = new GameObject("Botao");
        template.transform.parent = panel.transform;
        new GameObject("Icone").transform.parent = template.transform;

        // Cloning with a name puts the copy next to the template under the same parent. Children
        // are copied, so "Novo/Icone" is a new object, and FindChild accepts a slash path.
        var sibling = UIFactory.Clone(template, "Novo");
        Assert.Same(panel.transform, sibling.transform.parent);
        Assert.NotSame(template.transform.Find("Icone"), UIFactory.FindChild(panel.transform, "Novo/Icone"));
        // Cloning under a given parent keeps Unity's "(Clone)" name.
        var moved = UIFactory.Clone(template, scene.Tree.transform);
        Assert.Equal("Botao(Clone)", moved.name);
        Assert.Same(scene.Tree.transform, moved.transform.parent);
        // A template with no parent is cloned under the GUIManager.
        Assert.Same(scene.Gui.transform, UIFactory.Clone(new GameObject("Solto")).transform.parent);

        UIFactory.Destroy(sibling);
        // FindChild throws when nothing matches instead of returning null.
        Assert.Throws<InvalidOperationException>(() => UIFactory.FindChild(panel.transform, "Novo"));
        var text = template.AddComponent<Text>();
        // CloneComponent copies the component's GameObject, renames the copy, and returns the
        // copy's matching component.
        var copy = (Text)UIFactory.CloneComponent(text, "Copia");
        Assert.Equal("Copia", copy.gameObject.name);
        Assert.NotSame(text, copy);
    }

    [Fact]
    public void FactorySetsUpComponents()
    {
        new Scene();
        var source = new GameObject("Origem").AddComponent<RectTransform>();
        source.anchoredPosition = new Vector2(10, 0);
        source.sizeDelta = new Vector2(3, 4);
        var target = new GameObject("Destino").AddComponent<RectTransform>();
        // The target position is the source position plus the offset: (10,0) + (5,-2) = (15,-2).
        // The size is copied as it is.
        UIFactory.CopyRectLayout(source, target, new Vector2(5, -2));
        Assert.Equal(new Vector2(15, -2), target.anchoredPosition);
        Assert.Equal(source.sizeDelta, target.sizeDelta);

        var button = new GameObject("Botao");
        button.AddComponent<Button>();
        var label = button.AddComponent<Text>();
        var clicks = 0;
        UIFactory.BindClick(button, () => clicks++);
        button.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(1, clicks);
        UIFactory.SetText(button, "Ok");
        Assert.Equal("Ok", label.text);

        var icon = new GameObject("Icone");
        icon.transform.parent = button.transform;
        var image = icon.AddComponent<Image>();
        // A null sprite disables the Image on the named child.
        UIFactory.SetIcon(button, null, "Icone");
        Assert.False(image.enabled);
        // BindClick needs a Button on the object itself.
        Assert.Throws<MissingComponentException>(() => UIFactory.BindClick(icon, () => { }));

        var hidden = new GameObject("Oculto");
        hidden.SetActive(false);
        hidden.transform.parent = button.transform;
        var hiddenText = hidden.AddComponent<Text>();
        var layout = hidden.AddComponent<LayoutGroup>();
        // Both calls reach children that are inactive, so the hidden Text and LayoutGroup are
        // disabled too.
        UIFactory.DisableAllText(button);
        UIFactory.DisableChildLayouts(button);
        Assert.False(label.enabled);
        Assert.False(hiddenText.enabled);
        Assert.False(layout.enabled);
    }

    [Fact]
    public void ReadPropertyReadsGettersDeclaredOnTheType()
    {
        var scene = new Scene();
        // A static getter is read without an instance.
        Assert.Equal(true, RealmAccess.ReadProperty(Scene.Game, "SkillTreeManager", "IsNotNullAndIsActive"));
        Assert.Same(scene.Bar, RealmAccess.ReadProperty(Scene.Game, "CurrentCharacterUI", "ActiveSkillbar", scene.Character));
        // An instance of the wrong type is refused.
        Assert.Throws<ArgumentException>(() => RealmAccess.ReadProperty(Scene.Game, "CurrentCharacterUI", "ActiveSkillbar", scene.Gui));
        // "name" is inherited from UnityEngine.Object and not declared on GUIManager, so it is not
        // found.
        Assert.Throws<MissingMemberException>(() => RealmAccess.ReadProperty(Scene.Game, "GUIManager", "name", scene.Gui));
    }
}

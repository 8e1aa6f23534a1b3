// The host's part, as the mod loader and the engine do it, then the API's one short example.
using System;
using System.Reflection;
using Obberix.RealmApi;
using Obberix.RealmApi.UI;
using UnityEngine;

// The game's assembly is loaded before any plugin starts; the engine reads the version from the build.
var game = Assembly.Load("Assembly-CSharp");
Application.version = game.GetName().Version.ToString(3);

// The loader creates the plugin on a GameObject, and the engine calls its Awake.
new GameObject("RealmApi").AddComponent<RealmApiPlugin>();

// A mod binds the UI layer to the game's objects before it calls a facade.
var gui = new GameObject("GUIManager").AddComponent<GUIManager>();
gui.tooltip = new GameObject("Tooltip").AddComponent<Tooltip>();
var character = new GameObject("CurrentCharacterUI").AddComponent<CurrentCharacterUI>();
character.ActiveSkillbar = new GameObject("Skillbar").AddComponent<Skillbar>();
UiFamily.Bind(game, new UiHosts
{
    GuiManager = gui,
    CurrentCharacterUi = character,
    SkillTreeManager = new GameObject("SkillTreeManager").AddComponent<SkillTreeManager>(),
    MenuTabManager = new GameObject("MenuTabManager").AddComponent<MenuTabManager>(),
}, allowMutation: true);
ActionBarUI.AddButton("Exemplo", new Sprite(), () => { });
Console.WriteLine("Botão 'Exemplo' adicionado; Skillbar.RefreshSkillBar chamado "
    + character.ActiveSkillbar.RefreshCount + " vez(es)");

// The game closes.
Application.Quit();

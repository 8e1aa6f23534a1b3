// Stand-in for the game's Assembly-CSharp, not the game: the types and members that HookCatalog.All
// and UiRequirements.All name, each with plain behaviour. It keeps the real assembly's name, so the
// built plugin binds to the real game. The hooked methods are not inlined, so Harmony can patch them.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Burst2Flame
{
    public class Game : MonoBehaviour
    {
        // The game starts here; the stand-in has nothing to start.
        [MethodImpl(MethodImplOptions.NoInlining)]
        void Awake() { }
    }
}

public enum LanguageGender { Neutral, Masculine, Feminine }

public enum Gender { Male, Female }

public class OptionsManager
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string Localize(string key, LanguageGender languageGender, Gender gender) =>
        key + "." + languageGender + "." + gender;
}

public class GameLogic
{
    public int Turn { get; private set; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void StartNewTurn() => Turn++;
}

public class SkillTreeManager : MonoBehaviour
{
    static SkillTreeManager current;
    public int UpdateCount { get; private set; }

    void Awake() => current = this;

    public static bool IsNotNullAndIsActive => current != null && current.gameObject.activeSelf;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateSkillTreeItems() => UpdateCount++;
}

public class GUIManager : MonoBehaviour
{
    public static GUIManager instance { get; private set; }
    public Tooltip tooltip;

    void Awake() => instance = this;
}

public class Tooltip : MonoBehaviour
{
    public void HideTooltip() => gameObject.SetActive(false);
}

public class CurrentCharacterUI : MonoBehaviour
{
    public static CurrentCharacterUI Instance { get; private set; }
    public Skillbar ActiveSkillbar { get; set; }

    void Awake() => Instance = this;
}

public class Skillbar : MonoBehaviour
{
    // A slot holds the name of what sits in it; null is free.
    public readonly string[] Slots = new string[4];
    public int RefreshCount { get; private set; }

    public bool HasAvailableSlot() => Array.IndexOf(Slots, null) >= 0;

    public void RefreshSkillBar() => RefreshCount++;
}

public class MenuTabManager : MonoBehaviour
{
    public int RefreshCount { get; private set; }

    public void RefreshSelected() => RefreshCount++;
}

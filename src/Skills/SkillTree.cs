namespace Obberix.RealmApi.Skills;

/// <summary>
/// Skill trees that can carry a custom tab; SkillTreeUI methods reject undefined values.
/// </summary>
public enum SkillTree {
    Chaos,
    Cold,
    Custom,
    Fire,
    Innate,
    Light,
    Lightning,
    Monk,
    Nature,
    Ranger,
    Shadow,
    Thief,
    Warrior,
}

/*
 * Public facade for skill-tree tabs; adding takes a name, while removal and lookup identify the
 * tab by its SkillTree instance.
 */
using Obberix.RealmApi.Skills;

namespace Obberix.RealmApi.UI {
    public static class SkillTreeUI {
        public static void AddTab(string tabName, SkillTree skillTree) => UiOperations.SkillTreeAdd(tabName, skillTree);
        public static void RemoveTab(SkillTree skillTree) => UiOperations.SkillTreeRemove(skillTree);
        public static bool HasTab(SkillTree skillTree) => UiOperations.SkillTreeHas(skillTree);
    }
}

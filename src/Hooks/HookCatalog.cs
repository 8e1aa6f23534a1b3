/*
 * Describes methods in the game assembly that hooks target and resolves each description by
 * reflection to exactly one MethodInfo. A description names the type, the method name, whether it
 * is static, the return type and the parameter type names. HookCatalog only lists the fixed
 * targets, and Resolve turns one of them into its method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Obberix.RealmApi.Hooks
{
    /// <summary>Identidade de um alvo de hook no Assembly exato do Realm.</summary>
    public sealed class HookDescriptor
    {
        public string Id { get; }
        public string TypeName { get; }
        public string MethodName { get; }
        public bool IsStatic { get; }
        public string ReturnType { get; }
        public IReadOnlyList<string> ParameterTypes { get; }

        /// <summary>
        /// Only the ID is checked. The parameter array is copied, so later changes to the caller's
        /// array do not reach ParameterTypes.
        /// </summary>
        public HookDescriptor(string id, string typeName, string methodName, bool isStatic,
            string returnType, params string[] parameters)
        {
            if (string.IsNullOrWhiteSpace(id)) throw new ArgumentException("Hook ID vazio", nameof(id));
            Id = id;
            TypeName = typeName;
            MethodName = methodName;
            IsStatic = isStatic;
            ReturnType = returnType;
            ParameterTypes = Array.AsReadOnly((string[])parameters.Clone());
        }

        public MethodInfo Resolve(Assembly assembly)
        {
            var type = assembly.GetType(TypeName, false, false) ?? throw new MissingMemberException(TypeName);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance |
                BindingFlags.Static | BindingFlags.DeclaredOnly;
            // Matching compares reflection FullName strings, so types in the global namespace are
            // written bare, as in LanguageGender, and DeclaredOnly excludes inherited methods.
            var matches = type.GetMethods(flags).Where(m =>
                m.Name == MethodName && m.IsStatic == IsStatic &&
                m.ReturnType.FullName == ReturnType &&
                m.GetParameters().Select(p => p.ParameterType.FullName).SequenceEqual(ParameterTypes)).ToArray();
            // No match and several matching overloads both fail, and the message carries the
            // count.
            if (matches.Length != 1)
                throw new MissingMethodException($"{Id}: esperado 1 alvo, encontrados {matches.Length}");
            return matches[0];
        }
    }

    public static class HookCatalog
    {
        public static IReadOnlyList<HookDescriptor> All { get; } = Array.AsReadOnly(new[]
        {
            new HookDescriptor("game.awake", "Burst2Flame.Game", "Awake", false, "System.Void"),
            new HookDescriptor("ui.skill-tree.updated", "SkillTreeManager", "UpdateSkillTreeItems", false, "System.Void"),
            new HookDescriptor("ui.localized", "OptionsManager", "Localize", true,
                "System.String", "System.String", "LanguageGender", "Gender"),
            new HookDescriptor("combat.turn-started", "GameLogic", "StartNewTurn", false, "System.Void")
        });
    }
}

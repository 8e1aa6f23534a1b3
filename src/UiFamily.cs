/*
 * Declares which members and host objects of the game's UI each facade family depends on, resolves
 * them all by reflection in one step, and serves them afterwards by requirement ID. Bind must run
 * first: it resolves every entry of UiRequirements.All and checks the hosts supplied in UiHosts.
 * Only then does it swap in the new maps, the binding thread and the mutation flag. Facade code
 * calls Require before acting, then Host, HasHost, Read or Static to reach the bound objects.
 * Unbind clears the maps, so Require fails again until the next Bind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Obberix.RealmApi
{
    /// <summary>
    /// One requirement is either a member of a game type, matched by name, static-ness, type and
    /// parameters, or a host, which is a UiHosts property whose object must be of the named type.
    /// </summary>
    public sealed class UiRequirement
    {
        public string Id { get; }
        /// <summary>Fachada que exige o requisito (nome completo).</summary>
        public string FamilyType { get; }
        public UiMemberKind Kind { get; }
        public string TypeName { get; }
        public string MemberName { get; }
        public bool IsStatic { get; }
        public string ReturnType { get; }
        public IReadOnlyList<string> ParameterTypes { get; }
        /// <summary>Propriedade de UiHosts que entrega o hospedeiro; vazio para membros.</summary>
        public string HostSelector { get; }

        /// <summary>
        /// A member requirement must name a member. Kind Host is accepted here with an empty name,
        /// but HostSelector stays empty, and Bind, looking that empty name up on UiHosts, then
        /// fails with InvalidOperationException.
        /// </summary>
        public UiRequirement(string id, string familyType, string typeName, string memberName,
            UiMemberKind kind, bool isStatic, string returnType, params string[] parameters)
        {
            if (string.IsNullOrWhiteSpace(id)) throw new ArgumentException("Requisito sem ID", nameof(id));
            if (string.IsNullOrWhiteSpace(familyType))
                throw new ArgumentException("Requisito sem familia", nameof(familyType));
            if (string.IsNullOrWhiteSpace(typeName))
                throw new ArgumentException("Requisito sem tipo", nameof(typeName));
            if (kind != UiMemberKind.Host && string.IsNullOrWhiteSpace(memberName))
                throw new ArgumentException("Requisito de membro sem nome", nameof(memberName));

            Id = id;
            FamilyType = familyType;
            Kind = kind;
            TypeName = typeName;
            MemberName = memberName;
            IsStatic = isStatic;
            ReturnType = returnType;
            ParameterTypes = Array.AsReadOnly((string[])parameters.Clone());
            HostSelector = string.Empty;
        }

        /// <summary>
        /// Reached only through Host; it skips the public constructor's validation and sets every
        /// member field to empty or false.
        /// </summary>
        UiRequirement(string id, string familyType, string typeName, string hostSelector)
        {
            Id = id;
            FamilyType = familyType;
            Kind = UiMemberKind.Host;
            TypeName = typeName;
            MemberName = string.Empty;
            IsStatic = false;
            ReturnType = string.Empty;
            ParameterTypes = Array.AsReadOnly(Array.Empty<string>());
            HostSelector = hostSelector;
        }

        public static UiRequirement Host(string id, string familyType, string typeName, string hostSelector) =>
            new UiRequirement(id, familyType, typeName, hostSelector);

        /// <summary>Resolve o tipo do requisito pelo nome completo.</summary>
        public Type ResolveType(Assembly assembly)
        {
            if (assembly == null) throw new ArgumentNullException(nameof(assembly));
            // GetType runs with throwOnError and ignoreCase both false, so the lookup is exact and
            // a miss becomes MissingMemberException.
            return assembly.GetType(TypeName, false, false) ?? throw new MissingMemberException(TypeName);
        }

        public MemberInfo Resolve(Assembly assembly)
        {
            // The type is resolved first, so a Host requirement whose type is missing fails with
            // MissingMemberException rather than with the host error below.
            var type = ResolveType(assembly);
            if (Kind == UiMemberKind.Host)
                throw new InvalidOperationException("Requisito de hospedeiro nao resolve membro: " + Id);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance |
                BindingFlags.Static | BindingFlags.DeclaredOnly;
            MemberInfo[] candidates;
            switch (Kind)
            {
                case UiMemberKind.Method:
                    candidates = type.GetMethods(flags).Where(m =>
                            m.Name == MemberName && m.IsStatic == IsStatic &&
                            m.ReturnType.FullName == ReturnType &&
                            m.GetParameters().Select(p => p.ParameterType.FullName)
                                .SequenceEqual(ParameterTypes))
                        .Cast<MemberInfo>().ToArray();
                    break;
                case UiMemberKind.Property:
                    // A property matches when its type's FullName equals ReturnType and either
                    // accessor, public or not, has the wanted static-ness; indexers never match.
                    candidates = type.GetProperties(flags).Where(p =>
                            p.Name == MemberName && p.GetIndexParameters().Length == 0 &&
                            p.PropertyType.FullName == ReturnType &&
                            ((p.GetGetMethod(true)?.IsStatic == IsStatic) ||
                             (p.GetSetMethod(true)?.IsStatic == IsStatic)))
                        .Cast<MemberInfo>().ToArray();
                    break;
                case UiMemberKind.Field:
                    // Fields match on name, static-ness and field type FullName, for example the
                    // instance field tooltip of type Tooltip.
                    candidates = type.GetFields(flags).Where(f =>
                            f.Name == MemberName && f.IsStatic == IsStatic && f.FieldType.FullName == ReturnType)
                        .Cast<MemberInfo>().ToArray();
                    break;
                default:
                    throw new InvalidOperationException("Natureza desconhecida: " + Kind);
            }
            // Exactly one candidate is required, and the exception is MissingMethodException for
            // properties and fields too.
            if (candidates.Length != 1)
                throw new MissingMethodException($"{Id}: esperado 1 alvo, encontrados {candidates.Length}");
            return candidates[0];
        }
    }

    /// <summary>Hospedeiros concretos que um vinculo fornece. Nulo significa "nao fornecido".</summary>
    public sealed class UiHosts
    {
        /// <summary>
        /// Bind reads these properties through reflection by the HostSelector name, so renaming one
        /// breaks every requirement that selects it.
        /// </summary>
        public object GuiManager { get; set; }
        public object CurrentCharacterUi { get; set; }
        public object SkillTreeManager { get; set; }
        public object MenuTabManager { get; set; }

        /// <summary>
        /// Every host is null here, so binding with Empty stores null for each host requirement and
        /// Host then throws for each of them.
        /// </summary>
        public static UiHosts Empty { get; } = new UiHosts();
    }

    public static class UiRequirements
    {
        /// <summary>Nome completo da fachada que exige cada familia.</summary>
        public const string FamilyFactory = "Obberix.RealmApi.UI.UIFactory";
        public const string FamilyActionBar = "Obberix.RealmApi.UI.ActionBarUI";
        public const string FamilySkillTree = "Obberix.RealmApi.UI.SkillTreeUI";
        public const string FamilyMenu = "Obberix.RealmApi.UI.MenuUI";
        public const string FamilyTooltip = "Obberix.RealmApi.UI.TooltipHelper";

        /// <summary>Requisitos declarados por uma familia, para o probe.</summary>
        public static IReadOnlyList<UiRequirement> ForFamily(string familyType)
        {
            if (string.IsNullOrWhiteSpace(familyType))
                throw new ArgumentException("Familia vazia", nameof(familyType));
            // FamilyType is matched exactly and ordinally; an unknown family returns an empty list
            // rather than an error.
            return Array.AsReadOnly(All.Where(r => r.FamilyType == familyType).ToArray());
        }

        /// <summary>
        /// IDs must be unique, because Bind adds each one to a dictionary and a repeat would throw.
        /// Two families may select the same host under separate IDs, as factory and tooltip both
        /// take GuiManager.
        /// </summary>
        public static IReadOnlyList<UiRequirement> All { get; } = Array.AsReadOnly(new[]
        {
            UiRequirement.Host("ui.factory.host", FamilyFactory, "GUIManager", "GuiManager"),
            new UiRequirement("ui.factory.instance", FamilyFactory, "GUIManager", "instance",
                UiMemberKind.Property, true, "GUIManager"),
            UiRequirement.Host("ui.action-bar.host", FamilyActionBar, "CurrentCharacterUI", "CurrentCharacterUi"),
            new UiRequirement("ui.action-bar.instance", FamilyActionBar, "CurrentCharacterUI", "Instance",
                UiMemberKind.Property, true, "CurrentCharacterUI"),
            new UiRequirement("ui.action-bar.skillbar", FamilyActionBar, "CurrentCharacterUI", "ActiveSkillbar",
                UiMemberKind.Property, false, "Skillbar"),
            new UiRequirement("ui.action-bar.probe", FamilyActionBar, "Skillbar", "HasAvailableSlot",
                UiMemberKind.Method, false, "System.Boolean"),
            new UiRequirement("ui.action-bar.refresh", FamilyActionBar, "Skillbar", "RefreshSkillBar",
                UiMemberKind.Method, false, "System.Void"),
            UiRequirement.Host("ui.skill-tree.host", FamilySkillTree, "SkillTreeManager", "SkillTreeManager"),
            new UiRequirement("ui.skill-tree.probe", FamilySkillTree, "SkillTreeManager",
                "IsNotNullAndIsActive", UiMemberKind.Property, true, "System.Boolean"),
            new UiRequirement("ui.skill-tree.refresh", FamilySkillTree, "SkillTreeManager",
                "UpdateSkillTreeItems", UiMemberKind.Method, false, "System.Void"),
            UiRequirement.Host("ui.menu.host", FamilyMenu, "MenuTabManager", "MenuTabManager"),
            new UiRequirement("ui.menu.instance", FamilyMenu, "MenuTabManager", "RefreshSelected",
                UiMemberKind.Method, false, "System.Void"),
            UiRequirement.Host("ui.tooltip.host", FamilyTooltip, "GUIManager", "GuiManager"),
            new UiRequirement("ui.tooltip.instance", FamilyTooltip, "GUIManager", "instance",
                UiMemberKind.Property, true, "GUIManager"),
            new UiRequirement("ui.tooltip.link", FamilyTooltip, "GUIManager", "tooltip",
                UiMemberKind.Field, false, "Tooltip"),
            new UiRequirement("ui.tooltip.hide", FamilyTooltip, "Tooltip", "HideTooltip",
                UiMemberKind.Method, false, "System.Void")
        });
    }

    /// <summary>Fronteira agregada da UI do Realm: representantes e hospedeiros por identidade.</summary>
    public static class UiFamily
    {
        /// <summary>
        /// Guards the maps, the thread ID and the mutation flag while Bind or Unbind replaces them.
        /// </summary>
        static readonly object gate = new object();
        /// <summary>
        /// Bind and Unbind replace these maps as a whole and never edit them in place, so a
        /// reference once read stays a consistent map.
        /// </summary>
        static Dictionary<string, MemberInfo> members = new Dictionary<string, MemberInfo>();
        static Dictionary<string, object> hosts = new Dictionary<string, object>();
        /// <summary>
        /// Holds the managed thread ID of the last Bind call. Unbind leaves it unchanged, and
        /// Require checks IsBound before it.
        /// </summary>
        static int threadId;
        static bool mutation;

        public static bool IsBound { get; private set; }
        /// <summary>
        /// Read under the lock; IsBound, by contrast, is a plain property that Bind and Unbind set
        /// inside the lock.
        /// </summary>
        public static bool MutationEnabled { get { lock (gate) return mutation; } }
        public static int BoundThreadId { get { lock (gate) return threadId; } }
        public static IReadOnlyCollection<string> BoundRequirementIds
        {
            get
            {
                // Host IDs are listed even when their host was null, and the result is a sorted
                // copy.
                lock (gate) return members.Keys.Concat(hosts.Keys).OrderBy(x => x, StringComparer.Ordinal).ToArray();
            }
        }

        /// <summary>Resolve os requisitos da familia. Todos precisam resolver, ou nada
        /// e vinculado. <paramref name="allowMutation"/> autoriza acoes de UI.</summary>
        public static void Bind(Assembly gameAssembly, UiHosts hosts, bool allowMutation = false)
        {
            if (gameAssembly == null) throw new ArgumentNullException(nameof(gameAssembly));
            if (hosts == null) throw new ArgumentNullException(nameof(hosts));
            // Results build up in local maps, so if any requirement throws, the previous binding
            // stays untouched.
            var resolved = new Dictionary<string, MemberInfo>();
            var selected = new Dictionary<string, object>();
            // Every family's requirements are resolved, not just one family's, so a single broken
            // member blocks binding for all families.
            foreach (var requirement in UiRequirements.All)
            {
                if (requirement.Kind == UiMemberKind.Host)
                {
                    requirement.ResolveType(gameAssembly);
                    var property = typeof(UiHosts).GetProperty(requirement.HostSelector)
                        ?? throw new InvalidOperationException(
                            "Seletor de hospedeiro desconhecido: " + requirement.HostSelector);
                    var host = property.GetValue(hosts);
                    // A null host is allowed and stored as not provided. A non-null host must have
                    // exactly the named FullName, so subclasses are rejected; for example, a
                    // GUIManager object in GuiManager passes ui.factory.host.
                    if (host != null && host.GetType().FullName != requirement.TypeName)
                        throw new ArgumentException("Hospedeiro divergente em " + requirement.Id + ": " +
                            host.GetType().FullName + " != " + requirement.TypeName);
                    selected.Add(requirement.Id, host);
                    continue;
                }
                resolved.Add(requirement.Id, requirement.Resolve(gameAssembly));
            }
            // All five values change together under the lock, so a reader that takes the lock sees
            // either the whole old binding or the whole new one.
            lock (gate)
            {
                members = resolved;
                UiFamily.hosts = selected;
                threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                mutation = allowMutation;
                IsBound = true;
            }
            // Reset runs outside the lock, after the new binding is in place.
            UiOperations.Reset();
        }

        public static void Unbind()
        {
            // Clears the maps and the mutation flag together, so every Require call throws until
            // the next Bind.
            lock (gate)
            {
                members = new Dictionary<string, MemberInfo>();
                hosts = new Dictionary<string, object>();
                mutation = false;
                IsBound = false;
            }
            UiOperations.Reset();
        }

        internal static void Require(string familyType, bool mutates = false, bool main = true)
        {
            // IsBound is read without the lock. Then the mutation flag and, when main is true, the
            // thread are checked, in that order.
            if (!IsBound)
                throw new InvalidOperationException("Familia " + familyType +
                    " exige UiFamily.Bind(assembly, hosts) antes de qualquer chamada");
            // For example, after Bind with allowMutation false, Require(FamilyMenu, mutates: true)
            // throws here even on the binding thread.
            if (mutates && !MutationEnabled)
                throw new InvalidOperationException("Familia " + familyType +
                    " muta UI: o vinculo precisa de allowMutation:true");
            // The thread ID is compared with the binding thread, so calls from any other thread
            // fail even when bound, unless main is false.
            if (main && threadId != System.Threading.Thread.CurrentThread.ManagedThreadId)
                throw new InvalidOperationException(
                    $"Familia {familyType} so pode ser usada no thread do vinculo (main thread do Unity); vinculada em {threadId}");
        }

        internal static object Host(string requirementId)
        {
            // A host missing from the map and one bound as null are treated alike and both throw;
            // HasHost lets callers test for the host first.
            if (!hosts.TryGetValue(requirementId, out var host) || host == null)
                throw new InvalidOperationException("Hospedeiro ausente: " + requirementId +
                    " (nada foi assumido nem ignorado)");
            return host;
        }

        internal static bool HasHost(string requirementId)
        {
            return hosts.TryGetValue(requirementId, out var host) && host != null;
        }

        static MemberInfo Member(string requirementId)
        {
            // Host requirements are never stored in this map, so asking for a host ID here throws
            // as unresolved.
            if (!members.TryGetValue(requirementId, out var member))
                throw new InvalidOperationException("Requisito nao resolvido: " + requirementId);
            return member;
        }

        internal static object Read(string requirementId, object instance = null)
        {
            var member = Member(requirementId);
            switch (member)
            {
                case MethodInfo method:
                    // Only parameterless methods can be read. The instance's type is not checked
                    // here, so a wrong instance is left to reflection to reject.
                    if (!method.IsStatic && instance == null)
                        throw new InvalidOperationException("Alvo de instancia sem hospedeiro: " + requirementId);
                    if (method.GetParameters().Length != 0)
                        throw new InvalidOperationException(
                            "Leitura sem argumentos exige metodo sem parametros: " + requirementId);
                    // Exceptions thrown by the invoked member come back wrapped in
                    // TargetInvocationException.
                    return method.Invoke(method.IsStatic ? null : instance, null);
                case PropertyInfo property:
                    // Non-public getters count here, unlike RealmAccess, which takes public
                    // getters only.
                    var getter = property.GetGetMethod(true)
                        ?? throw new MissingMethodException(requirementId + ": sem getter");
                    if (!getter.IsStatic && instance == null)
                        throw new InvalidOperationException("Alvo de instancia sem hospedeiro: " + requirementId);
                    return property.GetValue(getter.IsStatic ? null : instance);
                case FieldInfo field:
                    if (!field.IsStatic && instance == null)
                        throw new InvalidOperationException("Alvo de instancia sem hospedeiro: " + requirementId);
                    return field.GetValue(field.IsStatic ? null : instance);
                default:
                    throw new InvalidOperationException("Requisito sem membro: " + requirementId);
            }
        }

        /// <summary>
        /// Reads with no instance, so it works only for static members; for example,
        /// ui.factory.instance reads the static GUIManager.instance.
        /// </summary>
        internal static object Static(string requirementId) => Read(requirementId);
    }
}

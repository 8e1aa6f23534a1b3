/*
 * Reads one public property of a game type by name, looking the type and property up again on
 * every call and checking the instance before reading.
 */
using System;
using System.Reflection;

namespace Obberix.RealmApi
{
    /// <summary>Acesso leitura-only por nome de tipo/membro, sem cache de PropertyInfo.</summary>
    public static class RealmAccess
    {
        public static object ReadProperty(Assembly assembly, string typeName, string propertyName,
            object instance = null)
        {
            var type = assembly.GetType(typeName, false, false) ?? throw new MissingMemberException(typeName);
            var property = type.GetProperty(propertyName, BindingFlags.Public | BindingFlags.Static |
                BindingFlags.Instance | BindingFlags.DeclaredOnly) ?? throw new MissingMemberException(typeName, propertyName);
            // Only a public getter is accepted, so a property with a private getter fails here,
            // before the indexer check.
            var getter = property.GetGetMethod() ?? throw new MissingMethodException(typeName, propertyName);
            if (property.GetIndexParameters().Length != 0) throw new ArgumentException("Indexer não suportado");
            // An instance property needs a non-null instance of the type or a subtype; for a
            // static property the instance is ignored.
            if (!getter.IsStatic && (instance == null || !type.IsInstanceOfType(instance)))
                throw new ArgumentException("Instância incompatível");
            return property.GetValue(getter.IsStatic ? null : instance);
        }
    }
}

/*
 * Lists the UI member kinds: host, method, property or field.
 */
namespace Obberix.RealmApi;

public enum UiMemberKind {
    Host,
    Method,
    Property,
    Field,
}

/*
 * Public facade for action-bar buttons identified by name; each method forwards its arguments
 * unchanged to UiOperations.
 */
using System;
using UnityEngine;

namespace Obberix.RealmApi.UI {
    public static class ActionBarUI {
        public static void AddButton(string name, Sprite icon, Action onClick) => UiOperations.ActionBarAdd(name, icon, onClick);
        public static void RemoveButton(string name) => UiOperations.ActionBarRemove(name);
        public static void UpdateIcon(string name, Sprite newIcon) => UiOperations.ActionBarUpdateIcon(name, newIcon);
    }
}

/*
 * Public facade for menu tabs by name; both calls forward to UiOperations, and onClose defaults to
 * null.
 */
using System;
using UnityEngine;

namespace Obberix.RealmApi.UI {
    public static class MenuUI {
        public static void AddTab(string tabName, Action<GameObject> onOpen, Action onClose = null) => UiOperations.MenuAdd(tabName, onOpen, onClose);
        public static void RemoveTab(string tabName) => UiOperations.MenuRemove(tabName);
    }
}

/*
 * Shows and hides a tooltip through UiOperations, and also activates the host's GameObject when
 * showing.
 */
using System;
using UnityEngine;

namespace Obberix.RealmApi.UI {
    public static class TooltipHelper {
        public static void ShowTooltip(string title, string description, Sprite icon = null) {
            // The as-cast gives null for a non-Component host, which the next line turns into an
            // exception before any activation.
            var tooltip = UiOperations.TooltipShow(title, description, icon) as Component;
            if (tooltip is null) throw new InvalidOperationException("Hospedeiro do tooltip nao e um Component do Unity");
            tooltip.gameObject.SetActive(true);
        }

        public static void HideTooltip() => UiOperations.TooltipHide();
    }
}

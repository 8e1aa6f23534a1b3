/*
 * Null-checked helpers for cloning, placing, labelling and tearing down Unity UI objects; missing
 * arguments, children or components raise exceptions instead of returning null. Most methods first
 * call UiFamily.Require for the factory family, and FindChild passes main: false. A clone whose
 * template has no parent is placed under the transform of the host from UiOperations.FactoryHost.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Obberix.RealmApi.UI {
    public static class UIFactory {
        const string Family = UiRequirements.FamilyFactory;

        // (template, name?) instantiates under the template's own parent;
        // (template, parent, name?) overrides that parent.
        public static GameObject Clone(GameObject template, string name = null) {
            if (template == null) throw new ArgumentNullException(nameof(template));
            Transform parent = template.transform.parent;
            // UiRoot is evaluated here, before the other overload runs its UiFamily.Require call.
            return Clone(template, parent != null ? parent : UiRoot(), name);
        }

        public static GameObject Clone(GameObject template, Transform parent, string name = null) {
            UiFamily.Require(Family);
            if (template == null) throw new ArgumentNullException(nameof(template));
            if (parent == null) throw new ArgumentNullException(nameof(parent));
            // With false, the clone keeps the template's local position, rotation and scale
            // relative to the new parent instead of its world placement.
            var clone = UnityEngine.Object.Instantiate(template, parent, false);
            // With a null or empty name, the clone keeps Unity's default name with "(Clone)"
            // appended.
            if (!string.IsNullOrEmpty(name)) clone.name = name;
            return clone;
        }

        public static Component CloneComponent(Component template, string name = null) {
            UiFamily.Require(Family);
            if (template == null) throw new ArgumentNullException(nameof(template));
            // Instantiating a Component copies its whole GameObject, with no parent, and returns
            // the matching component on that copy.
            var clone = UnityEngine.Object.Instantiate(template);
            if (!string.IsNullOrEmpty(name)) clone.gameObject.name = name;
            return clone;
        }

        public static void CopyRectLayout(RectTransform source, RectTransform target, Vector2 positionOffset = default) {
            UiFamily.Require(Family);
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (target == null) throw new ArgumentNullException(nameof(target));
            // Anchors, pivot and size are copied first so the position is read in the same anchor
            // frame; for example, a source at (10,20) with offset (5,0) puts the target at
            // (15,20).
            target.anchorMin = source.anchorMin;
            target.anchorMax = source.anchorMax;
            target.pivot = source.pivot;
            target.sizeDelta = source.sizeDelta;
            target.anchoredPosition = source.anchoredPosition + positionOffset;
        }

        public static Transform FindChild(Transform parent, string name) {
            UiFamily.Require(Family, main: false);
            if (parent == null) throw new ArgumentNullException(nameof(parent));
            if (string.IsNullOrWhiteSpace(name)) throw new ArgumentException("Nome vazio", nameof(name));
            // Transform.Find also accepts slash-separated paths; a missing child becomes an
            // exception instead of null.
            return parent.Find(name) ?? throw new InvalidOperationException("Filho ausente: " + name);
        }

        /// <summary>
        /// AddListener keeps existing listeners, so binding twice makes one click call onClick
        /// twice.
        /// </summary>
        public static void BindClick(GameObject go, UnityEngine.Events.UnityAction onClick) {
            UiFamily.Require(Family);
            if (go == null) throw new ArgumentNullException(nameof(go));
            if (onClick == null) throw new ArgumentNullException(nameof(onClick));
            (go.GetComponent<Button>() ?? throw new MissingComponentException("Button ausente em " + go.name))
                .onClick.AddListener(onClick);
        }

        /// <summary>
        /// Only the legacy UGUI Text component is handled; any other text component counts as
        /// missing.
        /// </summary>
        public static void SetText(GameObject go, string text) {
            UiFamily.Require(Family);
            if (go == null) throw new ArgumentNullException(nameof(go));
            (go.GetComponent<Text>() ?? throw new MissingComponentException("Text (UGUI) ausente em " + go.name)).text = text;
        }

        public static void SetIcon(GameObject go, Sprite icon, string childNameHint = null) {
            UiFamily.Require(Family);
            if (go == null) throw new ArgumentNullException(nameof(go));
            // With a hint, the Image is taken from that child, and FindChild throws if it is
            // absent; otherwise it is taken from go itself.
            var target = string.IsNullOrWhiteSpace(childNameHint) ? go : FindChild(go.transform, childNameHint).gameObject;
            var image = target.GetComponent<Image>() ?? throw new MissingComponentException("Image ausente em " + target.name);
            image.sprite = icon;
            // A null icon disables the Image so it does not draw as a plain colored box; setting a
            // sprite turns it back on.
            image.enabled = icon != null;
        }

        public static void DisableAllText(GameObject go) {
            UiFamily.Require(Family);
            if (go == null) throw new ArgumentNullException(nameof(go));
            // Passing true also reaches inactive children, and go's own Text is included.
            foreach (var text in go.GetComponentsInChildren<Text>(true)) text.enabled = false;
        }

        public static void DisableChildLayouts(GameObject go) {
            UiFamily.Require(Family);
            if (go == null) throw new ArgumentNullException(nameof(go));
            // Disabling every LayoutGroup, inactive ones too, stops them repositioning children,
            // so manually set layouts such as those from CopyRectLayout stay in place.
            foreach (var layout in go.GetComponentsInChildren<LayoutGroup>(true)) layout.enabled = false;
        }

        public static void Destroy(GameObject go) {
            UiFamily.Require(Family);
            if (go == null) throw new ArgumentNullException(nameof(go));
            // Unity removes the object at the end of the current frame, not immediately.
            UnityEngine.Object.Destroy(go);
        }

        // Parent for clones when the template has none.
        static Transform UiRoot() {
            // A host that is not a Component becomes null here and is reported on the next line.
            var host = UiOperations.FactoryHost() as Component;
            if (host is null) throw new InvalidOperationException("Hospedeiro da UI nao e um Component do Unity");
            return host.transform;
        }
    }
}

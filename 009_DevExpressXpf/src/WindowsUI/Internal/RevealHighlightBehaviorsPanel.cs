/*
 * Coordinates all reveal-highlight behaviors under one visual ancestor. `FindOrCreate` reuses the
 * nearest ancestor's attached panel, or else attaches a new one to the topmost ancestor. Behaviors
 * register when loaded or enabled. The first registration hooks preview mouse events on that
 * ancestor, and the last removal unhooks them. Each mouse move builds a `MouseHitInfo` from the
 * registered items, and `CalculateEffects` compares it with the cached one to create or clear
 * effects. Button presses drive the primary behavior's animation, and mouse leave clears
 * everything.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace DevExpress.Xpf.WindowsUI.Internal
{
    internal class RevealHighlightBehaviorsPanel : DependencyObject
    {
        private static readonly DependencyProperty InstanceProperty =
            DependencyProperty.RegisterAttached("Instance", typeof(RevealHighlightBehaviorsPanel), typeof(RevealHighlightBehaviorsPanel));

        private readonly UIElement panelObject;
        private readonly List<RevealHighlightBehavior> items;
        private bool isEnabled;
        static void SetInstance(DependencyObject element, RevealHighlightBehaviorsPanel value)
        {
            element.SetValue(InstanceProperty, value);
        }
        static RevealHighlightBehaviorsPanel GetInstance(DependencyObject element)
        {
            return (RevealHighlightBehaviorsPanel)element.GetValue(InstanceProperty);
        }
        /// <summary>
        /// The walk starts at the parent, so the object itself is never checked. A parent that is
        /// not a `UIElement` ends the walk. The method returns null when the object has no
        /// `UIElement` parent at all.
        /// </summary>
        public static RevealHighlightBehaviorsPanel FindOrCreate(UIElement obj)
        {
            RevealHighlightBehaviorsPanel result;
            UIElement lastParent = null;
            while(obj != null)
            {
                obj = VisualTreeHelper.GetParent(obj) as UIElement;
                if (obj != null)
                {
                    lastParent = obj;
                    result = GetInstance(obj);
                    if (result != null)
                        return result;
                }
            }
            if (lastParent != null)
            {
                var target = lastParent;
                result = new RevealHighlightBehaviorsPanel(target);
                SetInstance(target, result);
                return result;
            }
            return null;
        }
        internal RevealHighlightBehaviorsPanel(UIElement panelObject)
        {
            this.panelObject = panelObject;
            items = new List<RevealHighlightBehavior>();
        }
        public bool IsEnabled { get { return isEnabled; } }
        public List<RevealHighlightBehavior> Items { get { return items; } }
        public MouseHitInfo CachedHitInfo { get; set; }
        /// <summary>
        /// Four cases. Both null means nothing to do. A first hit creates effects and caches the
        /// hit info. A null hit clears the cached effects. A changed hit clears every previously
        /// affected behavior, then recreates effects for the new ones and clears any whose
        /// `CreateEffect` returns false. An equal hit leaves everything as it is.
        /// </summary>
        public void CalculateEffects(MouseHitInfo hitInfo)
        {
            if (CachedHitInfo == null && hitInfo == null)
                return;
            if (CachedHitInfo == null)
            {
                CachedHitInfo = hitInfo;
                foreach (var behavior in hitInfo.Behaviors)
                    behavior.CreateEffect(hitInfo.AbsolutePosition, behavior == hitInfo.PrimaryBehavior);
            }
            else if (hitInfo == null)
            {
                ClearEffectCore();
                CachedHitInfo = null;
            }
            else if (!IsEquals(hitInfo, CachedHitInfo))
            {
                ClearEffectCore();
                foreach (var behavior in hitInfo.Behaviors)
                {
                    if (!behavior.CreateEffect(hitInfo.AbsolutePosition, behavior == hitInfo.PrimaryBehavior))
                        behavior.ClearEffect();
                }
                CachedHitInfo = hitInfo;
            }
        }
        public void OnLoadedAssociatedObject(RevealHighlightBehavior behavior)
        {
            RegisterItem(behavior);
        }
        public void OnUnloadedAssociatedObject(RevealHighlightBehavior behavior)
        {
            // This stops the animation of the cached primary behavior, which may be a different
            // behavior from the one being unloaded.
            StopAnimation();
            UnregisterItem(behavior);
        }
        /// <summary>
        /// The `Contains` checks keep repeated mode changes from adding duplicates or removing a
        /// behavior that was never registered.
        /// </summary>
        public void OnModeChanged(RevealHighlightBehavior behavior)
        {
            if (behavior.Mode != RevealHighlightEffectMode.Disabled)
            {
                if (!items.Contains(behavior))
                    RegisterItem(behavior);
            }
            else
                if (items.Contains(behavior))
                UnregisterItem(behavior);
        }

        private void CalculateEffects()
        {
            CalculateEffects(CreateHitInfo());
        }
        private void CreateAnimation()
        {
            if (CachedHitInfo != null && CachedHitInfo.PrimaryBehavior != null)
                CachedHitInfo.PrimaryBehavior.CreateAnimation();
        }
        private void CompleteAnimation()
        {
            if (CachedHitInfo != null && CachedHitInfo.PrimaryBehavior != null)
                CachedHitInfo.PrimaryBehavior.CompleteAnimation();
        }
        private void StopAnimation()
        {
            if (CachedHitInfo != null && CachedHitInfo.PrimaryBehavior != null)
                CachedHitInfo.PrimaryBehavior.StopAnimation();
        }
        private void ClearEffects()
        {
            if (CachedHitInfo != null)
            {
                ClearEffectCore();
                CachedHitInfo = null;
            }
        }
        /// <summary>
        /// `isEnabled` ensures the four mouse handlers are attached only once, however many items
        /// register.
        /// </summary>
        private void RegisterItem(RevealHighlightBehavior item)
        {
            items.Add(item);
            if (!isEnabled)
            {
                isEnabled = true;
                panelObject.PreviewMouseMove += OnMouseMove;
                panelObject.PreviewMouseLeftButtonDown += OnMouseLeftButtonDown;
                panelObject.MouseLeave += OnMouseLeave;
                panelObject.PreviewMouseUp += OnMouseUp;
            }
        }
        /// <summary>
        /// Removes one occurrence. The handlers are detached only when the list becomes empty.
        /// </summary>
        private void UnregisterItem(RevealHighlightBehavior item)
        {
            items.Remove(item);
            if (isEnabled && items.Count == 0)
            {
                isEnabled = false;
                panelObject.PreviewMouseMove -= OnMouseMove;
                panelObject.PreviewMouseLeftButtonDown -= OnMouseLeftButtonDown;
                panelObject.MouseLeave -= OnMouseLeave;
                panelObject.PreviewMouseUp -= OnMouseUp;
            }
        }
        /// <summary>
        /// Requires a non-null `CachedHitInfo`; every caller checks this or has just confirmed it.
        /// </summary>
        private void ClearEffectCore()
        {
            foreach (var behavior in CachedHitInfo.Behaviors)
                behavior.ClearEffect();
        }
        private MouseHitInfo CreateHitInfo()
        {
            return MouseHitInfo.Create(panelObject, items);
        }
        /// <summary>
        /// Equal means the same absolute position and the same associated elements in the same
        /// order. The primary behavior is not compared.
        /// </summary>
        private bool IsEquals(MouseHitInfo left, MouseHitInfo right)
        {
            if (left.AbsolutePosition != right.AbsolutePosition)
                return false;
            var count = left.Behaviors.Count;
            if (count != right.Behaviors.Count)
                return false;
            for (int i = 0; i < count; i++)
                if (left.Behaviors[i].AssociatedObject != right.Behaviors[i].AssociatedObject)
                    return false;
            return true;
        }
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            CalculateEffects();
        }
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            ClearEffects();
        }
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CreateAnimation();
        }
        private void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            CompleteAnimation();
        }
    }
}

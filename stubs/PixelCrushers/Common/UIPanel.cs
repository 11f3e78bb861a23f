// Stand-in for Pixel Crushers Common's UIPanel and PanelState (PixelCrushers): a panel that opens, closes and keeps the UI focus.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PixelCrushers
{
    /// <summary>
    /// Pixel Crushers' PanelState also has an Opening state, but in this stub Open() sets Open at
    /// once and plays no show animation.
    /// </summary>
    public enum PanelState { Uninitialized, Open, Closing, Closed }

    public class UIPanel : MonoBehaviour
    {
        public GameObject firstSelected;
        protected GameObject m_lastSelected;
        private PanelState m_panelState = PanelState.Uninitialized;

        // Open panels, most recently opened last: the last one holds the focus.
        private static readonly List<UIPanel> panelStack = new List<UIPanel>();

        public PanelState panelState { get { return m_panelState; } set { m_panelState = value; } }

        protected EventSystem eventSystem { get { return EventSystem.current; } }

        // A panel that is active when the scene starts counts as open.
        protected virtual void Start()
        {
            if (m_panelState == PanelState.Uninitialized)
                m_panelState = gameObject.activeInHierarchy ? PanelState.Open : PanelState.Closed;
            if (m_panelState == PanelState.Open) PushToTop();
        }

        protected virtual void OnEnable()
        {
            if (m_panelState == PanelState.Open) PushToTop();
        }

        protected virtual void OnDisable()
        {
            panelStack.Remove(this);
        }

        public virtual void Open()
        {
            if (!gameObject.activeSelf) gameObject.SetActive(true);
            m_panelState = PanelState.Open;
            PushToTop();
            GameObject target = m_lastSelected != null && m_lastSelected.activeInHierarchy ? m_lastSelected : firstSelected;
            SetFocus(target);
        }

        // The panel plays its hide animation, then deactivates.
        public virtual void Close()
        {
            EventSystem es = eventSystem;
            if (es != null && es.currentSelectedGameObject != null)
                for (Transform t = es.currentSelectedGameObject.transform; t != null; t = t.parent)
                    if (t == transform) { m_lastSelected = es.currentSelectedGameObject; break; }
            m_panelState = PanelState.Closing;
            panelStack.Remove(this);
            if (gameObject.activeInHierarchy) StartCoroutine(HideAfterAnimation());
            else m_panelState = PanelState.Closed;
            RefocusTop();
        }

        private System.Collections.IEnumerator HideAfterAnimation()
        {
            // No hide animation plays in this stub; the panel simply stays active for HideDuration
            // of unscaled time, whereas Pixel Crushers' UIPanel waits for its Animator's hide
            // animation.
            yield return new WaitForSecondsRealtime(HideDuration);
            if (m_panelState != PanelState.Closing) yield break;
            m_panelState = PanelState.Closed;
            gameObject.SetActive(false);
        }

        private const float HideDuration = 0.25f;

        public void SetFocus(GameObject selectable)
        {
            if (selectable == null) return;
            m_lastSelected = selectable;
            EventSystem es = eventSystem;
            if (es != null && es.currentSelectedGameObject != selectable && !es.alreadySelecting) es.SetSelectedGameObject(selectable);
        }

        private void PushToTop()
        {
            panelStack.Remove(this);
            panelStack.Add(this);
        }

        // After a panel closes, the panel below it gets its selection back.
        private static void RefocusTop()
        {
            panelStack.RemoveAll(p => p == null);
            if (panelStack.Count == 0) return;
            UIPanel top = panelStack[panelStack.Count - 1];
            GameObject target = top.m_lastSelected != null && top.m_lastSelected.activeInHierarchy ? top.m_lastSelected : top.firstSelected;
            top.SetFocus(target);
        }
    }
}

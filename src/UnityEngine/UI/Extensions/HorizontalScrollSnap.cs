/*
 * Pages laid out side by side, pageWidth apart, inside content; one page is centred at a time.
 * New pages are copies of detailView. GoToScreen centres a page and raises onPageChanged with its
 * index, the event that the stage list's preview listens to.
 */
using System;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    public class HorizontalScrollSnap : MonoBehaviour
    {
        [Serializable]
        public class PageChangedEvent : UnityEvent<int> { }

        public GameObject detailView;
        public Transform content;
        public float pageWidth = 600;
        public PageChangedEvent onPageChanged = new PageChangedEvent();

        public int CurrentPage { get; private set; }

        Transform Content
        {
            get
            {
                if (content == null)
                {
                    content = new GameObject("Content").transform;
                    content.SetParent(transform, false);
                }
                return content;
            }
        }

        public GameObject GetDetailView()
        {
            var view = Instantiate(detailView);
            view.SetActive(true);
            return view;
        }

        public T GetUIView<T>(GameObject view) where T : Component
        {
            return view.GetComponent<T>();
        }

        public void AddChild(GameObject child)
        {
            child.transform.SetParent(Content, false);
            UpdateLayout();
        }

        // Detaches every page and hands them back; the caller destroys them.
        public void RemoveAllChildren(out GameObject[] children)
        {
            var c = Content;
            children = new GameObject[c.childCount];
            for (var i = 0; i < children.Length; i++)
                children[i] = c.GetChild(i).gameObject;
            foreach (var child in children)
                child.transform.SetParent(null, false);
            CurrentPage = 0;
            UpdateLayout();
        }

        public void UpdateLayout()
        {
            var c = Content;
            for (var i = 0; i < c.childCount; i++)
                c.GetChild(i).localPosition = new Vector3(i * pageWidth, 0);
            c.localPosition = new Vector3(-CurrentPage * pageWidth, 0);
        }

        public void GoToScreen(int page)
        {
            CurrentPage = Mathf.Clamp(page, 0, Mathf.Max(Content.childCount - 1, 0));
            UpdateLayout();
            onPageChanged.Invoke(CurrentPage);
        }

        public void NextScreen()
        {
            GoToScreen(CurrentPage + 1);
        }

        public void PreviousScreen()
        {
            GoToScreen(CurrentPage - 1);
        }

        public T GetCurrentView<T>() where T : Component
        {
            var c = Content;
            return CurrentPage < c.childCount ? c.GetChild(CurrentPage).GetComponent<T>() : null;
        }
    }
}

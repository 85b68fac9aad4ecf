// The game's toast (GameUIManager.Toast): one message line with a loading mark, hidden again after a time.
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace VIEW
{
    public class ToastView : MonoBehaviour
    {
        public Text message;
        public GameObject loading;
        public float timeAutoHide = 2f;

        private bool isLoading;
        private int showCount;

        // Shown until Hide or until timeOut seconds (unscaled) have passed.
        public void ShowLoading(string mes, float timeOut)
        {
            Show(mes, true, timeOut);
        }

        public void ShowNotice(string mes)
        {
            Show(mes, false, timeAutoHide);
        }

        public void ShowError(string mes)
        {
            Show(mes, false, timeAutoHide);
        }

        public void ShowWaring(string mes)
        {
            Show(mes, false, timeAutoHide);
        }

        public void ShowUnlock(string mes)
        {
            Show(mes, false, timeAutoHide);
        }

        public void Hide()
        {
            Hide(false);
        }

        // force: hides any toast now; otherwise only a loading toast is hidden and a message keeps its time.
        public void Hide(bool force)
        {
            if (force || isLoading)
                Close();
        }

        void Show(string mes, bool isLoading, float seconds)
        {
            this.isLoading = isLoading;
            message.text = mes;
            if (loading != null)
                loading.SetActive(isLoading);
            gameObject.SetActive(true);
            var id = ++showCount;
            DOVirtual.DelayedCall(seconds, () =>
            {
                if (id == showCount)
                    Close();
            }, true);
        }

        void Close()
        {
            showCount++;
            isLoading = false;
            gameObject.SetActive(false);
        }
    }
}

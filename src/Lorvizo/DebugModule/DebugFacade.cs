using System;
using UnityEngine;
using UnityEngine.UI;

namespace Lorvizo.DebugModule
{
    /// <summary>
    /// The debug overlay: the frame counter, and a button that runs the game's own CustomAction.
    /// </summary>
    public static class DebugFacade
    {
        public static Action CustomAction;

        private static GameObject overlay;

        /// <summary>
        /// Turns the overlay on; later calls do nothing more.
        /// </summary>
        public static void Init()
        {
            if (overlay != null)
                return;

            overlay = new GameObject("DebugOverlay");
            UnityEngine.Object.DontDestroyOnLoad(overlay);
            overlay.AddComponent<HUDFPS>();

            var custom = new GameObject("CustomAction");
            custom.transform.SetParent(overlay.transform);
            custom.AddComponent<Button>().onClick.AddListener(() =>
            {
                if (CustomAction != null)
                    CustomAction();
            });
        }
    }
}

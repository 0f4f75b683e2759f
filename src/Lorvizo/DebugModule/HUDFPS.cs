/*
 * Creates a child Text in Awake. Each frame it adds one frame and the unscaled frame time, which
 * ignores Time.timeScale. Once updateInterval has passed, it shows frames divided by elapsed
 * seconds and starts both counts again.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Lorvizo.DebugModule
{
    /// <summary>
    /// Counts frames over unscaled time and shows the frames per second on its own label.
    /// </summary>
    public class HUDFPS : MonoBehaviour
    {
        public float updateInterval = 0.5f;
        public float fps;

        private Text label;
        private float elapsed;
        private int frames;

        void Awake()
        {
            var go = new GameObject("FPS");
            go.transform.SetParent(transform);
            label = go.AddComponent<Text>();
        }

        void Update()
        {
            frames++;
            elapsed += Time.unscaledDeltaTime;
            if (elapsed >= updateInterval)
            {
                // For example, 31 frames over 0.52 s shows "59.6 FPS".
                fps = frames / elapsed;
                label.text = fps.ToString("F1") + " FPS";
                frames = 0;
                elapsed = 0;
            }
        }

        void OnDestroy()
        {
            if (label != null)
                Destroy(label.gameObject);
        }
    }
}

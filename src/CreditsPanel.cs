/*
 * Shows a credits panel, created from a resource on first access, that waits one second and then
 * scrolls from value 1 to 0 over about twenty seconds unless a touch or click stops it. Ten calls
 * to PressCheat turn on a debug module and hide the panel.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CreditsPanel : MonoBehaviour
{
    static CreditsPanel _instance = null;
    public Scrollbar Scroll;
    public float t = 0;
    public static CreditsPanel instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = (Instantiate(Resources.Load("CreditsPanel")) as GameObject).GetComponent<CreditsPanel>();
            }

            return _instance;
        }
    }
    public void Show()
    {
        t = 0;
        gameObject.SetActive(true);

        Scroll.value = 1;
        StartCoroutine(ScrollMove());
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    int cheatCounter;
    public void PressCheat()
    {
        // Only the tenth call triggers; later calls pass ten and never match again.
        if (++cheatCounter == 10)
        {
            Lorvizo.DebugModule.DebugFacade.Init();
            Lorvizo.DebugModule.DebugFacade.CustomAction = MCCheats.CreateCheats;
            Hide();
        }
    }

    public IEnumerator ScrollMove()
    {
        // One-second pause before scrolling starts.
        while (t < 1)
        {
            t += Time.deltaTime;
            yield return null;
        }
        t = 0;
        while (t < 1)
        {
            // With the 0.05 factor, t reaches 1 after about 20 seconds.
            t += Time.deltaTime * 0.05f;
            Scroll.value = Mathf.Lerp(1, 0, t);

            if (Input.touches.Length > 0 || Input.GetMouseButtonDown(0))
            {
                // Ends the loop, leaving the scrollbar where it stopped.
                t = 1;
            }
            yield return null;
        }
    }
}

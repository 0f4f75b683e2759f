using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MenuButtonsMove : MonoBehaviour
{
    public ScrollRect scrollRect;

    
        //UI elements to slide around.
	public List<RectTransform> buttonRects = new List<RectTransform>();
    /// <summary>
    /// Multiplier on the scroll delta: 1 moves the buttons as far as the content, in the opposite
    /// direction.
    /// </summary>
    [Range(0.1f, 10.0f)]
	public float range = 1f;

	private Vector2 prevScrollPos;
    //Initialize this script.
    private void OnEnable()
    {
        prevScrollPos = scrollRect.content.anchoredPosition;
        //Add a listener to the ScrollRect.
		scrollRect.onValueChanged.AddListener(OnScroll);
    }
    //Dispose of this script when disabled.
    private void OnDisable()
    {
        scrollRect.onValueChanged.RemoveListener(OnScroll);
    }
    //This function is called when the user scrolls and the ScrollRect calls it.
    private void OnScroll(Vector2 d)
    {
		// Delta is old minus new, so if the content moves up by 10, the buttons move down by 10 ×
		// range.
		var delta = (prevScrollPos - scrollRect.content.anchoredPosition);
       
		buttonRects.ForEach((r) => r.anchoredPosition += delta * range);

		// Storing the position after each move keeps the movement incremental, so each change is
		// applied only once.
		prevScrollPos = scrollRect.content.anchoredPosition;
    }
}

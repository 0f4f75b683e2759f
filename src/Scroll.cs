/*
 * Each frame, maps the content's vertical offset onto a clamped 0–1 scrollbar value. For example,
 * with start y 0, height 500 and y 250, 250 / -500 / -1 gives 0.5.
 */
using UnityEngine;
using UnityEngine.UI;

public class Scroll : MonoBehaviour {

	public Scrollbar scrollbar;
	public RectTransform rectTransform;
	public RectTransform maskReskTransform;

	private Vector2 startpos;
	private float lastLine;
	private Vector3 lastRect;
	void Start()
	{
		startpos = rectTransform.localPosition;
		scrollbar.value = 0f;
	}

	void Update()
	{

		Debug.Log (rectTransform.localPosition.y / (startpos.y - rectTransform.rect.height) / -1);

		scrollbar.value = Mathf.Clamp(rectTransform.localPosition.y / (startpos.y - rectTransform.rect.height) / -1, 0, 1);
	}
}

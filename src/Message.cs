/*
 * Animates one on-screen message. Init records the starting text, colour, outline colour and
 * position, then hides the message. Show restores those values, plays the opening animation and,
 * after its length, marks the message shown and can hide it. Change swaps the text while the
 * message is visible, and Hide plays the closing animation with an alpha fade, waiting if the
 * opening has not finished. The isShowed and isHiden flags carry this state between the calls and
 * the coroutines.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

public class Message : MonoBehaviour
{
	Animation anim;
    Animation Anim
	{
		get
		{
			if (anim == null)
			{
				anim = GetComponentInChildren<Animation>();
			}
			return anim;
		}
	}

	Text text;
	Text _Text
	{
		get
		{
            if (text == null)
			{
				text = GetComponentInChildren<Text>();
			}
			return text;
		}
	}

	Outline outline;
	Outline _Outline
	{
		get
		{
			if (outline == null)
			{
				outline = GetComponentInChildren<Outline>();
			}
			return outline;
		}
	}

	string StartText;
	Vector3 StartPos;
	Color StartColor;
	Color StartOutlineColor;

	public bool isShowed;
	public bool isHiden;

	public void Init()
	{
		StartColor = _Text.color;
		StartText = _Text.text;
		StartPos = transform.localPosition;
		if (_Outline != null)
		{
			StartOutlineColor = _Outline.effectColor;
		}
		gameObject.SetActive(false);
	}

	public void Show(bool hideUfterStart = true, Vector2? pos = null, float angle  = 0)
	{
        // The offset in pos is added to the position captured by Init, so Init must run first; z
        // keeps the stored value.
        transform.localPosition = new Vector3(pos.Value.x + StartPos.x, pos.Value.y + StartPos.y, StartPos.z);
        transform.eulerAngles = new Vector3(0, 0, angle);
		_Text.color = StartColor;
		if (_Outline != null)
		{
			_Outline.effectColor = StartOutlineColor;
		}
		
		gameObject.SetActive(true);
		this._Text.text = StartText;
		Anim.Play("StartMessage");
		isShowed = false;
		isHiden = false;
		
		StartCoroutine(WaitUntilAnimationPlay(Anim["StartMessage"].length, () =>
		{
			isShowed = true;
		}));
		if (hideUfterStart)
		{
			StartCoroutine(WaitUntilAnimationPlay(Anim["StartMessage"].length, Hide));
		}
	}

	public void Change(string text, bool asNew = false)
	{
		if (isHiden)
		{
			return;
		}
        if (isShowed)
		{
			Anim.Play("ChangeMessage");
		}
		// Without asNew, every * in the starting text is replaced, so a start text of "+* coins"
		// with text "50" becomes "+50 coins"; with asNew the text is used as given.
		_Text.text = !asNew ? StartText.Replace("*", text) : text;
	}

	public void Hide()
	{
		isHiden = true;
		// If the opening animation is still running, WaitToEnd polls each frame until isShowed is
		// set before it plays the closing animation.
		if (!isShowed)
		{
			StartCoroutine(WaitToEnd());
			return;
		}
		Anim.Play("EndMessage");
		StartCoroutine(Alpha(Anim["EndMessage"].length, true));
		StartCoroutine(WaitUntilAnimationPlay(Anim["EndMessage"].length, 
		() => 
		{
			this.gameObject.SetActive(false);
		}));
	}

	IEnumerator WaitToEnd()
	{
		while (!isShowed)
		{
			yield return null;
		}
		Anim.Play("EndMessage");
		StartCoroutine(Alpha(Anim["EndMessage"].length, true));
		StartCoroutine(WaitUntilAnimationPlay(Anim["EndMessage"].length, 
		() => 
		{
			this.gameObject.SetActive(false);
		}));
	}

	/// <summary>
	/// These are fields, so any Alpha coroutines running at the same time share their values.
	/// </summary>
	float finAlpha, t;
	IEnumerator Alpha(float time, bool toAlpha)
	{
        finAlpha = (toAlpha ? 0 : 1);
        _Text.color = (toAlpha ? new Color(_Text.color.r, _Text.color.g, _Text.color.b, 1) : new Color(_Text.color.r, _Text.color.g, _Text.color.b, 0));
        t = 0;
        while (t <= 1.0f)
        {
            // t grows by the frame's share of time, so with time 0.5 s it passes 1 after about 0.5
            // s and the loop ends; each step lerps the current colour toward the target alpha.
            t += Time.deltaTime / time;
            _Text.color = Color.Lerp(_Text.color, new Color(_Text.color.r, _Text.color.g, _Text.color.b, finAlpha), t);
            if (_Outline != null) { _Outline.effectColor = Color.Lerp(_Outline.effectColor, new Color(_Outline.effectColor.r, _Outline.effectColor.g, _Outline.effectColor.b, finAlpha), t); }
            yield return null;
        }
    }
		

	IEnumerator WaitUntilAnimationPlay(float time, Action a)
	{
		yield return new WaitForSeconds(time);
		if (a != null)
		{
			a();
		}
		yield break;
	}
}

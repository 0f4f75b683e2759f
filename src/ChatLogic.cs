/*
 * While enabled, subscribes to user-message events of MPRoom.LastJoinedRoom and lets pressSmile
 * send an integer to that room. If no room is set on enable, a coroutine checks every frame for
 * about three seconds and subscribes once one appears; otherwise nothing is attached. isSubscribed
 * gates sending and unsubscribing so only an attached handler is removed.
 */
using UnityEngine;
using System.Collections;

using Lorvizo.Multiplayer.Managers;
using System.Collections.Generic;

using UnityEngine.UI;

public class ChatLogic : MonoBehaviour {
	
	private bool  isSubscribed;

	public Dictionary<int, Vector2> diction = new Dictionary<int, Vector2>();

	public void Init(Dictionary<int, Vector2> d) {
		diction = d;
	}
	
	public virtual void OnEnable() {
		if (MPRoom.LastJoinedRoom != null) {
			MPRoom.LastJoinedRoom.OnUserMessageReceived += OnUserMessageReceived;
			isSubscribed = true;
		} else {
			StartCoroutine(TryAddListener());
		}
	}

	private float t;
	
	public IEnumerator TryAddListener() {
		t = 0;
		while(t < 3f) {
			t += Time.deltaTime;
			if (MPRoom.LastJoinedRoom != null) {
				MPRoom.LastJoinedRoom.OnUserMessageReceived += OnUserMessageReceived;
				isSubscribed = true;
				// Pushing t past the 3-second limit ends the loop after this frame's yield.
				t = 4;
			}
			yield return null;
		}
	}

	public void pressSmile(int i) {
		if (MPRoom.LastJoinedRoom != null && isSubscribed) {
			MPRoom.LastJoinedRoom.SendMessage("sdfghjkl", i);
		}
	}

	public virtual void OnUserMessageReceived(bool isMe, int userId, string masage, int smileId) {
		
	}

	public virtual void OnDisable() {
		// The retry coroutine stops too; OnEnable starts it again.
		StopAllCoroutines();
		if (MPRoom.LastJoinedRoom != null && isSubscribed) {
			MPRoom.LastJoinedRoom.OnUserMessageReceived -= OnUserMessageReceived;
			isSubscribed = false;
		}
	}
}

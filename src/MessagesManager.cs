/*
 * Manages pools of on-screen message objects grouped by type, and acts only while the race command
 * is Start. Start activates and initializes every pooled message once. ShowMessage takes the first
 * inactive message of the matching group and places it at an offset that CheckActives derives from
 * how many messages are still counted as active. ChangeMessage and HideMessage act on the active
 * messages of a type.
 */
using UnityEngine;
using System.Collections.Generic;

public class MessagesManager : MonoBehaviour {
	public float Angle;
	public float Delay;

	private float CurrentHeight;

	private bool isInited;

	[SerializeField]
	public List<MessageClass> Messages = new List<MessageClass>();

	public enum Type
	{
		FrontFlip,BackFlip,AirTime,GoodLanding,BadLanding,
	}

	[System.Serializable]
	public class MessageClass
	{
		public Type type;
		[SerializeField]
		public List<Message> Messages;
	}

	private static MessagesManager _instance = null;

	public static MessagesManager instance
	{
		get
		{

			// Resolved lazily: the GameView reference is tried first, then a scene search.
			if(_instance==null)
			{
				_instance = GameView.instance.messagesManager;
				if(_instance==null)
				{
					_instance = FindObjectOfType<MessagesManager>();
				}

			}
			return _instance;
		}
	}

	public void Start()
	{
		for (int i = 0; i < Messages.Count; i++)
		{
			for (int j = 0; j < Messages[i].Messages.Count; j++)
			{
				Messages[i].Messages[j].gameObject.SetActive(true);
				Messages[i].Messages[j].Init();
			}
		}
		this.isInited = true;
	}

	public void ShowMessage(Type t, bool hideAfterStart = true)
	{
		if(RaceEntity.instance.RaceComand != RaceManagerBase.RaceComands.Start)
		{
			return;
		}
		for (int i = 0; i < Messages.Count; i++)
		{
			if(Messages[i].type == t)
			{
				for (int j = 0; j < Messages[i].Messages.Count; j++)
				{
					if(!Messages[i].Messages[j].gameObject.activeSelf)
					{
						// Recomputes the offset before Show so the new message stacks below the
						// others already counted.
						CheckActives();
						Messages[i].Messages[j].Show(hideAfterStart,new Vector2(0f, CurrentHeight), Random.Range(-Angle,Angle));
						break;
					}
				}
				// Only the first group with a matching type is used; HideMessage, by contrast,
				// scans every matching group.
				break;
			}
		}
	}

	public void ChangeMessage(Type t, string text, bool asNew = false)
	{
		if(RaceEntity.instance.RaceComand != RaceManagerBase.RaceComands.Start)
		{
			return;
		}
		for (int i = 0; i < Messages.Count; i++)
		{
			if(Messages[i].type == t)
			{
				for (int j = 0; j < Messages[i].Messages.Count; j++)
				{
					if(Messages[i].Messages[j].gameObject.activeSelf)
					{
						Messages[i].Messages[j].Change(text,asNew);
					}
				}
				break;
			}
		}
	}

	public void HideMessage(Type t)
	{
		if(RaceEntity.instance.RaceComand != RaceManagerBase.RaceComands.Start)
		{
			return;
		}
		for (int i = 0; i < Messages.Count; i++)
		{
			if(Messages[i].type == t)
			{
				for (int j = 0; j < Messages[i].Messages.Count; j++)
				{
					if(Messages[i].Messages[j].gameObject.activeSelf)
					{
						Messages[i].Messages[j].Hide();
					}
				}
			}
		}
	}

	public void CheckActives()
	{
		int aCounter = 0;

		for (int i = 0; i < Messages.Count; i++)
		{
			for (int j = 0; j < Messages[i].Messages.Count; j++)
			{
				if(Messages[i].Messages[j].gameObject.activeSelf)
				{
					// An active message is counted unless both isHiden and isShowed are true.
					if(!Messages[i].Messages[j].isHiden || !Messages[i].Messages[j].isShowed)
					{
						aCounter++;
					}
				}
			}
		}

		// For example, Delay 30 with two counted messages gives CurrentHeight -60.
		CurrentHeight = Delay * aCounter * -1f;
	}

	void OnDisable()
	{
		// Clearing the cache makes the next access resolve the instance again.
		_instance = null;
	}
}

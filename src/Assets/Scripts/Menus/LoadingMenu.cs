/*
 * Shows a loading screen that cycles a random hint every five seconds until the game-start
 * notification arrives. On that notification it stops the hints, waits half a second, starts the
 * next music track and dismisses the menu. Awake removes, once, every hint whose
 * disallowedPlatforms list contains the running platform.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class Hint
{
	public string text;
	public List<RuntimePlatform> disallowedPlatforms;
}

public class LoadingMenu : Menu, IEventListener
{
	public UnityEngine.UI.Text hintLabel;
	public List<Hint> hints;

	protected override void Awake()
	{
		base.Awake();
		for(int i = 0; i < hints.Count; ++i)
		{
			if(hints[i].disallowedPlatforms.Contains(Application.platform))
			{
				Debug.Log("Removing inapropriate hint: " + hints[i].text);
				hints.RemoveAt(i);
				// Steps back so the element that shifted into slot i is checked too.
				--i;
			}
		}
	}

	protected void OnEnable()
	{
		StatusPanel.newsEnabled = false;
		NotificationCenter.AddListener(this, Notification.GAME_START);
		// Started by name, so EndLoading can stop it with StopCoroutine("ShowHints").
		StartCoroutine("ShowHints");
	}
	
	protected void OnDisable()
	{
		StatusPanel.newsEnabled = true;
		NotificationCenter.RemoveListener(this);
	}
	
	private IEnumerator ShowHints()
	{
		while(true)
		{
			hintLabel.text = hints[UnityEngine.Random.Range(0, hints.Count)].text.ToUpper();
			yield return new WaitForSeconds(5);
		}
	}
	
	public void Notify(Notification n, object data)
	{
		if(n == Notification.GAME_START)
		{
			// Unsubscribes first, so a repeated notification cannot start EndLoading twice.
			NotificationCenter.RemoveListener(this);
			StartCoroutine(EndLoading());
		}
	}
	
	private IEnumerator EndLoading()
	{
		StopCoroutine("ShowHints");
		
		yield return new WaitForSeconds(.5f);
		SoundManager.PlayNextTrack();
		MenuController.Dismiss();
	}
}

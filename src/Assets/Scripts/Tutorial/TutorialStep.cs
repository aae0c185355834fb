/*
 * Serializable, inspector-editable data for one tutorial step: a completion notification with a
 * trigger count, UI flags, and voice-over and text pairs.
 */
using UnityEngine;
using System;

[Serializable]
public class TutorialStep {
	public bool skippable = false;
	
	public Notification completionTrigger = Notification.NONE;
	public int triggerCountToComplete = 1;
	
	public bool hidesDoneButton = true;
	public bool allowsCombatTimer = false;
	
	public bool bringsUIToFront = false;
	
	public AudioClip voiceOver;
	[TextArea(3,10)]
	public string text;
	
	public AudioClip standaloneVoiceOver;
	[TextArea(3,5)]
	public string standaloneText;
}

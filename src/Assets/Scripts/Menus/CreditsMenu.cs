/*
 * Scrolls the credits panel back to its top each time the menu is enabled.
 */
using UnityEngine;

public class CreditsMenu : Menu
{
	public UnityEngine.UI.ScrollRect scrollPanel;
	
	protected virtual void OnEnable()
	{
		scrollPanel.verticalNormalizedPosition = 1.0f;
	}
}

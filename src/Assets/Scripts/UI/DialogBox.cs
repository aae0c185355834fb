/*
 * Builds a dialog from a prefab chosen by button count, parents it under the first InGameUI or
 * MenuCanvas canvas, labels its buttons, and forwards clicks to the caller's handler through
 * Click. Awake makes the background transparent at once, and OnEnable then fades it in over 0.3
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[RequireComponent(typeof (Image))]
public class DialogBox : MonoBehaviour
{
	public List<Button> buttons = new List<Button>();
	public Text title;
	public Text text;
	public Text buttonText;
	public Image background;
	public Button btClose;

	public delegate void DialogClickHandler (DialogBox dialogBox, Button buttonClicked);

	public event DialogClickHandler Click;
	public event System.Action onClosed;

	private InGameUI inGameUI;

	public static DialogBox ShowDialog(string[] buttons, string title, DialogClickHandler handler, Color titleColor,  string text = null)
	{
		DialogBox theDialogBox = null;

		// One label picks the single-button prefab and two labels pick the confirm prefab; labels
		// are applied to the buttons in the same order.
		if(buttons.Length == 1)
			theDialogBox = Resources.Load<DialogBox>("UI/DialogBox");
		if(buttons.Length == 2)
			theDialogBox = Resources.Load<DialogBox>("UI/ConfirmDialog");

		theDialogBox = Instantiate(theDialogBox);


		theDialogBox.title.text = title;
		theDialogBox.title.color = titleColor;
		theDialogBox.text.text = text;

		theDialogBox.Click += handler;

		// Set the button labels
		for(int b=0; b<buttons.Length; b++)
		theDialogBox.buttons[b].GetComponentInChildren<Text>().text = buttons[b];

		return theDialogBox;
	}

	protected virtual void Awake()
	{
		// The most recently awakened dialog is the one that the static Hide deactivates.
		instance = this;

		background.CrossFadeAlpha(0, 0, true);

		// Enumerate the buttons and set up their event handlers
		transform.SetParent(FindTopCanvas(), false);
		// Copies the loop variable so each listener captures its own button.
		foreach(Button b in buttons) { Button csharpFix = b;
			b.onClick.AddListener(() => { DidClickButton(csharpFix); } );
		}
		

		if(btClose != null) {
			btClose.onClick.AddListener(
				() => { if(onClosed != null) onClosed(); }
			);
		}
	}

	protected virtual void OnEnable()
	{
		background.CrossFadeAlpha(1, 0.3f, true);
	}

	protected virtual void OnDisable()
	{
		background.CrossFadeAlpha(0, 0.0f, true);
	}

	private static DialogBox instance;

	public static void Hide()
	{
		instance.gameObject.SetActive(false);
	}

	public virtual void Dismiss()
	{
		Destroy(gameObject);
	}

	protected virtual void DidClickButton(Button b)
	{
		// Reverses the BringToFront done when this dialog was parented under InGameUI, before the
		// click handler runs.
		if(inGameUI)
		inGameUI.SendToBack();
		if (Click != null)
			Click(this, b);
	}

	protected virtual void OnDestroy()
	{
		Click = null;
	}

	private Transform FindTopCanvas()
	{
		Canvas[] canvases = GameObject.FindObjectsOfType<Canvas>();

		// Takes the first canvas, in FindObjectsOfType order, named InGameUI or MenuCanvas; if
		// there is neither, null is returned and SetParent leaves the dialog at the scene root.
		foreach(Canvas c in canvases)
		{
			if(c.name == "InGameUI")
			{
				inGameUI = c.GetComponent<InGameUI>();
				inGameUI.BringToFront();
				return c.transform;
			}
			if(c.name == "MenuCanvas")
			{
				return c.transform;
			}
		}

		return null;
	}
}

using UnityEngine;
using UnityEngine.UI;

using System.Text.RegularExpressions; // We use use regex to filter out punctuation and pontentially other unwanted characters entered in the name field (it will be forced alphanumeric)

public class GameNameDialog : DialogBox {
    public InputField nameInput;

    public int maxChars;

    private Color originalInputImageColor;
    private string originalSubtitle;

    protected override void Awake()
    {
        base.Awake();

        originalInputImageColor = nameInput.image.color;
        // Captured in Awake, before any error message overwrites the subtitle, so OnDisable can
        // restore it.
        originalSubtitle = text.text;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        nameInput.characterLimit = maxChars;
    }

    protected override void OnDisable()
    {
        // Restoring on disable means the dialog never reopens in the red error state.
        nameInput.image.color = originalInputImageColor;
        text.text = originalSubtitle;

        base.OnDisable();
    }

    /// <summary>
    /// Each click performs only one step: truncate, or strip, or validate. An overlong or dirty
    /// name is corrected in the field first and needs another click before it is accepted. Example:
    /// "Bob's Game!" becomes "Bob's Game" and the next click submits it.
    /// </summary>
    protected override void DidClickButton(Button b)
    {
        // Any chars that don't match what is after this will be removed from the string
        string pattern = @"[^\w_' ]"; // \w is alphanumeric + underscore, apostrophes and spaces are allowed too

        // If it's over our name limit we'll cut it off
        if (nameInput.text.Length > maxChars)
        {
            // Truncation takes priority over stripping, so punctuation left after the cut is only
            // removed on the following click.
            nameInput.text = nameInput.text.Substring(0, maxChars);
        }
        // Otherwise we get rid of any unwanted punctuation or characters
        else if (Regex.IsMatch(nameInput.text, pattern, RegexOptions.Multiline | RegexOptions.IgnoreCase))
        {
            nameInput.text = Regex.Replace(nameInput.text, pattern, string.Empty, RegexOptions.Multiline | RegexOptions.IgnoreCase);
        }
        else
        {
            // Make sure we're not blank
            if (nameInput.text == string.Empty)
            {
                text.text = "Your game's name cannot be blank".ToUpper();
                nameInput.image.color = Color.red;
            }
            else if(!Censor.ApproveText(nameInput.text))
            {
                text.text = "That word is improper, try again.".ToUpper();
                nameInput.image.color = Color.red;
            }
            else
            {
                nameInput.image.color = originalInputImageColor;
                text.text = originalSubtitle;
                base.DidClickButton(b);
            }
        }
    }
}

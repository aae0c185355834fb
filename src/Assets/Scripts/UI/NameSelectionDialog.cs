using UnityEngine;
using UnityEngine.UI;

using System.Text.RegularExpressions; // We use use regex to filter out punctuation and pontentially other unwanted characters entered in the name field (it will be forced alphanumeric)

public class NameSelectionDialog : DialogBox {
    public InputField nameInput;
    public Text subTitle;

    public int maxChars;

    private Color originalInputImageColor;
    private string originalSubtitle;

    protected override void Awake()
    {
        base.Awake();

        originalInputImageColor = nameInput.image.color;
        originalSubtitle = subTitle.text;

        // The limit is set once in Awake, so a later change to maxChars takes effect only in the
        // Length check below.
        nameInput.characterLimit = maxChars;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        string localPlayerName = Player.LocalPlayerName;
        // Prefills the stored callsign; null leaves whatever the field already holds.
        if (localPlayerName != null)
            nameInput.text = localPlayerName;
    }

    protected override void OnDisable()
    {
        nameInput.image.color = originalInputImageColor;
        subTitle.text = originalSubtitle;

        base.OnDisable();
    }

    /// <summary>
    /// Each click performs only one step: truncate, or strip, or validate. Unlike game names,
    /// apostrophes are not allowed, so "O'Neil" becomes "ONeil" and needs a second click.
    /// </summary>
    protected override void DidClickButton(Button b)
    {
        // Any chars that don't match what is after this will be removed from the string
        string pattern = @"[^\w_ ]"; // \w is alphanumeric + underscore, the space is there so you can enter LollyPop 3000 as my callsign without having to enter LollyPop_3000

        // If it's over our name limit we'll cut it off
        if (nameInput.text.Length > maxChars)
        {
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
                subTitle.text = "Your Callsign cannot be blank".ToUpper();
                nameInput.image.color = Color.red;
            }
            else if(!Censor.ApproveText(nameInput.text))
            {
                subTitle.text = "That word is improper, try again.".ToUpper();
                nameInput.image.color = Color.red;
            }
            else
            {
                // The callsign is stored only after it passes every check.
                Player.LocalPlayerName = nameInput.text;

                nameInput.image.color = originalInputImageColor;
                subTitle.text = originalSubtitle;
                base.DidClickButton(b);
            }
        }
    }
}

/*
 * Shows the details of one expansion. Assigning Expansion fills the cover art, the upper-case
 * title and the description, and appends a white-tinted count of the cards it contains. It also
 * sets the unlock button to a disabled UNLOCKED or to the price. FixedUpdate keeps the unlock
 * button disabled until ExpansionManager is initialized, then re-enables it for a locked
 * expansion, so Expansion must be assigned before the manager reports that it is initialized.
 */
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;

public class ExpansionDetailDialog : MonoBehaviour {
	public Image expansionCoverArt;
	public Text title;
	public Text description;
	public Button unlockButton;
	public Text unlockButtonText;

	private Expansion expansion;

	public void Close () {
		this.gameObject.SetActive(false);
	}

	void FixedUpdate()
	{
        if(!ExpansionManager.Initialized)
        {
            unlockButton.interactable = false;
        }
        else
        {
            if (!expansion.Unlocked)
                unlockButton.interactable = true;
        }
	}

	public Expansion Expansion
	{
		get { return expansion; }
		set
		{ 
			expansion = value;
			expansionCoverArt.sprite = expansion.coverArt;
			title.text = expansion.title.ToUpper();
			description.text = expansion.description;

			description.text += "\n\n<b>CONTAINS:</b>\n\n";

            description.text += "<color="+Color.white.ToHex()+">"+ContentsString()+"</color>";

            if (expansion.Unlocked)
            {
                unlockButton.interactable = false;
                unlockButtonText.text = "UNLOCKED";
            }
            else
            {
                unlockButton.interactable = true;
    			unlockButtonText.text = expansion.Price;
            }
		}
	}

	private string ContentsString()
	{
		string contentsString = string.Empty;

		// A count is listed only when it is above zero, and it is plural unless it is exactly one.
		// Line breaks go only between entries. For example, 1 division, no items, 3 troops and 5
		// hive cards give the lines "1 DIVISION CARD", "3 TROOP CARDS" and "5 HIVE CARDS".
		if(expansion.divisions.Length > 0) contentsString += expansion.divisions.Length.ToString() + " DIVISION CARD" + (expansion.divisions.Length == 1 ? string.Empty : "S");
		if (expansion.itemCards.Length > 0)
        {
            if (contentsString.Length > 0)
                contentsString += "\n";
            contentsString += expansion.itemCards.Length.ToString() + " ITEM CARD" + (expansion.itemCards.Length == 1 ? string.Empty : "S");
        }
		if (expansion.troopCards.Length > 0)
        {
            if (contentsString.Length > 0)
                contentsString += "\n";
            contentsString += expansion.troopCards.Length.ToString() + " TROOP CARD" + (expansion.troopCards.Length == 1 ? string.Empty : "S");
        }
		// The hive count adds the three hive waves and the three boss waves together.
		int hiveCount = expansion.hiveWave1.Length + expansion.hiveWave2.Length + expansion.hiveWave3.Length +
			expansion.bossesWave1.Length + expansion.bossesWave2.Length + expansion.bossesWave3.Length;
		if (hiveCount > 0)
        {
            if (contentsString.Length > 0)
                contentsString += "\n";
            contentsString += hiveCount.ToString() + " HIVE CARD" + (hiveCount == 1 ? string.Empty : "S");
        }
		return contentsString;
	}
}

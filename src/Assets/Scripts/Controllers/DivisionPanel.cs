/*
 * Shows a division's icon, name, controller name (or "AI") and a ready check mark that is
 * refreshed every physics step. A click on the panel branches three ways. During ability targeting
 * it either selects the division or opens its deck. In solo play it rotates the divisions.
 * Otherwise it toggles an options menu for other human players. That menu can show their hand,
 * toggle mute, or kick them from the master client.
 */
using UnityEngine;
using UnityEngine.UI;
using ExtensionMethods;

// UI element used to display basic information about a division and player
public class DivisionPanel : MonoBehaviour
{
    // Relevant
	public GameObject optionsPanel;
	public Button     btKick;

    // Images
    public Image divisionIcon;
    public Image checkMark;

    // Text
    public Text playerNameLabel;
    public Text divisionNameLabel;
    public Text btMuteLabel;
      
    // Divide and conquer
    protected Division division;

    /// <summary>
    /// The check mark is on only when the division has a controller that reports ready.
    /// </summary>
    void FixedUpdate()
    {
        if (division && division.controller && division.controller.ready)
            checkMark.enabled = true;
        else
            checkMark.enabled = false;
    }
    
    // Link the two together
    public Division Division
    {
        get { return division; }
        set
        {
            // The kick button's visibility is set only here, from whether this client is master at
            // assignment time; OnMasterClientSwitched can turn it on later.
            division       = value;
            divisionIcon.sprite = division.smallArt;
            divisionNameLabel.text   = division.title.ToUpper();

            if (division.controller)
            {
                playerNameLabel.text       = division.controller.name;
                btMuteLabel.text           = division.controller.muted ? "UNMUTE" : "MUTE";
                btKick.gameObject.SetActive(PhotonNetwork.isMasterClient);
            }
            else playerNameLabel.text = "AI";

            if(value.id == CardID.PSYCHOGENICS_LAB)
            {
                divisionNameLabel.resizeTextMinSize = 10;
                divisionNameLabel.resizeTextMaxSize = 13;
            }

			// This is probably bad practice
			base.GetComponent<Button>().onClick.RemoveAllListeners();
      		// Listeners are cleared first so that reassigning a division leaves exactly one click
      		// handler.
      		base.GetComponent<Button>().onClick.AddListener(DidClickPanel);
        }
    }

    // Open the options panel
    void DidClickPanel()
    {
    	// While an ability is targeting, a click picks the division if divisions are valid
    	// targets. Otherwise it opens the division's deck when decks are valid, and in any other
    	// case it does nothing.
    	if(GameController.targetingAbility)
    	{
    		// But first, the panel may be a target
    		if(GameController.targetingAbility.targetTypes.Contains(CardType.DIVISION))
    			GameController.DidSelectDivision(division);
            else if(GameController.targetingAbility.targetContainers.Contains(ContainerType.DECK))
                GameController.instance.ViewCardContainer(division.deck, true);
    	}
    	else
    	{
			if(Game.soloPlay)
			{
				GameController.instance.RotateDivisions(division, 0.75f);
				return;
			}

			// Panels for the local player or an AI division never open the options menu.
			if(division.controller == null || division.controller == Player.localPlayer)
				return;
			
			optionsPanel.gameObject.SetActive(!optionsPanel.activeInHierarchy);
    	} 
    }

    #region Options Panel

    // Open up the remote hand
    public void DidClickHand()
    {
        GameController.ShowHand(division);
        optionsPanel.gameObject.SetActive(false);
    }

    // Mute
    public void DidClickMute()
    {
        division.controller.muted = !division.controller.muted;
        btMuteLabel.text = division.controller.muted ? "UNMUTE" : "MUTE";
        optionsPanel.gameObject.SetActive(false);
    }

    // Kick
	public void DidClickKick()
	{
		// The kick goes through only when this client is master.
		if(PhotonNetwork.isMasterClient)
		{
			division.controller.Kick();
			optionsPanel.gameObject.SetActive(false);
		}
	}
    #endregion
	
	/// <summary>
	///  Called when we take over as new Master Client: re-enable the Kick button!
    /// </summary>
	void OnMasterClientSwitched(PhotonPlayer newMasterClient)
	{
		// Only shows the button when the local player becomes master; it is never hidden here.
		if(newMasterClient == Player.localPlayer.photonPlayer)
			btKick.gameObject.SetActive(true);
	}     
}

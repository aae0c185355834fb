/*
 * One player slot in the lobby. Assigning player switches between two layouts. The occupied layout
 * shows the name, an owner suffix for the master client, the division and the ready label, plus
 * mute and kick buttons on other players' panels. In the empty layout, only the master client sees
 * the slot button. SelectDivision opens the lobby division dialog on the local player's own panel
 * and hands the first pick to Game.SelectDivision. Toggle forwards to whoever listens on Toggled.
 * Both open and player write nameLabel, so whichever is set last decides its text.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyPlayerPanel : MonoBehaviour {
    public Text nameLabel;

    public RectTransform divisionHolder;
    public Text divisionName;
    public Image divisionIcon;

    public Button muteButton;
    public Text muteButtonText;

    public Button reportButton;
    public Button kickButton;
    public Button slotButton;
    public Text slotButtonText;

    public Text readyLabel;

    public Sprite randomSprite;

	public delegate void PlayerPanelHandler(LobbyPlayerPanel panel);
	public event PlayerPanelHandler Toggled;

    protected Player _player;
	protected bool _open;

	public void Toggle()
	{
		if(Toggled != null)
		{
			Toggled(this);
		}
	}

	public virtual void Kick()
	{
        // Kick and Mute need an assigned player. Mute only flips the flag; the button text catches
        // up the next time player is set.
        _player.Kick();
	}

	public void Mute()
	{
		_player.muted = !_player.muted;
	}

	public void SelectDivision()
	{
		// Only the local player's own panel opens the dialog, and a non-master player who is ready
		// cannot change division; the master client can change it at any time.
		if(!_player.IsMe || (!PhotonNetwork.isMasterClient && _player.ready))
			return;

		// A new dialog is created from the Resources prefab on each call, and it is dismissed
		// either after a pick or when it closes.
		DivisionSelectionDialogBox box = Resources.Load<DivisionSelectionDialogBox>("UI/LobbyDivisionDialog");
		box = Object.Instantiate(box) as DivisionSelectionDialogBox;

        box.DivisionSelected += DivisionSelectHandler;
        box.onClosed += () =>
        {
            box.Dismiss();
        };

	}

    protected virtual void DivisionSelectHandler(DivisionSelectionDialogBox box, System.Collections.Generic.List<Division> selectedDivisions)
	{
        // An empty pick list, or a null first entry from the random tile, selects CardID.NONE.
        if (selectedDivisions.Count > 0 && selectedDivisions[0])
            Game.SelectDivision(selectedDivisions[0].id, _player.photonPlayer);
        else
            Game.SelectDivision(CardID.NONE, _player.photonPlayer);

		box.Dismiss();
	}

	public virtual Player player
	{
        get { return _player; }
        set
        {
            _player = value;
            if(_player)
            {
                slotButton.gameObject.SetActive(false);
                divisionHolder.gameObject.SetActive(true);

                Division d = Game.DivisionForPlayer(_player);

                UpdateDivision(d);

                nameLabel.text = _player.name;

                // The ready label never appears for the master client, even when it is ready.
                if (_player.ready && !_player.photonPlayer.isMasterClient)
                {
                    readyLabel.gameObject.SetActive(true);
                }
                else
                {
                    readyLabel.gameObject.SetActive(false);
                }

                if (_player.photonPlayer.isMasterClient)
                {
                    nameLabel.text += " (Owner)";
                }

                if (_player.IsMe)
                {
                    muteButton.gameObject.SetActive(false);
                    reportButton.gameObject.SetActive(false);
                    kickButton.gameObject.SetActive(false);
                }
                else
                {
                    muteButton.gameObject.SetActive(true);

                    if(_player.muted)
                    {
                        muteButtonText.text = "UNMUTE";
                    }
                    else
                    {
                        muteButtonText.text = "MUTE";
                    }

                    // Only the master client gets a kick button on other players' panels.
                    if(PhotonNetwork.isNonMasterClientInRoom)
                    {
                        kickButton.gameObject.SetActive(false);
                    }
                    else
                    {
                        kickButton.gameObject.SetActive(true);
                    }
                }

            }
            else
            {
                if(PhotonNetwork.isMasterClient)
                {
                    slotButton.gameObject.SetActive(true);
                }
                else
                {
                    slotButton.gameObject.SetActive(false);
                }

                divisionHolder.gameObject.SetActive(false);

                muteButton.gameObject.SetActive(false);
                reportButton.gameObject.SetActive(false);
                kickButton.gameObject.SetActive(false);
                readyLabel.gameObject.SetActive(false);
            }
        }
	}

	public virtual bool open
	{
		get { return _open; }
		set
		{
			_open = value;

			if(_open)
			{
				nameLabel.text = "WAITING FOR PLAYER...";
				slotButtonText.text = "CLOSE SLOT";
			}
			else
			{
				nameLabel.text = "SLOT CLOSED";
				slotButtonText.text = "OPEN SLOT";
			}
		}
    }

    protected void UpdateDivision(Division d)
    {
        // With no division the panel reads RANDOM and shows randomSprite; the Psychogenics Lab
        // title has its largest font size capped at 20.
        if (d)
        {
            divisionName.text = d.title.ToUpper();
            divisionIcon.sprite = d.squareIcon;
            if (d.id == CardID.PSYCHOGENICS_LAB)
            {
                divisionName.resizeTextMaxSize = 20;
            }
        }
        else
        {
            divisionName.text = "RANDOM";
            divisionIcon.sprite = randomSprite;
        }
    }
}

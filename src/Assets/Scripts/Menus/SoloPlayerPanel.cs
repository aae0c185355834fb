/*
 * A lobby slot for a solo game: it holds a division and hides the ready, mute, report and kick
 * controls. Setting Division, player or open redraws the slot through Refresh. Closing the slot,
 * or picking a different division in the dialog, first takes the old division out of the game. The
 * dialog handler then asks Game to select the new division for this slot's player, and dismisses
 * the dialog in every case.
 */
using System.Collections.Generic;

// A solo lobby slot: every open slot is a division of the local player
public class SoloPlayerPanel : LobbyPlayerPanel
{
    private Division division;

    public Division Division
    {
        get { return division; }
        set
        {
            division = value;
            Refresh();
        }
    }

    public override Player player
    {
        get { return _player; }
        set
        {
            _player = value;
            Refresh();
        }
    }

    public override bool open
    {
        get { return _open; }
        set
        {
            // a closed slot gives its division up
            if (!value && division)
            {
                division.RemoveFromGame();
                division = null;
            }
            _open = value;
            Refresh();
        }
    }

    protected override void DivisionSelectHandler(DivisionSelectionDialogBox box, List<Division> selectedDivisions)
    {
        Division selected = selectedDivisions.Count > 0 ? selectedDivisions[0] : null;
        // Picking the same division again changes nothing; otherwise the old division is dropped
        // before the new choice is sent.
        if (!division || !selected || selected.id != division.id)
        {
            // an empty choice leaves the slot to be randomized at start
            if (division)
            {
                division.RemoveFromGame();
                division = null;
            }
            if (selected)
            {
                // The division field stays null here; within this class only the Division setter
                // assigns a division.
                Game.SelectDivision(selected.id, _player.photonPlayer);
            }
        }
        box.Dismiss();
    }

    private void Refresh()
    {
        // A closed slot shows its state instead of a name, and an open slot with no player shows
        // an empty name.
        nameLabel.text = !_open ? "SLOT CLOSED" : _player ? _player.name : string.Empty;
        slotButtonText.text = _open ? "CLOSE SLOT" : "OPEN SLOT";
        slotButton.gameObject.SetActive(true);
        divisionHolder.gameObject.SetActive(_open);
        muteButton.gameObject.SetActive(false);
        reportButton.gameObject.SetActive(false);
        kickButton.gameObject.SetActive(false);
        readyLabel.gameObject.SetActive(false);
        // The division area is hidden for a closed slot, so it is updated only while the slot is
        // open.
        if (_open)
        {
            UpdateDivision(division);
        }
    }
}

/*
 * Lists one DivisionSelectionButton for each division of every available expansion and tracks
 * which are picked, keeping at most one pick, or four when multipleDivisions is set. Each tile
 * click first toggles the tile. DidSelectDivision then records or drops it in selectedButtons and
 * enables the dialog's first button only while something is picked. A dialog button click goes on
 * to SelectDivision, which raises DivisionSelected with the picked divisions in the order they
 * were picked.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DivisionSelectionDialogBox : DialogBox {
	public DivisionSelectionButton buttonPrefab;
	public Transform buttonsHolder;

	public bool multipleDivisions = false;

	protected List<DivisionSelectionButton> selectedButtons = new List<DivisionSelectionButton>();
	protected List<DivisionSelectionButton> divisionButtons = new List<DivisionSelectionButton>();

	public delegate void DivisionSelectHandler(DivisionSelectionDialogBox box, List<Division> selectedDivisions);
	public event DivisionSelectHandler DivisionSelected;

	protected int maxDivisions
	{
		get { return multipleDivisions ? 4 : 1; }
	}

    protected override void OnEnable()
    {
        base.OnEnable();

        RefreshDivisions();
        // The first button starts disabled on every opening because the rebuilt tiles have no
        // picks yet.
        this.buttons[0].interactable = false;
    }

	protected virtual void RefreshDivisions()
	{
		ClearButtons();

		foreach(Expansion exp in ExpansionManager.AvailableExpansions())
		{
			foreach(Division div in exp.divisions)
			{
				DivisionSelectionButton button = GameObject.Instantiate(buttonPrefab) as DivisionSelectionButton;
				button.GetComponent<RectTransform>().SetParent(buttonsHolder, false);
				button.division = div;

				button.GetComponent<Button>().onClick.AddListener(() => {
					DidSelectDivision(button);
				});

				divisionButtons.Add(button);
			}
		}
	}

	protected void ClearButtons()
	{
		// Object.Destroy only queues destruction, so the entries are removed from the list here;
		// stale picks are cleared along with them.
		while(divisionButtons.Count > 0)
		{
			Object.Destroy(divisionButtons[0].gameObject);
			divisionButtons.RemoveAt(0);
		}
		selectedButtons.Clear();
	}

	protected void DidSelectDivision(DivisionSelectionButton button)
	{
		if(button.selected)
		{
			selectedButtons.Add(button);

			// Over the limit, the oldest pick is dropped. With one allowed, picking A and then B
			// gives [A, B], so A is deselected and removed, leaving [B]. Setting selected directly
			// raises no onClick, so this does not re-enter.
			if(selectedButtons.Count > maxDivisions)
			{
				DivisionSelectionButton deselected = selectedButtons[0];
				deselected.selected = false;
				selectedButtons.RemoveAt(0);
			}
		}
		else
		{
			selectedButtons.Remove(button);
		}

        this.buttons[0].interactable = selectedButtons.Count > 0;
	}

	protected override void DidClickButton (Button b)
	{
		base.DidClickButton (b);

        SelectDivision();
	}

	public void SelectDivision()
	{
        if (selectedButtons.Count > 0)
        {
            if (DivisionSelected != null)
            {
                List<Division> divisions = new List<Division>();
                foreach (DivisionSelectionButton button in selectedButtons)
                {
                    divisions.Add(button.division);
                }
                DivisionSelected(this, divisions);
            }
        }
        else
        {
            Debug.LogError("DivisionSelectionDialog bugged!");
        }
	}
}

/*
 * Builds a new tile for every available expansion except the core game each time the dialog is
 * enabled, so every opening starts with nothing picked. No selection is stored: SelectedExpansions
 * scans the tiles on each read and returns a new list of the picked expansions in tile order.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ExpansionSelectionDialog : DialogBox
{
    public ExpansionSelectionButton buttonPrefab;
    public RectTransform buttonsHolder;

    private List<ExpansionSelectionButton> expansionButtons = new List<ExpansionSelectionButton>();

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        RefreshExpansions();
    }

    protected virtual void RefreshExpansions()
    {
        ClearButtons();

        foreach (Expansion exp in ExpansionManager.AvailableExpansions())
        {
            if (exp.id == ExpansionID.CORE_GAME)
                continue;
            
            ExpansionSelectionButton button = GameObject.Instantiate(buttonPrefab) as ExpansionSelectionButton;
            button.transform.SetParent(buttonsHolder, false);
            button.Expansion = exp;
            expansionButtons.Add(button);
        }
    }

    private void ClearButtons()
    {
        // Destroy is deferred, so the entries are removed from the list at once, keeping old tiles
        // out of the rebuilt list and out of SelectedExpansions.
        while (expansionButtons.Count > 0)
        {
            Object.Destroy(expansionButtons[0].gameObject);
            expansionButtons.RemoveAt(0);
        }
    }

    public List<Expansion> SelectedExpansions
    {
        get
        {
            List<Expansion> selected = new List<Expansion>();

            foreach(ExpansionSelectionButton button in expansionButtons)
            {
                if (button.selected)
                    selected.Add(button.Expansion);
            }

            return selected;
        }
    }
}

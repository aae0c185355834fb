/*
 * Store menu that lists every expansion except the core game as buttons, tracks one selected
 * button and opens a detail dialog for it. Clicking the selected button again deselects it, and
 * Select is interactable only while a button is selected. Unlock and Restore call ExpansionManager
 * purchase methods, while other button names use the base navigation. Status-panel news is turned
 * off while the store is enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine.UI;
using UnityEngine.Events;

public class XenostoreMenu : Menu
{
    public ExpansionSelectionButton buttonPrefab;
    public Transform buttonsHolder;
    public Button btSelect;
    public Button btRestorePurchases;
    public ExpansionDetailDialog detailDialog;

    private ExpansionSelectionButton selectedButton;
    private List<ExpansionSelectionButton> expansionButtons = new List<ExpansionSelectionButton>();

    void OnEnable()
    {
        ExpansionManager.Initialize();
        StatusPanel.newsEnabled = false;
        RefreshExpansions();
        detailDialog.gameObject.SetActive(false);
    }

    void OnDisable()
    {
        StatusPanel.newsEnabled = true;
    }

    void FixedUpdate()
    {
        btSelect.interactable = (selectedButton != null);
    }

    protected virtual void RefreshExpansions()
    {
        // Buttons are rebuilt on every enable, so the previous set is destroyed first.
        ClearButtons();

        foreach (Expansion xp in ExpansionManager.AllExpansions())
        {
            if (xp.id == ExpansionID.CORE_GAME)
            {
                continue;
            }

            ExpansionSelectionButton button = Instantiate<ExpansionSelectionButton>(buttonPrefab);
            button.transform.SetParent(buttonsHolder, false);
            button.Expansion = xp;

            // The closure captures this iteration's button, so each listener passes its own
            // button.
            button.GetComponent<Button>().onClick.AddListener(delegate()
            {
                DidSelectExpansion(button);
            });

            expansionButtons.Add(button);
        }
    }

    void ClearButtons()
    {
        while (expansionButtons.Count > 0)
        {
            Destroy(expansionButtons[0].gameObject);
            expansionButtons.RemoveAt(0);
        }
    }

    public override void OnButtonClick(string buttonName)
    {
        if (buttonName == "Unlock")
        {
            detailDialog.gameObject.SetActive(false);
            ExpansionManager.PurchaseExpansion(selectedButton.Expansion);
        }
        else if (buttonName == "Restore")
        {
            ExpansionManager.RestoreTransactions();
        }
        else
        {
            base.OnButtonClick(buttonName);
        }
    }

    void DidSelectExpansion(ExpansionSelectionButton b)
    {
        //deselect the prev button
        if (selectedButton)
        {
            // Clears the previous button's flag before the selection changes.
            selectedButton.selected = false;
        }

        //if we're clicking on the same button, then deselect it.
        if (b == selectedButton)
        {
            selectedButton = null;
        }
        //otherwise, just select the new button
        else
        {
            selectedButton = b;
        }
    }

    public void DidClickSelect()
    {
        detailDialog.Expansion = selectedButton.Expansion;
        detailDialog.gameObject.SetActive(true);
    }
}

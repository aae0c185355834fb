/*
 * A lobby version of the division dialog. It lists only divisions from expansions the current game
 * allows, marks divisions already taken, and ends the list with a random tile. In a multiplayer
 * lobby, the local player's own taken division appears already picked, and other taken divisions
 * are disabled. In solo play, every unavailable division is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class LobbyDivisionSelection : DivisionSelectionDialogBox {

    protected override void RefreshDivisions()
    {
        ClearButtons();

        foreach (Expansion exp in ExpansionManager.AvailableExpansions())
        {
            if (!Game.instance.IsExpansionAllowed(exp))
                continue;
            
            foreach (Division div in exp.divisions)
            {
                DivisionSelectionButton button = GameObject.Instantiate(buttonPrefab) as DivisionSelectionButton;
                button.GetComponent<RectTransform>().SetParent(buttonsHolder, false);
                button.division = div;

                button.GetComponent<Button>().onClick.AddListener(() =>
                {
                    DidSelectDivision(button);
                });

                divisionButtons.Add(button);
                
                if(!div.IsAvailable)    
                {
                    if(!Game.soloPlay)
                    {
                        // Already taken, so disable it unless it's YOUR selection
                        if (Game.DivisionForPlayer(Player.localPlayer) && Game.DivisionForPlayer(Player.localPlayer).id == div.id)
                        {
                            // Setting selected raises no onClick, so the pick is put into
                            // selectedButtons by hand, replacing whatever was there.
                            button.selected = true;
                            selectedButtons.Clear();
                            selectedButtons.Add(button);
                        }
                        else
                        {
                            button.interactable = false;
                        }
                    }
                    else
                    {
                        button.interactable = div.IsAvailable;
                    }
                }
            }   
        }

        // Also add random selection at the end
        DivisionSelectionButton randomButton = GameObject.Instantiate(buttonPrefab) as DivisionSelectionButton;
        // The random tile keeps a null division, so it shows no zoom. Picking it passes a null
        // entry, which LobbyPlayerPanel turns into CardID.NONE. It counts as a pick, so in single
        // mode it replaces a chosen division.
        randomButton.GetComponent<RectTransform>().SetParent(buttonsHolder, false);
        // There is no division here, it always keeps it's "none"
        randomButton.GetComponent<Button>().onClick.AddListener(() =>
        {
            DidSelectDivision(randomButton);
        });

        divisionButtons.Add(randomButton);

    }
}

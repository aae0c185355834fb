/* 
    Registers the decks of a match with the game.
    The master client initializes each deck in turn.
*/
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;
using System.Collections.Generic;

public class CardDashboard : MonoBehaviour {
    public DashboardType type;
    public CardContainer heroicContainer;
    public List<DashboardDeck> decks = new List<DashboardDeck>();

    /// <summary>
    /// Only the master client runs this. Each deck's Initialize coroutine finishes before the next
    /// one starts, in list order.
    /// </summary>
    public IEnumerator Initialize() {
        if (!PhotonNetwork.isMasterClient) {
            Debug.LogWarning("Non-master tried to initialize CardDashboard");
            yield break;
        }
        Debug.Log("CardDashboard initializing");

        foreach (DashboardDeck deck in decks) {
            yield return StartCoroutine(deck.Initialize());
        }
    }
    void Awake() {
        // Reparents under the GameController and publishes the deck list to Game by type. WAVE
        // dashboards supply troop decks and ITEM dashboards supply item decks; other types publish
        // none.
        transform.SetParent (GameController.instance.transform);
        switch (type) {
            case DashboardType.WAVE:
                Game.troopDecks = decks;
                break;
            case DashboardType.ITEM:
                Game.itemDecks = decks;
                break;
        }
        if (heroicContainer) {
            Game.heroicTroopsDeck = heroicContainer;   
        }
    }
}

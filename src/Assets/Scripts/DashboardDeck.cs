/*
 * A face-up card container that builds its cards one per frame in a coroutine and can restore
 * cached per-card state. LoadStateDeck must run before Initialize for saved card_id, cardCount and
 * state to apply.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;
public class DashboardDeck : CardContainer
{
	public CardID card_id;
	public int cardCount;

	protected CardContainer.State stateToLoad;

	protected override void Awake()
	{
		base.Awake();
		faceUp = true;
	}

	public IEnumerator Initialize()
	{
		Debug.LogFormat(this, "Initializing deck with {0} {1} cards", cardCount, card_id);

		for (int i = 0; i < cardCount; ++i)
		{
			// Each card is a networked scene object.
			GameObject go = PhotonNetwork.InstantiateSceneObject(Card.PathForID(card_id), Vector3.zero, Quaternion.identity, 0, null);
			Card card = go.GetComponent<Card>();
			AddCard(card);

			// load the state if we cachd any
			if (stateToLoad != null)
			{
				if (stateToLoad.cards.Count > i)
				{
					card.LoadState(stateToLoad.cards[i]);
				}
				else
				{
					Debug.LogError("Card find Card.State to load");
				}
			}
			yield return null;
		}

		NotificationCenter.Announce(Notification.DASHBOARD_DECK_INITIALIZED, this);
		// Cleared so a later Initialize doesn't reapply old state.
		stateToLoad = null;
	}

	public void LoadStateDeck(CardContainer.State state)
	{
		if (state != null && state.cards.Count > 0)
		{
			// The deck's type comes from the first saved card only.
			card_id = state.cards[0].id;
			cardCount = state.cards.Count;
			stateToLoad = state;
		}
		else
		{
			Debug.LogWarning("Cant load state. Container has no cards");
			// With null or empty state, Initialize creates nothing, and card_id keeps its previous
			// value.
			cardCount = 0;
		}
	}
}

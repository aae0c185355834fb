using UnityEngine;
using System.Collections.Generic;

public class Expansion : MonoBehaviour
{
	public string unibillID;		// Unibill store page
	public uint steamAppID;			// Steam powered app ID

	public string title;
	[TextArea(2,10)]
	public string description;
	public ExpansionID id;
	public Sprite icon;
	public Sprite coverArt;

	public Division[] divisions;
	public CardID[] troopCards;
	public CardID[] itemCards;
	public int extraBosses;

	public CardID[] hiveWave1;
	public CardID[] bossesWave1;
	public CardID[] hiveWave2;
	public CardID[] bossesWave2;
	public CardID[] hiveWave3;
	public CardID[] bossesWave3;

	public static Expansion LoadByID(ExpansionID idToLoad)
	{
		// Loads the asset at Expansions/ plus the enum name, or null if no such resource exists.
		Expansion expansion = Resources.Load<Expansion>( "Expansions/" + idToLoad );
		return expansion;
	}

	public bool Unlocked	{ get { return true; } }
	public string Price		{ get { return ExpansionManager.GetPrice(this); } }

	// @return Number of items that were "upgraded" (removed from deck & micron appended)
	public virtual int InitializeItems( List<CardID> itemsBag )
	{
		foreach (CardID card_id in itemCards)
		{
			if (! card_id.IsUpgradedItem())
				itemsBag.Add( card_id );
		}

		// Upgraded items stay out of the bag, and this version never reports any as upgraded.
		return 0;
	}

	// Adds an upgraded item (if the given deck contains item) to the deck and re-sizes
	public virtual void AddUpgradedItemToDeck(DashboardDeck deck)
	{
		CardID card_id = deck.card_id;
		// Adds at most one card per call, and only when this expansion holds the upgraded form.
		if (! card_id.HasUpgradedItem()) return;

		CardID upgraded = card_id.GetUpgradedItem();
		if (! Contains( upgraded )) return;		// ignore if this expansion doesn't have the upgraded card

		GameObject go = PhotonNetwork.InstantiateSceneObject(Card.PathForID(upgraded), Vector3.zero, Quaternion.identity, 0, null);
		Card new_card = go.GetComponent<Card>();

		// Random.Range with ints excludes the max, so the slot is 0 to Count inclusive; with 5
		// cards, slot 5 places it last.
		deck.InsertCardAt( new_card, Random.Range( 0, deck.Count + 1 ) );

		// If it has a view, update the visuals
		if (deck.view)
			deck.view.ArrangeCards();
	}

	public bool Contains( CardID card )
	{
		// Divisions match by their id.
		foreach (var division in divisions)
		{
			if (division.id == card) return true;
		}
		foreach (CardID card_id in troopCards)
		{
			if (card_id == card) return true;
		}
		foreach (CardID card_id in itemCards)
		{
			if (card_id == card) return true;
		}
		foreach (CardID card_id in hiveWave1)
		{
			if (card_id == card) return true;
		}
		foreach (CardID card_id in bossesWave1)
		{
			if (card_id == card) return true;
		}
		foreach (CardID card_id in hiveWave2)
		{
			if (card_id == card) return true;
		}
		foreach (CardID card_id in bossesWave2)
		{
			if (card_id == card) return true;
		}
		foreach (CardID card_id in hiveWave3)
		{
			if (card_id == card) return true;
		}
		foreach (CardID card_id in bossesWave3)
		{
			if (card_id == card) return true;
		}

		return false;
	}

	// @post: Caller owns the cardList, and it is up to them to manage it. We just populate it with expansion's cards and leave
	public void GetAllCardIDs(List<CardID> cardList)
	{
		// Appends without clearing, so duplicates stay; divisions are not included, unlike in
		// Contains.
		cardList.AddRange( troopCards );
		cardList.AddRange( itemCards );
		cardList.AddRange( hiveWave1 );
		cardList.AddRange( bossesWave1 );
		cardList.AddRange( hiveWave2 );
		cardList.AddRange( bossesWave2 );
		cardList.AddRange( hiveWave3 );
		cardList.AddRange( bossesWave3 );
	}
}

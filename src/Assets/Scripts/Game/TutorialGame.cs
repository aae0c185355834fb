/*
 * Tutorial variant of Game: the master client spawns the networked TutorialGame prefab, then the
 * tutorial level loads and the local player readies up. After the base item decks are built, three
 * of them are refilled with a single fixed card each. Each refill empties the deck, sets its card
 * id and count, reinitializes it, and then removes that id from itemsBag.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialGame : Game
{
	public TutorialGame() : base() {}
	
	public static void Initialize()
	{
		// Only the master client may create the scene object; any other client logs and returns
		// before a prefab is spawned.
		if(!PhotonNetwork.isMasterClient)
		{
			Debug.LogError("Major error, non-master client tried to initialize a game!");
			return;
		}
		
		// Load in the game prefab
		PhotonNetwork.InstantiateSceneObject("Game/TutorialGame", Vector3.zero, Quaternion.identity, 0, null);
		Chat.Initialize();
		instance.CreateLocalPlayer(0);
	}

	protected override IEnumerator LoadGameLevel()
	{
		StatusPanel.ShowMessage("Loading game level...", StatusMessageType.NORMAL);
		
		yield return StartCoroutine( XenoShyftApp.StartGame("Tutorial") );
		
		Debug.Log("Level Loaded, readying up");
		// The waiting message appears only when more than one division exists.
		if(divisions.Count > 1)
		StatusPanel.ShowMessage("Level loaded, waiting for other players...", StatusMessageType.NORMAL);

		Player.Ready = true;
	}

	protected override IEnumerator SetupItemDecks()
	{
		Debug.Log("TutorialGame SetupItemDecks");
		yield return StartCoroutine(base.SetupItemDecks());

		// Sets up custom card decks;
		// MK3
		DashboardDeck mk3Deck = itemDecks[1];
		
		Card card;
		// Drains the deck, removing each card from the game, until TopCard yields nothing.
		while( (card = mk3Deck.TopCard) ) {
			mk3Deck.RemoveCard(card);
			card.RemoveFromGame();
		}
		
		mk3Deck.card_id = CardID.MKIII_PLASMA_ARC_SHOTGUN;
		// Two cards per division plus one, e.g. 2 divisions give 5 cards.
		mk3Deck.cardCount = instance.divisions.Count*2+1;
		yield return StartCoroutine( mk3Deck.Initialize() );
		
		// This has to be done seprerately because of Validation, you have to REMOVE the cards you're using
		itemsBag.Remove( CardID.MKIII_PLASMA_ARC_SHOTGUN );
		
		// MK2
		DashboardDeck mk2Deck = itemDecks[2];
		
		while( (card = mk2Deck.TopCard) ) {
			mk2Deck.RemoveCard(card);
			card.RemoveFromGame();
		}
		
		mk2Deck.card_id = CardID.MKII_SPARK_JUMPER_ASSAULT_RIFLE;
		mk2Deck.cardCount = instance.divisions.Count*2+1;
		yield return StartCoroutine( mk2Deck.Initialize() );

		itemsBag.Remove( CardID.MKII_SPARK_JUMPER_ASSAULT_RIFLE );
		
		// TSP 
		DashboardDeck tspDeck = itemDecks[3];
		
		while( (card = tspDeck.TopCard) ) {
			tspDeck.RemoveCard(card);
			card.RemoveFromGame();
		}
		
		tspDeck.card_id = CardID.TSP_LIFEGUARD_ARMOR;
		tspDeck.cardCount = instance.divisions.Count*2+1;
		yield return StartCoroutine( tspDeck.Initialize() );
		
		itemsBag.Remove( CardID.TSP_LIFEGUARD_ARMOR );
	}
	
	public static void OrderDivisionsForCombat(int firstDivision = 0) {
		Game.instance.photonView.RPC ("RPC_OrderDivisionsForCombat", PhotonTargets.All, firstDivision);
	}

}

/*
 * Holds a deck as plain CardID values rather than spawned cards, with a trash list, and mirrors
 * both on all clients through RPCs: the public methods broadcast, and the RPC_ handlers edit the
 * lists and raise OnChange with the operation. GetCard turns an entry into a networked Card by
 * spawning it and then removing that ID. GetTopCard reshuffles the trash back in when the deck is
 * empty. State copies both lists, and LoadState replays them through the networked add and trash
 * calls.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent (typeof(PhotonView))]
public class CardIDContainer : Photon.MonoBehaviour 
{
	[System.Serializable]
	public class State : System.IEquatable<State>
	{
		public List<CardID> cards;
		public List<CardID> trash;

		public State (CardIDContainer container)
		{
			cards = new List<CardID>(container.cards);
			trash = new List<CardID>(container.trash);
		}

		public bool Equals (State other)
		{
			if(!cards.SequenceEqual(other.cards))
			{
				Debug.LogError("cards");
				return false;
			}
			
			if(!trash.SequenceEqual(other.trash))
			{
				Debug.LogError("trash");
				return false;
			}
			
			return true;
		}
	}

	public CardIDContainerView view;
	public bool faceUp;
	
	public event System.Action<ContainerOperation> OnChange;
	
	// These arrays should be synchronized
	public List<CardID> cards = new List<CardID>();
	public List<CardID> trash = new List<CardID>();

	/******************** Unity Messages ***********************/
	protected virtual void Awake()
	{
		if(view)
		{
			view.Container = this;
		}
	}
	
	/******************** Container Interface ***********************/
	public virtual void AddCardID(CardID id)
	{
		InsertCardIDAt(id, -1);
	}
	
	public void InsertCardIDAt(CardID id, int index)
	{
		// The enum is cast to int for the RPC and back to CardID in RPC_AddCardID.
		photonView.RPC("RPC_AddCardID", PhotonTargets.All, (int)id, index);
	}
	
	public virtual void RemoveCardID(int index)
	{
		// Removes by position, so the entry removed on each client depends on that client's list
		// order.
		photonView.RPC("RPC_RemoveCardID", PhotonTargets.All, index);
	}
	
	/// <summary>
	/// Draws without replacement from a copy, as in CardContainer. Clear empties the list before
	/// the IDs are appended again.
	/// </summary>
	public void Shuffle(bool reshuffle = false)
	{
		List<CardID> shuffledCards = new List<CardID>(cards);
		if(reshuffle)
		{
			shuffledCards.AddRange(new List<CardID>(trash));
			ClearTrash();
		}
		
		Clear();
		
		while(shuffledCards.Count > 0)
		{
			CardID c = shuffledCards[Random.Range(0, shuffledCards.Count)];
			shuffledCards.Remove(c);
			AddCardID(c);
		}
	}
	
	public void Trash(CardID id)
	{
		photonView.RPC("RPC_TrashCardID", PhotonTargets.All, (int)id);
	}
	
	void Clear()
	{
		photonView.RPC("RPC_ClearCardID", PhotonTargets.All);
	}
	
	void ClearTrash()
	{
		photonView.RPC("RPC_ClearTrashCardID", PhotonTargets.All);
	}
	
	/******************** Container Cards ***********************/
	protected Card InstantiateCardAt(int index)
	{
		// An out-of-range index returns null and spawns nothing.
		if(index < 0 || index >= cards.Count)
			return null;

		CardID id = cards[index];
		GameObject newCard = PhotonNetwork.InstantiateSceneObject(Card.PathForID(id), transform.position, Quaternion.identity, 0, null);
		Card card = newCard.GetComponent<Card>();

		if(card && card.view)
		{
			// Turn the card face down if the cards aren't face up...
			if(!faceUp)
			{
				card.view.transform.eulerAngles = new Vector3(0, 0, 180);
			}
			
			// Disable the card's view so we can animate it, until we pass it off to its owner, who then enables it on their end.
			// This way, two players don't try to animate the same card...
			card.view.Enabled = false;
		}
		
		return card;
	}
	
	/// <summary>
	/// Spawns the card while its ID is still listed, then removes that ID, and re-enables the view
	/// that InstantiateCardAt disabled.
	/// </summary>
	public Card GetCard(int index)
	{
		if(index < 0 || index >= cards.Count)
			return null;
		
		Card card = InstantiateCardAt(index);
		RemoveCardID(index);
		
		if(card && card.view)
			card.view.Enabled = true;
		
		return card;
	}
	
	public Card GetTopCard()
	{
		// On an empty deck, reshuffles the trash in. If the trash is also empty, index becomes -1
		// and GetCard returns null.
		if(cards.Count <= 0)
		{
			Shuffle(true);
		}
		
		int index = cards.Count - 1;
		Card card = GetCard(index);
		return card;
	}
	
	/******************** Networking ***********************/
	[PunRPC]
	protected void RPC_AddCardID (int cardID, int index)
	{
		if(index == -1) index = cards.Count;
		cards.Insert(index, (CardID)cardID);
		
		if(OnChange != null) OnChange(ContainerOperation.ADDED);
	}
	
	[PunRPC]
	protected void RPC_RemoveCardID (int index)
	{
		cards.RemoveAt(index);
		if(OnChange != null) OnChange(ContainerOperation.REMOVED);
	}
	
	[PunRPC]
	protected void RPC_TrashCardID(int cardID)
	{
		trash.Add((CardID)cardID);
		if(OnChange != null) OnChange(ContainerOperation.TRASHED);
	}
	
	[PunRPC]
	protected void RPC_ClearCardID()
	{
		cards.Clear();
	}
	
	[PunRPC]
	protected void RPC_ClearTrashCardID()
	{
		trash.Clear();
	}

	/// <summary>
	/// Appends to whatever the lists already hold; nothing is cleared first.
	/// </summary>
	public void LoadState (State state)
	{
		foreach (CardID id in state.cards)
		{
			AddCardID(id);
		}
		
		foreach (CardID id in state.trash)
		{
			Trash(id);
		}
	}
}

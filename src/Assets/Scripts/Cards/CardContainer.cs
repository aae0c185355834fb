/*
 * Keeps an ordered list of Card objects and a trash list in step on every Photon client. Public
 * calls such as InsertCardAt, Trash, Shuffle and RemoveCard do not edit the lists themselves; they
 * send RPCs to all clients, and the RPC_ handlers change the lists, set each card's container,
 * revealed flag and owner, and raise OnChange. A card moving in is first removed from its current
 * container, so it sits in one list at a time. The nested State snapshots both lists as Card.State
 * values so LoadState can rebuild them or reapply them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ExtensionMethods;

/// <summary>
/// Every list change goes through this component's PhotonView, so one must be present.
/// </summary>
[RequireComponent (typeof(PhotonView))]
public class CardContainer : Photon.MonoBehaviour 
{
	/// <summary>
	/// Signature of OnChange: the container, the card involved, and whether the card was added,
	/// removed or trashed.
	/// </summary>
	public delegate void ContainerChangeHandler (CardContainer container, Card card, ContainerOperation op);

	[System.Serializable]
	public class State : System.IEquatable<State>
	{
		public List<Card.State> cards;
		public List<Card.State> trash;

		/// <summary>
		/// Copies each card of both lists into a Card.State in list order, so index i of the
		/// snapshot matches index i of the container.
		/// </summary>
		public State (CardContainer container)
		{
			cards = new List<Card.State>();
			trash = new List<Card.State>();
			
			foreach(Card c in container.cards)
			{
				cards.Add(new Card.State(c));
			}
			
			foreach(Card c in container.trash)
			{
				trash.Add(new Card.State(c));
			}
		}

		/// <summary>
		/// Compares position by position over this snapshot's cards and logs which list differed.
		/// An exception from reading other.cards at that index is caught and counts as a mismatch.
		/// Trash is compared with the EqualEnumerables extension.
		/// </summary>
		public bool Equals (State other)
		{
			if(other == null)
			{
				return false;
			}

			for(int i = 0; i < cards.Count; i++)
			{
				try
				{
					if(!cards[i].Equals(other.cards[i]))
					{
						Debug.LogError("cards " + i);
						return false;
					}
				}
				catch(System.Exception)
				{
					Debug.LogError("cards " + i + " of " + cards.Count + " (" + other.cards.Count + ")");
					return false;
				}
			}

			if(!cards.SequenceEqual(other.cards))
			{
				Debug.LogError("cards");
				return false;
			}

			if(!trash.EqualEnumerables(other.trash))
			{
				Debug.LogError("trash");
				return false;
			}

			return true;
		}
	}

	public CardContainerView view;
	public ContainerType type;
	public Division owner;
	public bool faceUp;
	public event ContainerChangeHandler OnChange; 
	public List<Card> cards = new List<Card>();
	public List<Card> trash = new List<Card>();

	/// <summary>
	/// With instantiateCards, spawns a scene object for each saved card, adds or trashes it through
	/// the networked calls, then applies its saved state and this container's owner. Otherwise it
	/// reapplies states by index onto the cards already here, so s must hold at least as many
	/// entries as each list.
	/// </summary>
	public void LoadState(State s, bool instantiateCards = true)
	{
		if(instantiateCards)
		{
			foreach(Card.State cardState in s.cards)
			{
				GameObject newCard = PhotonNetwork.InstantiateSceneObject(Card.PathForID(cardState.id), Vector3.zero, Quaternion.identity,0,null);
				Card card = newCard.GetComponent<Card>();

				AddCard(card);
				card.LoadState(cardState);
				card.owner = owner;
			}

			foreach(Card.State cardState in s.trash)
			{
				GameObject newCard = PhotonNetwork.InstantiateSceneObject(Card.PathForID(cardState.id), Vector3.zero, Quaternion.identity,0,null);
				Card card = newCard.GetComponent<Card>();
				
				Trash(card);
				card.LoadState(cardState);
				card.owner = owner;
			}
		}
		else
		{
			for(int i = 0; i < cards.Count; i++)
			{
				cards[i].LoadState(s.cards[i]);
				cards[i].owner = owner;
			}

			for(int i = 0; i < trash.Count; i++)
			{
				trash[i].LoadState(s.trash[i]);
				trash[i].owner = owner;
			}
		}
	}
	
	/******************** Unity Messages ***********************/
	protected virtual void Awake()
	{
		// With no view assigned, uses a CardContainerView on the parent. Failing that, it creates
		// one named after this object at its local position and rotation and moves this object
		// under it. With no parent it only logs, and view stays unset.
		if(!view)
		{
			if(!transform.parent)
			{
				Debug.LogWarning("No parent transform and no view for CardContainer: "+name+" "+GetInstanceID());
				return;
			}
			
			view = transform.parent.GetComponent<CardContainerView>();
			if(!view)
			{
				GameObject go = new GameObject();
				go.name = name+"_View";
				
				view = go.AddComponent<CardContainerView>();
				view.transform.SetParent(transform.parent);
				view.transform.localPosition = transform.localPosition;
				view.transform.localRotation = transform.localRotation;
				transform.SetParent(view.transform);
			}
		}
		
		// Links the view back to this container, whether the view was found or created.
		view.Container = this;
	}
	
	/******************** Container Interface ***********************/
	public virtual void AddCard(Card c)
	{
		InsertCardAt(c, -1);
	}
	
	/// <summary>
	/// An index of -1 means append; RPC_AddCard turns it into the current count.
	/// </summary>
	public void InsertCardAt(Card c, int index)
	{
		// A troop going into a hand first sends each equipment card to its owner's hand, or to
		// this container if it has no owner. The loop ends only once those moves have emptied
		// t.equipment.
		if(type == ContainerType.HAND && c.type == CardType.TROOP)
		{
			Troop t = c as Troop;
			while(t.equipment.Count > 0)
			{
				if(!t.equipment[0].owner)
				{
					AddCard(t.equipment[0]);
				}
				else
				{
					t.equipment[0].owner.hand.AddCard(t.equipment[0]);
				}
			}
		}

		// Removes the card from its old container before the add RPC, so it is never listed twice.
		if(c.container)
		{
			c.container.RemoveCard(c);
		}

		// Sends the PhotonView ID, which each client resolves to its own copy of the card.
		photonView.RPC("RPC_AddCard", PhotonTargets.All, c.photonView.viewID, index);
	}
	
	public virtual void RemoveCard(Card c)
	{
		photonView.RPC("RPC_RemoveCard", PhotonTargets.All, c.photonView.viewID);
	}
	
	public void Trash(Card c)
	{
		if(c.container)
		{
			c.container.RemoveCard(c);
		}

		photonView.RPC("RPC_Trash", PhotonTargets.All, c.photonView.viewID);
	}
	
	/// <summary>
	/// Copies the cards, plus the trash when reshuffle is set, clears the networked lists, then
	/// draws random entries from the copy and appends them. Example: from A,B,C, drawing index 2,
	/// then 0, then 0 gives C,A,B.
	/// </summary>
	public void Shuffle(bool reshuffle = false)
	{
		List<Card> shuffledCards = new List<Card>(cards);
		if(reshuffle)
		{
			shuffledCards.AddRange(new List<Card>(trash));
			ClearTrash();
		}
		
		Clear();
		
		while(shuffledCards.Count > 0)
		{
			Card c = shuffledCards[Random.Range(0, shuffledCards.Count)];
			shuffledCards.Remove(c);
			// After Clear, card.container still points here, so AddCard removes the card from this
			// container first.
			AddCard(c);
		}
		
		if(view)
			view.ArrangeCards();
	}
	
	void Clear()
	{
		photonView.RPC("RPC_Clear", PhotonTargets.All);
	}
	
	void ClearTrash()
	{
		photonView.RPC("RPC_ClearTrash", PhotonTargets.All);
	}
	
	public int IndexOf(Card c)
	{
		return cards.IndexOf(c);
	}
	
	public int TrashIndexOf(Card c)
	{
		return trash.IndexOf(c);
	}
	
	public virtual bool CanTakeCard(Card c)
	{
		return true;
	}
	
	/******************** Array Accessors ***********************/
	public virtual Card FirstCard
	{
		// FirstCard is list index 0 and TopCard is the last entry; both return null when the list
		// is empty.
		get {
			if(cards.Count == 0)
				return null;
				
			return cards[0];
		}
	}
	
	public virtual Card TopCard
	{
		get {
			if(cards.Count == 0)
				return null;
				
			return cards[cards.Count - 1];
		}
	}
	
	/// <summary>
	/// Reading past the end returns null, while a negative index still throws. The setter writes
	/// the list directly, with no RPC and no OnChange.
	/// </summary>
	public Card this[int index]
	{
		get {
			if(index >= cards.Count)
				return null;
			
			return cards[index];
		} 
		set {
			cards[index] = value;
		}
	}
	
	public int Count
	{
		get {
			return cards.Count;
		}
	}
	
	/******************** Enumerable Interface ***********************/
	
	/* Allows us to iterate over this deck's cards */
	public IEnumerator<Card> GetEnumerator()
	{
		// Reads cards.Count on every step, so cards appended during iteration are also visited.
		int index = 0;
		while(index < cards.Count)
		{
			yield return cards[index];
			index++;
		}
	}

	/// <summary>
	/// Only the master client runs RPC_RequestAddCard, and its AddCard then broadcasts the add to
	/// everyone.
	/// </summary>
	public void AddCardRequest (Card c)
	{
		photonView.RPC("RPC_RequestAddCard", PhotonTargets.MasterClient, c.photonView.viewID);
	}

	[PunRPC]
	protected void RPC_RequestAddCard(int photonViewID)
	{
		Card c = Card.FindByPhotonViewID(photonViewID);
		AddCard(c);
	}
	
	/******************** Networking ***********************/
	// NOTE: Using viewIDs or some other player-independent unique ID is to ensure successful performance when the remote player
	//       does not have the same Card available as the local player who invoked this call.
	[PunRPC]
	protected void RPC_AddCard (int photonViewID, int index)
	{
		Card c = Card.FindByPhotonViewID(photonViewID);
		
		// Card is not supposed to be in two containers at once! Remove it from the other container...
		if(c.container)
		{
			Debug.LogError("Forcing RemoveCard");
			// Calls the remove handler directly, so this removal happens only on this client.
			c.container.RPC_RemoveCard(photonViewID);
		}

		// Taking out an existing entry first means a card added again is moved, not duplicated.
		if(cards.Contains(c))
		{
			cards.Remove(c);
		}

		if(index == -1) index = cards.Count;
		cards.Insert(index, c);
		c.container = this;
		// Outside lanes the card takes this container's face state; in a lane, a card that is
		// already revealed stays revealed.
		if(type != ContainerType.LANE)
		{
			c.revealed = faceUp;
		}
		else
		{
			c.revealed = faceUp || c.revealed;
		}
		
		// Only decks and hands take ownership of the cards they receive.
		if(type == ContainerType.DECK || type == ContainerType.HAND)
		{
			c.owner = owner;
		}

		// Fire off a card added event
		if(OnChange != null)
			OnChange(this, c, ContainerOperation.ADDED);

		// Only the master client resolves reveal effects, so they run once: for revealed non-hive
		// cards that enter a lane.
		if(PhotonNetwork.isMasterClient && c.type != CardType.HIVE && type == ContainerType.LANE && c.revealed)
			c.ResolveRevealFXs();
	}
	
	[PunRPC]
	protected virtual void RPC_RemoveCard (int photonViewID)
	{
		// Records this container as previousContainer and drops the card from both lists, since it
		// may be in either.
		Card c = Card.FindByPhotonViewID(photonViewID);

		// The card shouldn't be inside of another container just yet, because this would remove it from that container...
		c.container = null;

		c.previousContainer = this;
		
		cards.Remove(c);
		trash.Remove(c);
		if(OnChange != null) OnChange(this, c, ContainerOperation.REMOVED);
	}
	
	[PunRPC]
	protected void RPC_Trash(int photonViewID)
	{
		// Trashed cards are always revealed and keep this container as their container; owner is
		// reassigned only for decks.
		Card c = Card.FindByPhotonViewID(photonViewID);

		trash.Add(c);
		c.container = this;
		c.revealed = true;
		if(type == ContainerType.DECK)
		{
			c.owner = owner;
		}
		if(OnChange != null) OnChange(this, c, ContainerOperation.TRASHED);
	}
	
	[PunRPC]
	protected void RPC_Clear()
	{
		// Empties the list only: cards keep their container reference and OnChange does not fire.
		cards.Clear();
	}
	
	[PunRPC]
	protected void RPC_ClearTrash()
	{
		trash.Clear();
	}
}

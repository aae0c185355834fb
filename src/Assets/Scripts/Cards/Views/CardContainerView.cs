/*
 * Keeps the scene in step with a CardContainer's card list and trash list. Assigning Container
 * subscribes ContainerChangeHandler to the container's OnChange event, builds stacked deck models
 * for DECK and WAVE containers and lays out every card. Each later change moves or enables the
 * affected card views, and ScaleDeck stretches the deck and trash models to the current counts.
 * CardViewArrived decides which views stay visible once a card reaches its spot.
 */
using UnityEngine;
using System.Collections.Generic;

public class CardContainerView : MonoBehaviour {
    protected const string deckModelPath = "DeckModel";
    protected CardContainer container;
    public BrowsingMode browsingMode;
    public bool interactable = true;
    protected Transform deckModelTransform;
    public Transform trashTransform;
    protected Transform trashModelTransform;
    /// <summary>
    /// Static, so one prefab load is shared by every instance; later Awake calls skip the load.
    /// </summary>
    static Transform deckModelPrefab;
    /// <summary>
    /// Reset whenever a new deck model is built, so SetMaterials applies the card-back material
    /// once per model.
    /// </summary>
    private bool materialSet;
    protected virtual void Awake() {
        if (!deckModelPrefab) {
            deckModelPrefab = Resources.Load<Transform>(deckModelPath);
        }
    }
    /// <summary>
    /// On REMOVED, the removed card's view is re-enabled and, for face-up stacks, the newly exposed
    /// top card is shown with this view's interactable flag. Any other operation moves the card's
    /// view into this container, passing whether the game is still in PRE_GAME; trashed cards stay
    /// interactable regardless.
    /// </summary>
    protected virtual void ContainerChangeHandler(CardContainer container, Card card, ContainerOperation op) {
        if (op == ContainerOperation.REMOVED) {
            card.view.Enabled = true;
            if (TopCard && faceUp) {
                TopCard.Enabled = true;
                TopCard.interactable = interactable;
            }
            ScaleDeck();
        } else {
            card.view.interactable = interactable;
            card.view.MoveToContainer(Game.currentPhase == GamePhase.PRE_GAME);
            if (op == ContainerOperation.TRASHED) {
                card.view.interactable = true;
            }
        }
    }
    /// <summary>
    /// HEROIC containers skip all of this. Face up, only the last card in the list stays enabled,
    /// e.g. with 3 cards only index 2. Face down, a card arriving in the main stack is hidden,
    /// while one arriving in the trash hides the trash card beneath it.
    /// </summary>
    public virtual void CardViewArrived (CardView c) {
        if (container.type == ContainerType.HEROIC)
            return;
        if (faceUp) {
            for (int i=0; i < cards.Count; i++) {
                cards[i].view.Enabled = (i == cards.Count - 1);
            }
        } else {
            if (!c.IsInTrash) {
                c.Enabled = false;
            } else {
                if (trash.Count > 1)
                    trash[trash.Count-2].view.Enabled = false;
            }
        }
        if (container.type == ContainerType.DECK || container.type == ContainerType.WAVE) {
            c.Card.Ressurect(true);
        }
        ScaleDeck();
    }
    /// Map slots to world space points.
    public Vector3 PointForCard(Card c) {
        // Searches the main stack first, then the trash; a card in neither logs an error and
        // yields Vector3.zero.
        int slot = container.IndexOf(c);
        if (slot == -1) {
            slot = container.TrashIndexOf(c);
            if (slot == -1) {
                Debug.LogError("ERROR: Slot -1 returned from container.IndexOf!!!");
                return Vector3.zero;
            }
            return PointForSlot(slot, true);
        }
        return PointForSlot(slot, false);
    }
    public virtual Vector3 ScaleForCard(Card c) {
        return Vector3.one;
    }
    /// <summary>
    /// Each slot raises the card 0.2 above a 1.5 base, so slot 3 sits at y = 2.1; trash slots are
    /// further offset by trashTransform's local position.
    /// </summary>
    protected virtual Vector3 PointForSlot(int slot, bool inTrash=false) {
        if (inTrash) {
            return new Vector3(0, slot * 0.2f + 1.5f, 0) + trashTransform.localPosition;
        }
        return new Vector3(0, slot * 0.2f + 1.5f, 0);
    }
    /// Manually rearrange cards.
    public virtual void ArrangeCards() {
        foreach(Card c in cards) {
            c.view.MoveToContainer(Game.currentPhase == GamePhase.PRE_GAME);
        }
        foreach(Card c in trash) {
            c.view.MoveToContainer(Game.currentPhase == GamePhase.PRE_GAME);
        }
        ScaleDeck();
    }
    /// <summary>
    /// Stretches each model to its list count: with 5 cards the Y scale and the tiling of material
    /// index 1 become 5, and the model sits at y = 5/10 + 0.5 = 1.0. An empty list hides the model.
    /// </summary>
    protected virtual void ScaleDeck() {
        SetMaterials();
        if (deckModelTransform) {
            float nCards = (float) cards.Count;
            deckModelTransform.gameObject.SetActive(cards.Count == 0 ? false : true);
            deckModelTransform.GetComponent<Renderer>().materials[1].mainTextureScale = (new Vector2(1, nCards));
            deckModelTransform.localScale = (new Vector3(1, nCards, 1));
            deckModelTransform.localPosition = (new Vector3(0, (nCards / 10) + 0.5f, 0));
        }
        if (trashModelTransform) {
            float nCards = (float) trash.Count;
            trashModelTransform.gameObject.SetActive(trash.Count == 0 ? false : true);
            trashModelTransform.GetComponent<Renderer>().materials[1].mainTextureScale = (new Vector2(1, nCards));
            trashModelTransform.localScale = (new Vector3(1, nCards, 1));
            trashModelTransform.localPosition = (new Vector3(0, (nCards / 10) + 0.5f, 0));
        }
    }
    // Can this Card be taken off its Container's stack?
    public bool CanTakeCard(CardView c) {
        if (!interactable) return false;
        return Container.CanTakeCard(c.Card);
    }
    /// <summary>
    /// The setter unhooks the old container's OnChange first so it stops driving this view.
    /// SetupDeckModel runs before ArrangeCards because ArrangeCards ends in ScaleDeck, which sizes
    /// the models. Assigning null tears the models down.
    /// </summary>
    public virtual CardContainer Container {
        get {
            return container;
        }
        set {
            if (container) {
                container.OnChange -= ContainerChangeHandler;
            }
            container = value;
            SetupDeckModel();
            if (container) {
                container.view = this;
                container.OnChange += ContainerChangeHandler;
                this.ArrangeCards();
            }
        }
    }
    protected virtual void SetupDeckModel() {
        if (!container) {
            if (deckModelTransform) {
                Destroy(deckModelTransform.gameObject);
                deckModelTransform = null;
            }
            if (trashModelTransform) {
                Destroy(trashModelTransform.gameObject);
                trashModelTransform = null;
            }
            return;
        }
        // Any container other than DECK loses existing models here; a WAVE container then gets a
        // fresh deck model below.
        if (deckModelTransform && container.type != ContainerType.DECK) {
            Destroy(deckModelTransform.gameObject);
            deckModelTransform = null;
        }
        if (trashModelTransform && container.type != ContainerType.DECK) {
            Destroy(trashModelTransform.gameObject);
            trashModelTransform = null;
        }

        if (container.type == ContainerType.DECK || container.type == ContainerType.WAVE) {
            if (!deckModelTransform) {
                materialSet = false;
                deckModelTransform = Instantiate(deckModelPrefab, transform.position, transform.rotation) as Transform;
                deckModelTransform.parent = transform;
                deckModelTransform.localRotation = Quaternion.Euler(0, 0, 180);
                if (trashTransform) {
                    trashModelTransform = Instantiate(deckModelPrefab, trashTransform.position, trashTransform.rotation) as Transform;
                    trashModelTransform.parent = trashTransform;
                    trashModelTransform.localRotation = Quaternion.Euler(0, 0, 180);
                }
            }
        }
    }
    /// <summary>
    /// Returns without marking done while there is no top card, so a later ScaleDeck retries. Only
    /// a HIVE top card changes the material, chosen by its wave number; in other cases the prefab's
    /// material stays and the step is marked done.
    /// </summary>
    void SetMaterials() {
        if (materialSet)
            return;
        if (!TopCard) {
            return;
        }
        if (deckModelTransform || trashModelTransform) {
            if (TopCard.Card.type == CardType.HIVE) {
                // Set correct Hive Card Backs
                Material hiveCardBack =  Resources.Load<Material>("Cards/Materials/HiveCardWave" + TopCard.Card.wave);
                if (deckModelTransform) {
                    deckModelTransform.GetComponent<Renderer>().material = hiveCardBack;
                }
                if (trashModelTransform) {
                    trashModelTransform.GetComponent<Renderer>().material = hiveCardBack;
                }
            }
        }
        materialSet = true;
    }

    protected bool faceUp {
        get {return container.faceUp;}
    }
    protected CardView TopCard {
        get {
            if (container.TopCard) {
                return container.TopCard.view;
            } else {
                return null;
            }
        }
    }
    protected List<Card> cards {
        get {return container.cards;}
    }
    protected List<Card> trash {
        get {return container.trash;}
    }
}

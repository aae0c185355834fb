/*
 * Shows a deck of card IDs as one stretched deck model. Awake builds the model. Each ADDED or
 * REMOVED change from the assigned CardIDContainer calls UpdateView, which ensures the model
 * exists, applies a Hive card-back material and rescales the model to the ID count.
 */
using UnityEngine;

public class CardIDContainerView : MonoBehaviour {
    protected const string deckModelPath = "DeckModel";
    protected CardIDContainer container;
    protected Transform deckModelTransform;
    protected Material deckMaterial;
    /// <summary>
    /// Held per instance, so each view loads the prefab in its own Awake.
    /// </summary>
    protected Transform deckModelPrefab;

    protected virtual void Awake() {
        if (!deckModelPrefab) {
            deckModelPrefab = Resources.Load<Transform>(deckModelPath);
        }
        SetupDeckModel();
        SetupMaterial();
    }
    protected void SetupDeckModel() {
        if (!deckModelTransform) {
            deckModelTransform = Transform.Instantiate(deckModelPrefab);
            deckModelTransform.parent = transform;
            deckModelTransform.localPosition = Vector3.zero;
            deckModelTransform.localRotation = Quaternion.Euler(0, 0, 180);
        }
    }
    /// <summary>
    /// Skips work once deckMaterial is set. Otherwise the last ID is treated as the top card and
    /// its Card asset is loaded. Only a HIVE card sets the wave-specific material, so other top
    /// cards are retried on each update.
    /// </summary>
    protected void SetupMaterial() {
        if (!container)
            return;
        if (!deckModelTransform)
            return;
        if (deckMaterial)
            return;
        if (container.cards.Count <= 0)
            return;
        Card topCard = Resources.Load<Card>(Card.PathForID(container.cards[container.cards.Count-1]));
        if (topCard && topCard.type == CardType.HIVE) {
            // Set correct Hive Card Backs
            deckMaterial =  Resources.Load<Material>("Cards/Materials/HiveCardWave" + topCard.wave);
            deckModelTransform.GetComponent<Renderer>().material = deckMaterial;
        }
    }
    /// <summary>
    /// Same sizing as the card-list view: 4 IDs give a Y scale of 4 and y = 0.9, and no IDs hide
    /// the model.
    /// </summary>
    protected virtual void ScaleDeck() {
        if (!container)
            return;
        if (!deckModelTransform)
            return;
        float nCards = (float) container.cards.Count;
        deckModelTransform.gameObject.SetActive(container.cards.Count == 0 ? false : true);
        deckModelTransform.GetComponent<Renderer>().materials[1].mainTextureScale = (new Vector2(1, nCards));
        deckModelTransform.localScale = (new Vector3(1, nCards, 1));
        deckModelTransform.localPosition = (new Vector3(0, (nCards / 10) + 0.5f, 0));
    }
    public void UpdateView() {
        SetupDeckModel();
        SetupMaterial();
        ScaleDeck();
    }
    public void ContainerChangeHandler(ContainerOperation op) {
        if (op == ContainerOperation.ADDED || op == ContainerOperation.REMOVED) {
            UpdateView();
        }
    }
    public CardIDContainer Container {
        get {
            return container;
        }
        // Unhooks the previous container first; the view refreshes only on the next ADDED or
        // REMOVED change.
        set {
            if (container) {
                container.OnChange -= ContainerChangeHandler;
            }
            container = value;
            container.OnChange += ContainerChangeHandler;
        }
    }
}

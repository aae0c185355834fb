using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

// A container view that shows the cards in a container faced up
public class ContainerBrowserView : CardContainerView
{
    // See what's in the trash, not the deck (nortec only)
	public bool viewTrash; 
    
    // The container view to restore after closing the browse window. We need to store this so we know which view setup to use.
	public CardContainerView previousContainerView;
	// If not null, we're using the browser to choose a target for this ability
	public Ability targetingAbility;
    
    // Cards that fit the target type
    private List<Card> cardsToArrange;

    // Index of the preview card
    protected int selectedIndex = 0;
    // The card that gets the spotlight
    protected CardView selectedCard;

    // Nicer to store these
    public float defaultSpacing =  25f;
    public float maxSize        = 200f;

    // We're just viewing cards
    protected override void SetupDeckModel() {}

    // Start disabled and shrink the browser
    protected override void Awake()
    {
        base.Awake();

        // The Container setter enables the browser when a container is set.
        enabled = false;
        
        // Painful adjustments to align and scale border sprite for container browser
        transform.localPosition *= 0.6666667f;
        transform.localScale    *= 0.6666667f;
    }

    // Lay out the cards that can be browsed
    public override void ArrangeCards()
    {
        // Copied so the filtering below never changes the container's own lists.
        cardsToArrange = new List<Card>(viewTrash ? trash : cards); // Copy that

        // RemoveAt(i--) steps back one, so the element that moves into slot i is still tested.
        if(targetingAbility)
        {
       		// We want to see the subset of cards we can choose from
        	for(int i = 0; i < cardsToArrange.Count; ++i)
        		if(!targetingAbility.CanTarget(cardsToArrange[i]))
        			cardsToArrange.RemoveAt(i--);
        }

        // The last browsed card is selected. With none left, the previous selection stays.
        if(cardsToArrange.Count > 0)
            SelectedCard = cardsToArrange[cardsToArrange.Count - 1].view;

        foreach(var c in cardsToArrange)
        {
        	c.view.Enabled           = true; // Enable CardClick, and re-add back into overlay box layer 
        	c.view.interactable      = true; // Interactable influences raycast blocking
        	c.view.MoveToContainer(false); // Should recalculate position for us
        }
    }

    // As opposed to pushing the cards into the parent container view
    public override void CardViewArrived(CardView c)
    {
        c.Enabled = true;
        c.interactable = true;
    }

    // Position of a card within the browsed subset
    protected override Vector3 PointForSlot(int slot, bool inTrash = false)
    {
        // slot indexes the container's list and is remapped to the browsed subset. Cards outside
        // the subset keep their position.
        var cards = inTrash ? this.trash : this.cards;

        Card card = cards[slot];
        if(!cardsToArrange.Contains(card))
            return card.view.transform.localPosition;

        slot      = cardsToArrange.IndexOf(card);
        int count = cardsToArrange.Count;

        // Adjust spacing
        float spacing = maxSize / count;
        if(spacing > defaultSpacing)
            spacing = defaultSpacing;

        // Shifts when the deck size (centers) whether its odd or even
        float initial  = 0f;
        int   wrongWay = 1;
        if(count % 2 == 0) // even
        {
            initial  = spacing * 0.5f;
            wrongWay = 0;
        }
            
        int halfCeil = Mathf.CeilToInt(count * 0.5f);

        // Same centring as HandView. For 4 cards, spacing 200/4 = 50 is capped to 25, giving
        // -37.5, -12.5, 12.5, 37.5.
        float start    = initial - spacing * ((float)halfCeil - wrongWay);
        // The selected card is lifted to count * 0.1, and the others rise toward it from both
        // ends. For 5 cards with selection 2, y is 0, 0.05, 0.5, 0.05, 0.
        Vector3 result = new Vector3(start + spacing * slot, 0f, 0f);

        // Stack the cards around the selected card
        if(slot == selectedIndex)
            result.y = count * 0.05f * 2f;
        else if(slot < selectedIndex)
            result.y = slot * 0.05f;
        else
            result.y = (count - 1 - slot) * 0.05f;

        return result;
    }

    // Callbacks
    public event Action<ContainerBrowserView> OnClosed;

    // Try to disable ourselves
    public override CardContainer  Container
    {
        get
        {
            return base.Container;
        }
        set
        {
            // Takes the container away from its current view and remembers that view for
            // EndBrowsing.
            if(value)
			{
                previousContainerView = value.view;
                previousContainerView.Container = null;
                enabled = true; // so we have a chance to let our super do stuff first (HiveView shouldn't be visible, etc.)
			}
            else
                enabled = false;
            base.Container = value;
        }
    }

    protected override void ContainerChangeHandler(CardContainer container, Card card, ContainerOperation op){ ArrangeCards(); }

    // Share and recompose with an orientated mouse over
	public CardView SelectedCard 
    {
        get {return selectedCard;}
        set
        {
            if(cardsToArrange == null)
                return;

            // A card outside the browsed subset clears the selection.
            if(!value || !cardsToArrange.Contains(value.Card))
            {
                selectedCard = null;
                return;
            }

            selectedCard  = value;
            selectedIndex = cardsToArrange.IndexOf(value.Card);
        }
    }
    public void MoveSelection(CardView cardView)
    {
        if(!cardView)
            return;

        if(!cardsToArrange.Contains(cardView.Card))
            return;

        selectedIndex = cardsToArrange.IndexOf(cardView.Card);
        // Hovering another card moves selectedIndex for layout but drops selectedCard.
        if(cardView != selectedCard)
            SelectedCard = null;

        foreach(var c in cardsToArrange)
            c.view.transform.localPosition = PointForCard(c);
    }

    // Alway restore these attributes when disabled        
    void OnDisable()
    {
        // Runs on every disable, including when Container is set to null.
        viewTrash        = false;
        selectedCard     = null;
        targetingAbility = null;
    }
    // Hand the container back to its previous view and close
    public void EndBrowsing() 
    {
        // Must come before Container = null, which clears the container field.
        if(previousContainerView)
            previousContainerView.Container = container;
        
        Container = null;
        previousContainerView = null;

        if(OnClosed != null)
            OnClosed(this);
    }
}

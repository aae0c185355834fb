/*
 * Browses a library of cards from every expansion, narrowed step by step: first an expansion, then
 * the NORTEC or ENEMY side, then troop or item, then a wave or an item trait. OnEnable loads one
 * card asset per ID, sorts them and calls Refresh. Refresh filters allCards into cardsToShow with
 * MeetsCriteria, rebuilds the breadcrumb buttons from the chosen levels and rebuilds the category
 * buttons for the next level down. Every category or crumb click only changes the selected fields
 * and calls Refresh again. One card at a time is shown as a copy under cardPosition; Prev and Next
 * move through it with wraparound, and a double click zooms it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CardLibraryMenu : Menu
{
	public enum NortecOrEnemy
	{
		NONE,
		NORTEC,
		ENEMY
	}
	
	public enum ItemOrTroop
	{
		NONE,
		ITEM,
		TROOP
	}
	
	/// <summary>
	/// Two left-button releases closer together than this many seconds of unscaled real time count
	/// as a double click on the shown card.
	/// </summary>
	private const float doubleClickTime = 0.30f;
	
	public UnityEngine.UI.Button categoryTemplate;
	/// <summary>
	/// The hidden category template stays as child 0 of this parent, so clearing removes only
	/// children from index 1 on.
	/// </summary>
	private Transform categoryParent;

	public UnityEngine.UI.Button breadcrumbTemplate;
	/// <summary>
	/// Child 0 is the breadcrumb template itself, kept as the visible root crumb.
	/// </summary>
	private Transform breadcrumbParent;

	public UnityEngine.UI.Text indexText;
	public Transform cardPosition;
	public UnityEngine.UI.Image zoomOverlay;
	/// <summary>
	/// One loaded card asset per ID from every expansion, sorted; cleared in OnDisable.
	/// </summary>
	private List<Card> allCards = new List<Card>();
	/// <summary>
	/// The subset of allCards that passes MeetsCriteria; currentIndex indexes into this list.
	/// </summary>
	private List<Card> cardsToShow = new List<Card>();
	private List<Expansion> expansions;
	
	/// <summary>
	/// Button i selects wave i + 1, which is matched against Card.wave.
	/// </summary>
	private string[] WaveNames = new string[]{"WAVE 1", "WAVE 2", "WAVE 3"};
	private ItemTrait[] Traits = new ItemTrait[]{ItemTrait.ARMOR, ItemTrait.EQUIPMENT, ItemTrait.INSTANT, ItemTrait.MEDICAL, ItemTrait.TECHNOLOGY, ItemTrait.WEAPON};
	
	/// <summary>
	/// A live copy of the shown card, not the loaded asset, so it is matched to list entries by id
	/// rather than by reference.
	/// </summary>
	private Card currentCard;
	private CardView currentView;
	private int currentIndex;
	private Expansion selectedExpansion;
	private NortecOrEnemy selectedNortecOrEnemy = NortecOrEnemy.NONE;
	/// <summary>
	/// Null means no wave filter.
	/// </summary>
	private int? selectedWave;
	private ItemOrTroop selectedItemOrTroop = ItemOrTroop.NONE;
	private ItemTrait selectedTrait = ItemTrait.NONE;

	private float lastClickTime;
	/// <summary>
	/// The card under the cursor at the last left-button press; on release it must equal
	/// currentView for a double click to zoom.
	/// </summary>
	private CardView clickedCard;
	private CardView zoomedCard;
	public LayerMask cardLayerMask;

	/// <summary>
	/// Clears every filter level, which returns the browser to the expansion list; callers follow
	/// with Refresh to rebuild the lists.
	/// </summary>
	private void ResetSelection()
	{
		selectedExpansion = null;
		selectedNortecOrEnemy = NortecOrEnemy.NONE;
		selectedWave = null;
		selectedItemOrTroop = ItemOrTroop.NONE;
		selectedTrait = ItemTrait.NONE;
	}

	protected override void Awake ()
	{
		base.Awake();
		categoryParent = categoryTemplate.transform.parent;
		// The template is only a source for clones; hidden, it still occupies child index 0.
		categoryTemplate.gameObject.SetActive(false);

		breadcrumbParent = breadcrumbTemplate.transform.parent;
		// The breadcrumb template is not hidden; it serves as the root crumb, and its click clears
		// every filter.
		breadcrumbTemplate.GetComponentInChildren<UnityEngine.UI.Text>().text = "CARDS>";
		
		breadcrumbTemplate.onClick.AddListener(
			delegate() {
		 		ResetSelection();
				Refresh();
			}
		);
	}
	protected override void Update()
	{
		// A press records which card, if any, is under the cursor, casting from the menu camera up
		// to 500 units against cardLayerMask only.
		if(Input.GetMouseButtonDown(0))
		{
			Ray ray = MenuController.instance.menuCam.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			if(Physics.Raycast(ray, out hit, 500f, (int)cardLayerMask))
			{
				clickedCard = hit.transform.GetComponent<CardView>();
			}
		}

		if(Input.GetMouseButtonUp(0))
		{
			// A release zooms only if it comes within doubleClickTime of the previous release, the
			// press hit the card on display and nothing is zoomed yet. lastClickTime is updated on
			// every release, whether or not it zoomed.
			if((Time.realtimeSinceStartup - lastClickTime < doubleClickTime)
			   && clickedCard && !zoomedCard
			   && clickedCard == currentView)
			{
				Zoom();
			}
			lastClickTime = Time.realtimeSinceStartup;
		}

		base.Update ();
	}

	/// <summary>
	/// Needs a current card view. The component returned by FullZoom is disabled, the overlay is
	/// shown and the original view is hidden until CloseZoom.
	/// </summary>
	public void Zoom()
	{
		zoomedCard = currentView;
		zoomedCard.FullZoom(true).enabled = false;
		zoomOverlay.gameObject.SetActive(true);
		currentView.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Even with nothing zoomed it hides the overlay and re-shows currentView, so currentView must
	/// be set.
	/// </summary>
	public void CloseZoom()
	{
		if(zoomedCard)
		{
			zoomedCard.FullZoomOut(true);
			zoomedCard = null;
		}
		zoomOverlay.gameObject.SetActive(false);
		currentView.gameObject.SetActive(true);
	}

	private void AddCategory(string name, UnityEngine.Events.UnityAction action)
	{
		// Clones the hidden template and parents it with worldPositionStays false, so the clone
		// keeps its UI layout values under the new parent.
		GameObject gbj = (GameObject)Instantiate(categoryTemplate.gameObject);
		gbj.SetActive(true);
		gbj.transform.SetParent(categoryParent, false);
		gbj.GetComponentInChildren<UnityEngine.UI.Text>().text = name;
		gbj.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(action);
	}
	
	private void AddCrumb(string name, UnityEngine.Events.UnityAction action)
	{
		GameObject gbj = (GameObject)Instantiate(breadcrumbTemplate.gameObject);
		gbj.SetActive(true);
		gbj.transform.SetParent(breadcrumbParent, false);
		UnityEngine.UI.Text text = gbj.GetComponentInChildren<UnityEngine.UI.Text>();
		// Every crumb label ends with ">", matching the root "CARDS>" crumb.
		text.text = name + ">";
		gbj.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(action);
	}

	/// <summary>
	/// The order matters: ListCards must run first, because ListCategories offers ENEMY, NORTEC,
	/// TROOP or ITEM only when cardsToShow holds a matching card.
	/// </summary>
	private void Refresh()
	{
		ListCards();
		UpdateBreadcrumbs();
		ListCategories();
	}
	
	private void UpdateIndexText()
	{
		// Shows a 1-based position. For example, index 2 of 7 cards reads "3/7 ", and an empty
		// list reads "0/0 " rather than "1/0 ".
		indexText.text = string.Format("{0}/{1} ", cardsToShow.Count > 0 ? currentIndex + 1 : 0, cardsToShow.Count);
	}

	private void UpdateBreadcrumbs()
	{
		// SetParent(null) detaches the crumb so childCount drops at once. Destroy only takes
		// effect later in the frame, so without the detach this loop would keep seeing the same
		// child.
		while(breadcrumbParent.childCount > 1)
		{
			Transform crumb = breadcrumbParent.GetChild(1);
			crumb.SetParent(null);
			Destroy(crumb.gameObject);
		}

		// Each crumb's click keeps its own level's choice and clears only the levels below it.
		// Wave and trait choices never get a crumb of their own.
		if(selectedExpansion)
		{
			AddCrumb(selectedExpansion.title.ToUpper(), delegate(){
				selectedNortecOrEnemy = NortecOrEnemy.NONE;
				selectedWave = null;
				selectedItemOrTroop = ItemOrTroop.NONE;
				selectedTrait = ItemTrait.NONE;
				Refresh();
			});
			if(selectedNortecOrEnemy != NortecOrEnemy.NONE)
			{
				AddCrumb(selectedNortecOrEnemy.ToString(), delegate(){
					selectedWave = null;
					selectedItemOrTroop = ItemOrTroop.NONE;
					selectedTrait = ItemTrait.NONE;
					Refresh();
				});
				// A troop or item crumb exists only on the NORTEC branch, since enemies go
				// straight to waves.
				if(selectedNortecOrEnemy == NortecOrEnemy.NORTEC &&
				   selectedItemOrTroop != ItemOrTroop.NONE)
				{
					AddCrumb(selectedItemOrTroop.ToString(), delegate(){
						selectedTrait = ItemTrait.NONE;
						selectedWave = null;
						Refresh();
					});
				}
			}
		}
	}

	private void ListCategories()
	{
		// Removes the same way as the breadcrumbs, leaving the template at child 0.
		while(categoryParent.childCount > 1)
		{
			Transform cat = categoryParent.GetChild(1);
			cat.SetParent(null);
			Destroy(cat.gameObject);
		}

		// Chooses which level to offer next from the deepest choice already made.
		if(selectedExpansion == null)
		{
			foreach(Expansion e in expansions)
			{
				// A loop-local copy, so each delegate captures its own expansion rather than a
				// shared loop variable.
				Expansion exp = e;
				AddCategory(e.title.ToUpper(), delegate(){
					selectedExpansion = exp;
					Refresh();
				});
			}
		}
		else if(selectedNortecOrEnemy == NortecOrEnemy.NONE)
		{
			// At this level cardsToShow is the whole expansion minus division and resource cards,
			// so a side is offered only if the expansion has cards of it. Find returns null when
			// nothing matches, which the Unity object test treats as false.
			if(cardsToShow.Find(c => c.type == CardType.HIVE))
			{
				AddCategory("ENEMY", delegate(){
					selectedNortecOrEnemy = NortecOrEnemy.ENEMY;
					Refresh();
				});
			}
			
			if(cardsToShow.Find(c => c.type == CardType.ITEM || c.type == CardType.TROOP))
			{
				AddCategory("NORTEC", delegate(){
					selectedNortecOrEnemy = NortecOrEnemy.NORTEC;
					Refresh();
				});
			}
		}
		else if(selectedNortecOrEnemy == NortecOrEnemy.ENEMY ||
		        (selectedNortecOrEnemy == NortecOrEnemy.NORTEC &&
		 selectedItemOrTroop == ItemOrTroop.TROOP))
		{
			// Enemies and NORTEC troops both get the wave buttons. wave is a per-iteration local,
			// so button i sets wave i + 1.
			for(int i = 0; i < WaveNames.Length; ++i)
			{
				int wave = i + 1;
				AddCategory(WaveNames[i], delegate(){
					selectedWave = wave;
					Refresh();
				});
			}
		}
		else if(selectedItemOrTroop == ItemOrTroop.NONE)
		{
			if(cardsToShow.Find(c => c.type == CardType.TROOP))
			{
				AddCategory("TROOP", delegate(){
					selectedItemOrTroop = ItemOrTroop.TROOP;
					Refresh();
				});
			}
			
			if(cardsToShow.Find(c => c.type == CardType.ITEM))
			{
				AddCategory("ITEM", delegate(){
					selectedItemOrTroop = ItemOrTroop.ITEM;
					Refresh();
				});
			}
		}
		else if(selectedItemOrTroop == ItemOrTroop.ITEM)
		{
			for(int i = 0; i < Traits.Length; ++i)
			{
				// A per-iteration copy, so each button captures its own trait.
				ItemTrait trait = Traits[i];
				AddCategory(trait.ToString(), delegate(){
					selectedTrait = trait;
					Refresh();
				});
			}
		}
	}

	/// <summary>
	/// Follows the same drill-down as ListCategories and rejects a card as soon as it fails a
	/// chosen level. Division and resource cards never pass. Example with an expansion, NORTEC,
	/// TROOP and wave 2 chosen: a troop from that expansion with wave 2 passes, while a wave-1
	/// troop or any item fails.
	/// </summary>
	private bool MeetsCriteria(Card c)
	{
		//Fun base cases
		if(c.type == CardType.DIVISION ||
		   c.type == CardType.RESOURCE)
		{
			return false;
		}
		else if(selectedExpansion == null) //Needs to be before expansion.contains, but nothing above here is expansion based.
		{
			return true;
		}
		else if(!selectedExpansion.Contains(c.id))
		{
			return false;
		}
		else if(selectedNortecOrEnemy == NortecOrEnemy.NONE)
		{
			return true;
		}
		else if(selectedNortecOrEnemy == NortecOrEnemy.ENEMY)
		{
			if(c.type != CardType.HIVE)
			{
				return false;
			}
			if(selectedWave == null)
			{
				return true;
			}
			return c.wave == selectedWave;
		}
		// Reaching this point means NORTEC is selected.
		if(c.type != CardType.ITEM && c.type != CardType.TROOP)
		{
			return false;
		}
		else if(selectedItemOrTroop == ItemOrTroop.NONE)
		{
			return true;
		}
		else if(selectedItemOrTroop == ItemOrTroop.TROOP)
		{
			if(c.type != CardType.TROOP)
			{
				return false;
			}
			if(selectedWave == null)
			{
				return true;
			}
			return c.wave == selectedWave;
		}
		// Reaching this point means ITEM is selected, so only the trait filter remains.
		if(c.type != CardType.ITEM)
		{
			return false;
		}
		
		NortecCard nc = c as NortecCard;
		
		if(selectedTrait == ItemTrait.NONE)
		{
			return true;
		}
		return nc.traits.Contains(selectedTrait);
	}

	/// <summary>
	/// If the current card still passes the new filter, it stays in view, matched by id. Otherwise
	/// the view starts again at the first card.
	/// </summary>
	private void ListCards()
	{
		cardsToShow.Clear();
		foreach(Card card in allCards)
		{
			if(MeetsCriteria(card))
			{
				cardsToShow.Add(card);
			}
		}
		if(currentCard)
		{
			currentIndex = cardsToShow.FindIndex(c => c.id == currentCard.id);
			if(currentIndex < 0)
			{
				currentIndex = 0;
			}
		}
		else
		{
			currentIndex = 0;
		}
		OnCardChanged();
	}

	/// <summary>
	/// Wraps currentIndex in both directions. With 5 cards, -1 becomes 4 and 5 becomes 0. With no
	/// cards the index becomes 0 and nothing is shown.
	/// </summary>
	private void OnCardChanged()
	{
		if(currentIndex < 0)
		{
			currentIndex = Mathf.Max(cardsToShow.Count - 1, 0);
		}
		else if(currentIndex >= cardsToShow.Count)
		{
			currentIndex = 0;
		}

		Card newCard = null;
		if(currentIndex < cardsToShow.Count)
		{
			newCard = cardsToShow[currentIndex];
		}

		// The previous copy is destroyed before a new one is made, so only one card view exists at
		// a time.
		if(currentView)
		{
			Destroy(currentView.gameObject);
			currentView = null;
			currentCard = null;
		}
		if(!newCard)
		{
			UpdateIndexText();
			return;
		}

		// The copy, not the loaded asset, is parented and scaled, so allCards entries stay
		// untouched.
		currentCard = (Card)Instantiate(newCard);
		currentView = currentCard.view;
		currentView.enabled = false;
		currentCard.enabled = false;
		Transform t = currentView.transform;

		t.SetParent(cardPosition);
		t.localPosition = Vector3.zero;
		t.localEulerAngles = new Vector3(270, 0, 0);
		// Scales by 2.8 times the screen's aspect relative to 16:9. On a 16:9 screen the factor is
		// 2.8; on a 4:3 screen it is 2.8 × 1.333 / 1.778 ≈ 2.1.
		t.localScale = t.localScale * 2.8f * ((1.0f * Screen.width / Screen.height) / (16.0f / 9.0f));
		UpdateIndexText();
	}
	
	/// <summary>
	/// Drops allCards, undoes any zoom and destroys the shown copy before calling
	/// Resources.UnloadUnusedAssets, because assets still referenced would not be unloaded. It also
	/// turns off the Card.onlyInitView flag set in OnEnable.
	/// </summary>
	void OnDisable()
	{
		//Free them up
		allCards.Clear();
		
		if(zoomedCard)
		{
			zoomedCard.FullZoomOut(true);
			zoomedCard = null;
			currentView.gameObject.SetActive(true);
			zoomOverlay.gameObject.SetActive(false);
		}

		if(currentView)
		{
			Destroy(currentView.gameObject);
		}
		currentCard = null;
		currentView = null;
		Resources.UnloadUnusedAssets();
		Card.onlyInitView = false;
	}
	
	/// <summary>
	/// Collects card IDs from every expansion into one list, loads each card asset from its path
	/// and sorts the result by Card's own ordering.
	/// </summary>
	void OnEnable()
	{
		expansions = ExpansionManager.AllExpansions();
		List<CardID> cardIDs = new List<CardID>();
		foreach(Expansion exp in expansions)
		{
			exp.GetAllCardIDs(cardIDs);
		}
		
		allCards.Clear();
		for(int i = 0; i < cardIDs.Count; i++)
		{
			allCards.Add(Resources.Load<Card>(Card.PathForID(cardIDs[i])));
		}
		
		//Order them & select the first
		allCards.Sort();
		ResetSelection();
		// Set before Refresh, so it is already on when the first card copy is instantiated.
		Card.onlyInitView = true;
		currentIndex = 0;
		Refresh();
	}

	/// <summary>
	/// Prev and Next rely on OnCardChanged to wrap the index. The zoomed variants close the zoom,
	/// move and then zoom again, because OnCardChanged destroys the copy that the zoom belongs to.
	/// </summary>
	public override void OnButtonClick( string buttonName)
	{
		if(buttonName == "Prev")
		{
			currentIndex--;
			OnCardChanged();
		}
		else if(buttonName == "Next")
		{
			currentIndex++;
			OnCardChanged();
		}
		else if(buttonName == "PrevZoom")
		{
			CloseZoom();
			currentIndex--;
			OnCardChanged();
			Zoom();
		}
		else if(buttonName == "NextZoom")
		{
			CloseZoom();
			currentIndex++;
			OnCardChanged();
			Zoom();
		}
		else
		{
			base.OnButtonClick(buttonName);
		}
	}
}

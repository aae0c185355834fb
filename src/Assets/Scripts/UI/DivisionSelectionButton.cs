/*
 * Drives one selectable division tile. A click toggles a selected flag whose glow fades in or out.
 * Pressing shows a zoomed card view of the tile's division, which is removed on release or when
 * the pointer leaves. The zoomed view sits in a static field that every instance shares, so a new
 * press first destroys any zoom left by another tile. Dialogs set division to fill the tile and
 * read selected to learn what was picked.
 */
using UnityEngine;
using UnityEngine.UI;

public class DivisionSelectionButton : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerUpHandler, UnityEngine.EventSystems.IPointerExitHandler, UnityEngine.EventSystems.IDragHandler
{
	public Image icon;
	public Image selectionGlow;
	public Text buttonTitle;

	private bool _selected = false;
	private Division _division;

	protected static CardView zoomedView;

	// Use this for initialization
	void Awake () {
		Button thisButton = this.GetComponent<Button>();
		// When the prefab is active, Awake runs inside Instantiate, so Toggle is registered before
		// any listener a dialog adds afterwards, and selected already holds the new state when
		// those listeners run.
		thisButton.onClick.AddListener(Toggle);
        thisButton.navigation = new Navigation { mode = Navigation.Mode.None };
	}

	void OnEnable()
	{
		// A zero duration snaps the glow to the stored state when the tile is shown again, instead
		// of fading it.
		selectionGlow.CrossFadeAlpha(_selected ? 1f : 0f, 0f, true);
	}

	void Toggle()
	{
		this.selected = !this.selected;
	}

	public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
	{
		if (zoomedView)
		{
			Object.Destroy(zoomedView.gameObject);
			zoomedView = null;
		}

		// A tile whose division was never set, such as the lobby's random tile, shows no zoom.
		if (division)
		{
            zoomedView = DivisionView.InstaZoom (division);
		}
	}
	public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
	{
		if (zoomedView)
		{
			Object.Destroy(zoomedView.gameObject);
			zoomedView = null;
		}
	}
	public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
	{
        if (zoomedView)
        {
            Object.Destroy(zoomedView.gameObject);
            zoomedView = null;
        }
	}
	public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
	{
		
	}

	public bool selected
	{
        get { return _selected; }
		set
		{
            _selected = value;
            selectionGlow.CrossFadeAlpha(_selected ? 1f : 0f, 0.3f, true);
		}
	}
	public bool interactable
	{
		get { return this.GetComponent<Button>().interactable; }
		set { this.GetComponent<Button>().interactable = value;; }
	}
	public Division division
	{
		get { return _division; }
		set {
            _division = value;
            // The value must not be null, because its title and icon are read straight away.
            buttonTitle.text = _division.title.ToUpper();
            icon.sprite = _division.squareIcon;
            if (value.id == CardID.PSYCHOGENICS_LAB)
            {
                buttonTitle.resizeTextMaxSize = 24;
            }
		}
	}
}

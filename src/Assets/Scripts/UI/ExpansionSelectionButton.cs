/*
 * One selectable expansion tile. A click toggles the selected flag and fades the glow. Assigning
 * Expansion fills the upper-case title and uses the cover art as the icon.
 * ExpansionSelectionDialog reads selected on each tile to build its list of picks. The pointer
 * handlers are empty, so there is no press-to-zoom here, and this class's static zoomedView is
 * separate from the division tile's.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExpansionSelectionButton : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerUpHandler, UnityEngine.EventSystems.IPointerExitHandler {
    public Image icon;
    public Image selectionGlow;
    public Text buttonTitle;

    private bool _selected = false;
    private Expansion expansion;

    protected static CardView zoomedView;

    // Use this for initialization
    void Awake()
    {
        Button thisButton = this.GetComponent<Button>();
        thisButton.onClick.AddListener(Toggle);
        thisButton.navigation = new Navigation { mode = Navigation.Mode.None };
    }

    void OnEnable()
    {
        // A zero duration snaps the glow to the stored state when the tile is shown again.
        selectionGlow.CrossFadeAlpha(_selected ? 1f : 0f, 0f, true);
    }

    void Toggle()
    {
        this.selected = !this.selected;
    }

    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
    }
    public void OnPointerUp(UnityEngine.EventSystems.PointerEventData eventData)
    {
    }
    public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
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
        set { this.GetComponent<Button>().interactable = value; ; }
    }
    public Expansion Expansion
    {
        get { return expansion; }
        set
        {
            expansion = value;
            buttonTitle.text = expansion.title.ToUpper();
            // Only this expansion's title has its largest auto-sized font size capped at 24.
            if (expansion.id == ExpansionID.PSYCHOGENICS)
            {
                buttonTitle.resizeTextMaxSize = 24;
            }
            icon.sprite = expansion.coverArt;
        }
    }
}

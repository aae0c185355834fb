/*
 * One row in a list of network rooms. Assigning roomInfo fills the name, player-count and
 * difficulty labels from the Photon RoomInfo. It also adds one icon for each non-core expansion
 * named in the room's properties. selected makes the row look highlighted by copying the
 * highlighted colour into the normal colour, and keeps the previous normal colour to restore on
 * deselect.
 */
using UnityEngine;
using UnityEngine.UI;

public class GamePanel : XenoButton {
    public Text nameLabel;
    public Text playersLabel;
    public Text difficultyLabel;
    public RectTransform expansionsHolder;
    public Image xpIconPrefab;

    private RoomInfo _roomInfo;
    private bool _selected;
    private Color normalColor;

    public bool selected
    {
        get { return _selected; }
        set {
            _selected = value;

            Button button = GetComponent<Button>();
            if (_selected)
            {
                ColorBlock colors = button.colors;
                normalColor = button.colors.normalColor;
                colors.normalColor = button.colors.highlightedColor;
                button.colors = colors;
            }
            else
            {
                ColorBlock colors = button.colors;
                colors.normalColor = normalColor;
                button.colors = colors;
            }
        }
    }

    public RoomInfo roomInfo
    {
		get { return _roomInfo; }
		set
		{
			_roomInfo = value;
            // Only the text before the first "---" is shown, so a room named "alpha---x1" reads
            // ALPHA.
            nameLabel.text = _roomInfo.name.Split(new string[]{"---"}, System.StringSplitOptions.None)[0].ToUpper();
            playersLabel.text = _roomInfo.playerCount + "/" + _roomInfo.maxPlayers + " PLAYERS";
            // The difficulty property is an int that is cast to a GameDifficulty name. The
            // expansions property is a comma-separated list of expansion ids, and any non-numeric
            // entry makes int.Parse throw.
            int intDifficulty = (int)_roomInfo.customProperties["difficulty"];
            difficultyLabel.text = ((GameDifficulty)intDifficulty).ToString();

            string expansionString = (_roomInfo.customProperties["expansions"] as string);

            string[] allIds = expansionString.Split(',');
            foreach(string idString in allIds)
            {
                int idNumber = int.Parse(idString);
                ExpansionID id = (ExpansionID)idNumber;
                if (id != ExpansionID.CORE_GAME)
                {
                    Image newButton = GameObject.Instantiate(xpIconPrefab);
                    newButton.rectTransform.SetParent(expansionsHolder, false);
                    newButton.sprite = ExpansionManager.GetByID(id).icon;
                }
            }
		}
    }
}

/*
 * Lists joinable network rooms as a scrolling column of selectable panels and joins the chosen
 * one. RefreshView rebuilds the panels from the room list, optionally fetching it again, and keeps
 * only rooms whose name contains the filter text, ignoring case. Typing in the filter only records
 * the time; FixedUpdate rebuilds from the cached list once a second passes with no further edits.
 * A successful join moves on to the lobby, and a failed one fetches the list again.
 */
using UnityEngine;
using System.Collections.Generic;

public class JoinGameMenu : Menu
{
	public GameObject panelPrefab;
	public UnityEngine.UI.ScrollRect scrollRect;
	public UnityEngine.UI.Button joinGameButton;
	public RectTransform contentPanel;
	public UnityEngine.UI.InputField filterField;
	
	/// <summary>
	/// Zero means no filter change is pending; any other value is the real time of the last edit.
	/// </summary>
	protected float lastFilterChange = 0.0f;
	private GamePanel selectedPanel;
	private List<GamePanel> gamePanels = new List<GamePanel>();
	private List<RoomInfo> availableGames = new List<RoomInfo>();
	protected string filterString = string.Empty;
	
	void OnEnable()
	{
		RefreshView();
		filterField.text = filterString = string.Empty;
		lastFilterChange = 0.0f;
	}
	
	private void SelectPanel(GamePanel gp)
	{
		if(selectedPanel)
		{
			selectedPanel.selected =  false;
		}
		selectedPanel = gp;
		selectedPanel.selected = true;
		if(selectedPanel)
		{
			joinGameButton.interactable = true;
		}
	}

	public override void OnButtonClick( string buttonName)
	{
		if(buttonName == "JoinGame")
		{
			joinGameButton.interactable = false;
			PhotonNetwork.JoinRoom(selectedPanel.roomInfo.name);
		}
		
		else
		{
			base.OnButtonClick(buttonName);
		}
	}
	
	//####################################################################

	void FixedUpdate()
	{
		// This debounces the filter. An edit at 10.2 s triggers a rebuild at the first fixed step
		// after 11.2 s, and each further edit pushes that back.
		if(lastFilterChange != 0.0f && Time.realtimeSinceStartup - lastFilterChange > 1.0f)
		{
			lastFilterChange = 0.0f;
			RefreshView(false);
		}
	}
	
	public void RefreshView(bool refreshFromNet = true)
	{
		// The old selection's panel is about to be destroyed, so the selection and the Join button
		// are reset.
		selectedPanel = null;
		joinGameButton.interactable = false;
		StatusPanel.ShowMessage("Refreshing Games List...");
		ClearPanels();
		if(refreshFromNet)
		{
			availableGames = new List<RoomInfo>(PhotonNetwork.GetRoomList());
		}
		float distance = 0;
		float anchor = 0;
		for(int i = 0; i < availableGames.Count; ++i)
		{
			RoomInfo r = availableGames[i];
			//Filter
			if(!r.name.ToLower().Contains(filterString.ToLower()))
			{
				continue;
			}
			
			GameObject panel = Instantiate(panelPrefab);
			GamePanel gamePanel = panel.GetComponent<GamePanel>();
			gamePanels.Add(gamePanel);
			gamePanel.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
             {
				SelectPanel(gamePanel);
             });
			
			gamePanel.roomInfo = r;
			panel.transform.SetParent(contentPanel.transform, false);
			RectTransform rowRectTransform = panel.GetComponent<RectTransform>();
			// Each row after the first sits 1.2 row heights below the prefab's own anchored y. For
			// example, rows 40 high with an anchor of -20 put row 2 at -20 - 48 × 2 = -116.
			distance = rowRectTransform.sizeDelta.y * 1.2f;
			anchor = rowRectTransform.anchoredPosition.y;
			int row = gamePanels.Count - 1;
			if(row == 0)
			{
				continue;
			}
			
			rowRectTransform.anchoredPosition = new Vector2(rowRectTransform.anchoredPosition.x, anchor - distance * row);
		}
		// sizeDelta is zeroed first, so the corners measure the base view height. The content is
		// then sized to the rows' extent plus half a row gap, minus that view height.
		contentPanel.sizeDelta = Vector2.zero;
		Vector3[] panelCorners = new Vector3[4];
		contentPanel.GetLocalCorners(panelCorners);
		float viewHeight = panelCorners[1].y - panelCorners[0].y;
		
		float height = Mathf.Abs(anchor + (distance * gamePanels.Count));
		height = height - viewHeight + (distance / 2.0f);
		contentPanel.sizeDelta = new Vector2(0, height);
		scrollRect.verticalNormalizedPosition = 1.0f;
		// The count covers every room in the list, including those hidden by the filter.
		StatusPanel.ShowMessage("Total available Games found: " + availableGames.Count);
	}
	
	public void FilterChanged(string filter)
	{
		filterString = filter;
		lastFilterChange = Time.realtimeSinceStartup;
	}
	
	private void ClearPanels()
	{
		// Removes and destroys panels from the front until the list is empty, so gamePanels never
		// keeps references to destroyed panels.
		while(gamePanels.Count > 0)
		{
			GamePanel g = gamePanels[0];
			gamePanels.Remove(g);
			Destroy(g.gameObject);
		}
	}

	protected void OnJoinedRoom()
	{
		Debug.Log("OnJoinedRoom");
		nextMenu = "GameLobby";
		AnimateExit();
	}
	/// <summary>
	/// Re-enables Join, then refetches the room list, since the chosen room may no longer be
	/// joinable.
	/// </summary>
	protected void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		Debug.Log("Can't join Room.");
		joinGameButton.interactable = true;
		StatusPanel.ShowMessage("Cannot join Game.");
		RefreshView();
	}
}

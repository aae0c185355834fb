/*
 * Draws an immediate-mode debug panel for the achievements of the AchievementManager found in the
 * scene. A top row of buttons opens the platform achievements UI, resets achievements and reloads
 * the first scene. Below it, a scrolling list shows one row per achievement with a progress slider
 * and an Update button. Moving a slider sets progressPercent, and AchievementManager.Award is
 * called only when that row's Update button is pressed.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class AchievementTester : MonoBehaviour
{
    private const float FontSizeMult = .04f;

    private AchievementManager manager;
    private Vector2 scrollPos;

    private void Start()
    {
        manager = FindObjectOfType<AchievementManager>();
    }

    private void OnGUI()
    {
        // Start looks the manager up once, so if none exists at that point the panel is never
        // drawn.
        if (!manager) return;

        // Font size scales with screen height: 0.04 times a 1080-pixel-high screen gives 43.2,
        // which the int cast truncates to 43.
        GUI.skin.button.fontSize = (int)(FontSizeMult * Screen.height);
        GUI.skin.button.padding = new RectOffset(10, 10, 10, 10);
        GUI.skin.label.fontSize = (int)(FontSizeMult * Screen.height);

        GUI.skin.horizontalSlider.fixedHeight = 30;
        GUI.skin.horizontalSliderThumb.fixedHeight = 30;
        GUI.skin.horizontalSliderThumb.fixedWidth = 30;
        GUI.skin.verticalScrollbar.fixedWidth = 30;
        GUI.skin.verticalScrollbarThumb.fixedWidth = 30;

        GUILayout.BeginVertical(GUILayout.ExpandWidth(true));

        GUILayout.BeginHorizontal();

        if (GUILayout.Button("Show Achievements UI")) Social.ShowAchievementsUI();
        GUILayout.Space(5);

        if (GUILayout.Button("Reset Achievements")) AchievementManager.ResetAchievements();
        GUILayout.Space(5);

        if (GUILayout.Button("Reload Scene")) SceneManager.LoadScene(0);

        GUILayout.EndHorizontal();

        GUILayout.Space(30);
        scrollPos = GUILayout.BeginScrollView(scrollPos, GUILayout.ExpandWidth(true));
        foreach (Achievement a in manager.achievements)
        {
            GUILayout.BeginHorizontal(GUILayout.MinHeight(70));

            // Achievements without a name fall back to their id.
            GUILayout.Label(!String.IsNullOrEmpty(a.name) ? a.name : a.id.ToString());
            GUILayout.FlexibleSpace();
            GUILayout.Space(5);
            float progress = GUILayout.HorizontalSlider(a.progressCount, 0, a.toComplete, GUILayout.MinWidth(200), GUILayout.MinHeight(50));
            // Only a moved slider rewrites the percent; with toComplete 10, dragging to 4 gives
            // 0.4.
            if (progress != a.progressCount)
            {
                a.progressPercent = (double)progress / (double)a.toComplete;
            }

            GUILayout.Space(5);
            GUILayout.Label(a.progressPercent.ToString("0.00"));
            GUILayout.Space(5);

            if (GUILayout.Button("Update", GUILayout.ExpandHeight(true))) AchievementManager.Award(a);
            GUILayout.Space(5);
            GUILayout.EndHorizontal();
            GUILayout.Space(10);
        }

        GUILayout.EndScrollView();
        GUILayout.EndVertical();
    }
}

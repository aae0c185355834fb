/*
 * Menu that hosts an options screen: Awake reuses an OptionsScreen found on the first child or
 * instantiates the prefab, parents it under this menu at a fixed offset, and routes its Back
 * button to the standard back navigation.
 */
using UnityEngine;

public class OptionsMenu : Menu 
{
    public OptionsScreen optionsPrefab;
    private OptionsScreen optionsScreen;

    protected override void Awake()
    {
        if (transform.childCount > 0)
        {
            optionsScreen = transform.GetChild(0).GetComponent<OptionsScreen>();
        }
        
        if (!optionsScreen)
        {
            optionsScreen = Instantiate<OptionsScreen>(optionsPrefab);
        }
        
        RectTransform osTransform = optionsScreen.transform as RectTransform;
        osTransform.SetParent(transform, false);
        osTransform.anchoredPosition = new Vector2(0, -76f);

        optionsScreen.OptionsHandler += OptionsHandler;

        base.Awake();
    }

    void OptionsHandler(OptionsScreen os, string buttonName)
    {
        if (buttonName == "Back")
        {
            OnBackButton();
        }
    }
}

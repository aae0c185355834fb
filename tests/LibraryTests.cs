/*
 * Opens the card library from the main menu by taps and checks what it shows at each step while
 * browsing expansions, categories and traits, paging, zooming and leaving. The index text,
 * category and breadcrumb buttons, and the shown or zoomed card are all read back from the live
 * UI. Shown and Zoomed find a CardView under the card position or the menu camera, so null means
 * no card is there.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class LibraryTests : EngineTest
{
    /// <summary>
    /// Lists the labels of the Buttons under the named holder, in hierarchy order; a button without
    /// a Text throws.
    /// </summary>
    static string[] Texts(string holder)
    {
        return Find(holder).GetComponentsInChildren<Button>().Select(b => b.GetComponentInChildren<Text>().text).ToArray();
    }

    /// <summary>
    /// The index text ends in a space, so assertions compare strings such as "1/6 " exactly, or
    /// split on '/' and trim.
    /// </summary>
    static string Index { get { return Find("Index").GetComponent<Text>().text; } }

    static CardView Shown { get { return Find("CardPosition").GetComponentInChildren<CardView>(); } }

    // The full zoom's copy of the card, in front of the menu camera.
    static CardView Zoomed { get { return Find("MenuCam").GetComponentInChildren<CardView>(); } }

    /// <summary>
    /// Checks activeInHierarchy, so the zoom counts as hidden if any parent is inactive.
    /// </summary>
    static bool ZoomShown { get { return Object.FindObjectOfType<CardLibraryMenu>().zoomOverlay.gameObject.activeInHierarchy; } }

    /// <summary>
    /// The first tap lets no time pass, so the second lands within the double-tap window; a 0.3 s
    /// gap, as in TwoTapsTooFarApartDoNotZoom, does not zoom.
    /// </summary>
    static void DoubleTap(CardView view)
    {
        Tap(view.name, 0f);
        Tap(view.name);
    }

    [Fact]
    public void TheLibraryBrowsesEachExpansionByBreadcrumbAndCategory()
    {
        StartApp();
        Tap("CARD LIBRARY");
        Assert.Equal(new[] { "CORE GAME", "PSYCHOGENICS" }, Texts("Categories"));
        Assert.Equal("1/42 ", Index);   // all but divisions and resources; a hive card once per copy in the wave lists
        Tap("CORE GAME");
        Assert.Equal(new[] { "ENEMY", "NORTEC" }, Texts("Categories"));
        Tap("ENEMY");
        Assert.Equal(new[] { "WAVE 1", "WAVE 2", "WAVE 3" }, Texts("Categories"));
        Tap("WAVE 1");
        // Wave 1 holds six cards. PREVIOUS from the first card wraps to 6/6, and NEXT from there
        // wraps back to 1/6.
        Assert.Equal("1/6 ", Index);
        Assert.Equal(CardID.GATHERER, Shown.Card.id);
        Tap("PREVIOUS");
        Assert.Equal("6/6 ", Index);
        Assert.Equal(CardID.OVERSEER, Shown.Card.id);
        Tap("NEXT");
        Assert.Equal("1/6 ", Index);

        // Breadcrumb labels end in '>', and tapping one goes back to that level.
        Tap("CORE GAME>");
        Tap("NORTEC");
        Assert.Equal(new[] { "TROOP", "ITEM" }, Texts("Categories"));
        Tap("ITEM");
        Tap("WEAPON");
        // WEAPON narrows the list by trait but adds no breadcrumb; the trail stops at ITEM.
        Assert.Equal(new[] { "CARDS>", "CORE GAME>", "NORTEC>", "ITEM>" }, Texts("Breadcrumbs"));
        Assert.Equal("1/4 ", Index);
        Assert.Equal(CardID.CHAINSAW, Shown.Card.id);
        Tap("NEXT");
        Assert.Equal(CardID.HEAT_LANCE, Shown.Card.id);
        Tap("NORTEC>");
        Tap("TROOP");
        Tap("WAVE 2");
        Assert.Equal(CardID.EX_MED_BOT, Shown.Card.id);
        Tap("NEXT");
        Assert.Equal(CardID.MED_BOT, Shown.Card.id);
        Tap("CARDS>");
        Assert.Equal(new[] { "CARDS>" }, Texts("Breadcrumbs"));
        // Going back to the root restores the full count of 42.
        Assert.Equal("42", Index.Split('/')[1].Trim());
        NoErrors();
    }

    [Fact]
    public void ADoubleTapZoomsTheCardAndTheZoomPagesThroughTheList()
    {
        StartApp();
        Tap("CARD LIBRARY");
        Tap("CORE GAME");
        Tap("NORTEC");
        Tap("ITEM");
        Tap("WEAPON");
        DoubleTap(Shown);
        Assert.True(ZoomShown);
        // While zoomed, the list's card is hidden and a copy shows under the menu camera; the
        // index follows the zoom's paging, as in 2/4.
        Assert.Null(Shown);
        Assert.Equal(CardID.CHAINSAW, Zoomed.Card.id);
        Tap("NextZoom");
        Assert.Equal(CardID.HEAT_LANCE, Zoomed.Card.id);
        Assert.Equal("2/4 ", Index);
        Tap("PrevZoom");
        Assert.Equal(CardID.CHAINSAW, Zoomed.Card.id);
        Tap("CloseZoom");
        // Closing the zoom removes the copy and shows the list card again at the position the zoom
        // reached.
        Assert.False(ZoomShown);
        Assert.Null(Zoomed);
        Assert.Equal(CardID.CHAINSAW, Shown.Card.id);
        NoErrors();
    }

    [Fact]
    public void TwoTapsTooFarApartDoNotZoom()
    {
        StartApp();
        Tap("CARD LIBRARY");
        Tap(Shown.name, 0.3f);
        Tap(Shown.name);
        Assert.False(ZoomShown);
        Assert.Null(Zoomed);
    }

    [Fact]
    public void LeavingTheLibraryWhileZoomedDropsTheZoomAndTheCards()
    {
        StartApp();
        Tap("CARD LIBRARY");
        Tap("NEXT");
        DoubleTap(Shown);
        Key(KeyCode.Escape);
        Assert.Equal("MainMenu", ActiveMenu);
        // Escape leaves the library and destroys every CardView, and reopening starts again at the
        // root with no zoom.
        Assert.Empty(Object.FindObjectsOfType<CardView>());
        Assert.False(Card.onlyInitView);
        Tap("CARD LIBRARY");
        Assert.Equal("1/42 ", Index);
        Assert.False(ZoomShown);
        Assert.Equal(new[] { "CARDS>" }, Texts("Breadcrumbs"));
        NoErrors();
    }

    [Fact]
    public void ThePsychogenicsExpansionShowsItsOwnCards()
    {
        StartApp();
        Tap("CARD LIBRARY");
        Tap("PSYCHOGENICS");
        Assert.Equal("1/2 ", Index);
        Assert.Equal(CardID.DRONE, Shown.Card.id);
        Assert.Equal(new[] { "ENEMY", "NORTEC" }, Texts("Categories"));
        Tap("NEXT");
        Assert.Equal("2/2 ", Index);
        Assert.Equal(CardID.STIMPACK, Shown.Card.id);
        NoErrors();
    }

    [Fact]
    public void GoingBackUpByABreadcrumbDropsTheChosenTrait()
    {
        StartApp();
        Tap("CARD LIBRARY");
        Tap("CORE GAME");
        Tap("NORTEC");
        Tap("ITEM");
        Assert.Equal("1/17 ", Index);
        Tap("WEAPON");
        Assert.Equal("1/4 ", Index);
        Tap("CORE GAME>");
        Tap("NORTEC");
        Tap("ITEM");
        // ITEM holds 17 cards and WEAPON narrows it to 4. Going up by either crumb and choosing
        // ITEM again gives 17, so the trait was dropped.
        Assert.Equal("17", Index.Split('/')[1].Trim());
        Tap("WEAPON");
        Tap("NORTEC>");
        Tap("ITEM");
        Assert.Equal("17", Index.Split('/')[1].Trim());
        NoErrors();
    }

    [Fact]
    public void PreviousAndNextOnAnEmptyListShowNoCard()
    {
        StartApp();
        Tap("CARD LIBRARY");
        Tap("PSYCHOGENICS");
        Tap("ENEMY");
        Tap("WAVE 2");
        // Psychogenics has no wave 2 enemies: the index reads 0/0, and PREVIOUS and NEXT leave it
        // empty without an error.
        Assert.Equal("0/0 ", Index);
        Tap("PREVIOUS");
        Assert.Equal("0/0 ", Index);
        Assert.Null(Shown);
        Tap("NEXT");
        Tap("WAVE 1");
        Assert.Equal("1/1 ", Index);
        Assert.Equal(CardID.DRONE, Shown.Card.id);
        NoErrors();
    }
}

/*
 * Drives the Xenostore menu and the purchase flow of ExpansionManager from app start. The tests
 * tap through the main menu, read the detail dialog and the status panel, and check ownership with
 * HasExpansion. The last test completes a purchase through the test hook, quits, restarts and
 * starts again to find the receipt kept in PlayerPrefs.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class StoreTests : EngineTest
{
    /// <summary>
    /// The status panel carries the outcome of a purchase or a restore as its text.
    /// </summary>
    static string Status { get { return Object.FindObjectOfType<StatusPanel>().text.text; } }

    static Expansion Psychogenics { get { return ExpansionManager.GetByID(ExpansionID.PSYCHOGENICS); } }

    static ExpansionDetailDialog Details { get { return Object.FindObjectOfType<XenostoreMenu>().detailDialog; } }

    [Fact]
    public void TheStoreListsTheExpansionsForSaleWithTheirDetails()
    {
        StartApp();
        Assert.True(ExpansionManager.Initialized);
        Assert.True(Find("Xenostore").GetComponent<Button>().interactable);
        Tap("STORE");
        // Exactly one selection button exists, and it is titled PSYCHOGENICS.
        Assert.Equal(new[] { "PSYCHOGENICS" }, Object.FindObjectsOfType<ExpansionSelectionButton>().Select(b => b.buttonTitle.text).ToArray());
        // Select stays disabled until an expansion is chosen.
        Assert.False(Find("Select").GetComponent<Button>().interactable);
        Tap("PSYCHOGENICS");
        Tap("DETAILS");
        Assert.True(Details.gameObject.activeSelf);
        Assert.Equal("PSYCHOGENICS", Details.title.text);
        // The body is the expansion's description followed by a CONTAINS block that lists its card
        // counts in white.
        Assert.Equal(Psychogenics.description + "\n\n<b>CONTAINS:</b>\n\n<color=#FFFFFFFF>1 ITEM CARD\n1 HIVE CARD</color>", Details.description.text);
        // Expansion.Unlocked reads true for every expansion, so the dialog offers no price.
        Assert.Equal("UNLOCKED", Details.unlockButtonText.text);
        Assert.False(Details.unlockButton.interactable);
        Tap("CLOSE");
        Assert.False(Details.gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void APurchaseAnswersUnpaidAndShowsWhy()
    {
        StartApp();
        Tap("STORE");
        Tap("PSYCHOGENICS");
        Tap("DETAILS");
        Assert.Equal("$2.99", Psychogenics.Price);
        ExpansionManager.PurchaseExpansion(Psychogenics);   // what UNLOCK calls
        Run(1f);
        // A declined payment shows this message and stores no receipt, so the expansion stays
        // unowned.
        Assert.Equal("Your payment method has been declined, please verify your app store account details.", Status);
        Assert.False(PlayerPrefs.HasKey("receipt.xenoshyft.psychogenics"));
        Assert.False(ExpansionManager.HasExpansion(Psychogenics));
    }

    [Fact]
    public void RestoringFindsNothingBought()
    {
        StartApp();
        Tap("STORE");
        Tap("RESTORE PURCHASES");
        Assert.Equal("Your purchases have been restored!", Status);
        Assert.False(ExpansionManager.HasExpansion(Psychogenics));
        NoErrors();
    }

    [Fact]
    public void ABoughtExpansionKeepsItsReceiptAcrossARestart()
    {
        StartApp();
        // The test hook completes the product as if the store had been paid for it.
        Assert.Equal(PurchaseProcessingResult.Complete, UnityPurchasing.CompletePurchaseForTest("xenoshyft.psychogenics"));
        Run(1f);
        Assert.Equal("Congratulations! You've unlocked the xenoshyft.psychogenics expansion!", Status);
        Assert.True(ExpansionManager.HasExpansion(Psychogenics));
        // Escape then CONFIRM quits the app, before Restart and a second StartApp read back the
        // saved state.
        Key(KeyCode.Escape);
        Tap("CONFIRM");

        Restart();
        StartApp();
        Assert.Equal("true", PlayerPrefs.GetString("receipt.xenoshyft.psychogenics"));
        Assert.True(ExpansionManager.HasExpansion(Psychogenics));
        NoErrors();
    }
}

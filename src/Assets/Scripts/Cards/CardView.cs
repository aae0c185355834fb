/*
 * Drives the on-screen body of one card: it fills labels and frames from its Card, pulses a
 * coloured glow based on what the card can do right now, and animates the card between containers,
 * zoom views, casting spots, attack poses and face-up or face-down flips. Each FixedUpdate
 * refreshes the live numbers and the glow. Movement goes through movementCorot, and
 * MoveToContainer is the common way back to the card's slot; ability effects, casting highlights
 * and combat zooms can delay or cancel that move. Zoomed copies and casting cards are tracked in
 * static state shared by every view, so only one zoom clone exists at a time.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ExtensionMethods;
using UnityEngine.UI;

[SelectionBase]
public class CardView : MonoBehaviour {
    /// <summary>
    /// Duration in seconds of container moves and reveal flips; FullZoomOut also waits this long
    /// before destroying the returning clone.
    /// </summary>
    protected const float translationTime = 0.5f;
    /// <summary>
    /// Resources path of the prefab that CardViewPrefab loads to build zoom clones.
    /// </summary>
    public const string cardViewPath = "CardView";
    /// <summary>
    /// Sideways offset given to muzzleTransform in AnimateAttack, positive or negative depending on
    /// which side the attack comes from.
    /// </summary>
    public const float muzzleTransformXOffset = 23F;
    /// <summary>
    /// Depth step between attached views in Attach, multiplied by each attachment's 1-based
    /// position.
    /// </summary>
    public const float cardSpacing = 14F;
    const string defaultTextColor = "#ffffffff";
    const string nortecTextColor = "#3fc2efff";
    const string hiveFlavorTextColor = "#d2222bff";
    const string resourceYellowColor = "#fece00ff";
    const string pinkTextColor = "#ec008cff";
    /// <summary>
    /// Font size placed in the size tag that FormattedText wraps around flavour text.
    /// </summary>
    const int flavorTextSize = 14;
    
    
    public Canvas canvas;
    // muzzle transform used when card attacks another card
    public Transform muzzleTransform;

    // UI ELEMENTS
    // SHARED BY ALL CARDS
    public Text titleLabel;
    public Text costLabel;
    public Text textLabel;
    public Text powerLabel;
    public Text hpLabel;
    public Text damageLabel;
    /// <summary>
    /// Colours for hpLabel: green while currentHP equals hp, red for any other value, including HP
    /// above the base value.
    /// </summary>
    private static Color hpColor = new Color(89/255f, 184/255f, 85/255f);
    private static Color damagedColor = new Color(196/255f, 35/255f, 45/255f);
    public Image armorSymbol;
    public Text preventionLabel;
    public Image cardGlow;
    public Image cardFrame;
    public Image centerpiece;
    public Image xenoCostPanel;
    public Image noCostImage;
    public Image powerPanel;
    public Image hpPanel;
    public Image bossSymbol;
    public Image abilityToken;
    public Text oreLabel;

    // SHARED BY TROOPS, ITEMS and HIVE
    public Sprite troopFrame;
    public Sprite hiveFrame;

    // RESOURCES ONLY
    public Sprite oreFrame;

    // ITEMS ONLY
    public Sprite itemFrame;
    /// <summary>
    /// Filled by index in GenerateView, one image per item trait, so there must be at least as many
    /// images as an item has traits.
    /// </summary>
    public Image[] traitImages;
    /// <summary>
    /// Indexed by the integer value of each trait, so the order must follow the trait values.
    /// </summary>
    public Sprite[] traitSprites;

    /// <summary>
    /// The card's wave number is appended to this path to pick the hive card's material.
    /// </summary>
    public const string hiveMaterialBasePath = "Cards/Materials/HiveCardWave";
    /// <summary>
    /// The card id is appended to this path to find a pre-generated frame sprite.
    /// </summary>
    public const string frameBasePath = "CardFrames/";

    /// <summary>
    /// Objects hidden when a pre-generated frame sprite is used, because that sprite already shows
    /// them.
    /// </summary>
    public GameObject[] staticElements;

    // PROPERTIES
    protected Card card;
    /// <summary>
    /// Seconds AnimateMovement waits before it starts; AddDelay adds to it and the animation sets
    /// it back to zero.
    /// </summary>
    protected float animationDelay;
    /// <summary>
    /// Rest position of damageLabel, taken in Awake; damage numbers move away from it and the label
    /// is put back there afterwards.
    /// </summary>
    protected Vector3 originalDamagePosition;

    private static CardView draggedCard;
    private static CardView cardViewPrefab;
    /// <summary>
    /// Static, so all views share one zoom clone; FullZoom and Zoom destroy the previous clone
    /// before making a new one.
    /// </summary>
    protected static CardView clone;

    protected static Color playableColor = new Color(0f, 1f, 0f, 1f);
    /// <summary>
    /// Idle glow colour; Glow(false) and OnDisable restore it, and its alpha is below full.
    /// </summary>
    protected static Color normalColor = new Color(32f / 255f, 32f / 255f, 32f / 255f, 196f / 255f);
    /// <summary>
    /// Same values as playableColor; CheckGlowStatus uses it for playable cards that sit in a
    /// MARKET container.
    /// </summary>
    protected static Color acquirableColor = new Color(0f, 1f, 0f, 1f);
    protected static Color targettedColor = new Color(1f, 0f, 0f, 1f);
    protected static Color abilityColor = new Color(1f, 0f, 1f, 1f);
    protected static Color hoveredColor = new Color(0.7f, 0.7f, 0f);
    protected static Color castingColor = new Color(0.8f, 0f, 0f, 1f);
    protected Animator animator;
    /// <summary>
    /// Handle of the running PulseGlow; null means no pulse is running, which keeps Glow from
    /// starting a second one.
    /// </summary>
    IEnumerator glowCoroutine;
    /// <summary>
    /// Handle of the running move, flip or attach animation; code that waits for or cancels
    /// movement checks this field.
    /// </summary>
    protected IEnumerator movementCorot;
    /// <summary>
    /// Set when a move back to the container is deferred or cut short; WaitForFX does that move
    /// once the ability effect ends.
    /// </summary>
    bool shouldMoveToContainer;
    /// <summary>
    /// Seconds left before a highlighted card returns; while above zero, MoveToContainer ignores
    /// calls from elsewhere.
    /// </summary>
    float waitBeforeMoveTimer;
    IEnumerator waitBeforeMoveCoroutine;
    /// <summary>
    /// Effect whose end the card waits for before it may return to its container.
    /// </summary>
    Transform abilityFX;

    /// <summary>
    /// Hashes of the attack animation states, compared against the animator's current state in
    /// AnimateAttack.
    /// </summary>
    private static int attackLeftHash = Animator.StringToHash("CardAttackLeft");
    private static int attackRightHash = Animator.StringToHash("CardAttackRight");

    /// <summary>
    /// True for zoom clones; clones skip item attachment and never report arrival to a container.
    /// </summary>
    protected bool isClone;
    protected bool zoomed;
    protected Coroutine zoomCoRot;

    /// <summary>
    /// Loads the prefab from Resources on first use and keeps it in a static field, so later calls
    /// from any view reuse the same reference.
    /// </summary>
    protected virtual CardView CardViewPrefab {
        get {
            if (!cardViewPrefab)
                cardViewPrefab = Resources.Load<CardView>(cardViewPath);
            return cardViewPrefab;
        }
    }

    /// <summary>
    /// The animator starts disabled so it cannot override the transform that the coroutines drive;
    /// AnimateAttack turns it on only while an attack plays.
    /// </summary>
    protected virtual void Awake() {
        cardGlow.color = normalColor;
        if (damageLabel) originalDamagePosition = damageLabel.rectTransform.anchoredPosition;
        animator = GetComponent<Animator>();
        if (animator) animator.enabled = false;
    }

    /// <summary>
    /// Ignores the collider and returns the card's active ability; it is virtual so other views can
    /// map colliders to different abilities.
    /// </summary>
    public virtual Ability AbilityForCollider(Collider c) {
        return card.activeAbility;
    }

    protected virtual void FixedUpdate() {
		if(!enabled)
			Debug.Log("FixedUpdate is running when not enabled, wtf");
        // Views with no card assigned skip the per-frame refresh.
        if (!card) return;
        UpdateCardView();
        CheckGlowStatus();
    }

    /// <summary>
    /// Copies live values from the card every fixed step; SetupView also calls it so a new view
    /// shows current numbers straight away.
    /// </summary>
    protected virtual void UpdateCardView() {

        powerLabel.text = card.power.ToString();
        hpLabel.text = card.currentHP.ToString();
        costLabel.text = card.cost.ToString();

        
        // Damaged HP is colored red
        if (card.currentHP != card.hp) hpLabel.color = damagedColor;
        else hpLabel.color = hpColor;

        // Prevention display (DmgPrevention for items, armorValue for cards)
        if (card.DmgPrevention > 0 || card.armorValue > 0) {
            armorSymbol.gameObject.SetActive(true);
            preventionLabel.gameObject.SetActive(true);
            if (card.DmgPrevention > 0) {
                preventionLabel.text = card.DmgPrevention.ToString();
            } else {
                preventionLabel.text = card.armorValue.ToString();
            }
        }
        else {
            armorSymbol.gameObject.SetActive(false);
            preventionLabel.gameObject.SetActive(false);
        }
        // Set active ability token
        if (card.activeAbility && card.activeAbility.Exhausted) abilityToken.enabled = true;
        else abilityToken.enabled = false;
    }

    /// <summary>
    /// Decides glow colour in priority order: an ability that is choosing targets beats
    /// playability, which beats having a usable ability; if none applies, the glow is turned off.
    /// </summary>
    protected virtual void CheckGlowStatus() {
        Ability ability;
        // Using targetting ability
        if (ability = GameController.targetingAbility) {
            // targeting ourselves
            if(ability.CanTarget(card)) {
                // Cards already chosen as targets glow red; cards that are valid but not yet
                // chosen glow green.
                if(ability.targets != null && ability.targets.Contains(card)) {
                    cardGlow.color = targettedColor;
                    Glow(true);
                } else {
                    cardGlow.color = playableColor;
                    Glow(true);
                }
            } else {
                // The card whose ability is being cast keeps a casting glow even though it is not
                // a valid target.
                if (ability == card.activeAbility) {
                    cardGlow.color = castingColor;
                    Glow(true);
                } else {
                    Glow(false);
                }
            }
        } // Card can be played
        else if (CanPlay) {
            // In an acquisition container ?
            if (card.container && card.container.type == ContainerType.MARKET)
                cardGlow.color = acquirableColor;
            else
                cardGlow.color = playableColor;
            Glow(true);
        } // Has ability
        else if (card.activeAbility && card.activeAbility.CanBePlayed) {
            cardGlow.color = abilityColor;
            Glow(true);
        } else
            Glow(false);
    }

    /// <summary>
    /// Only starts a pulse when none is running, so calling it every FixedUpdate is harmless;
    /// turning it off resets to normalColor and clears the handle.
    /// </summary>
    protected void Glow(bool enable) {
        if (enable) {
            if (glowCoroutine == null) {
                glowCoroutine = PulseGlow();
                StartCoroutine(glowCoroutine);
            }
        } else {
            cardGlow.color = normalColor;
            if (glowCoroutine != null) {
                StopCoroutine(glowCoroutine);
            }
            glowCoroutine = null;
        }
    }

    /// <summary>
    /// Changes only alpha, so the colour set by CheckGlowStatus stays; alpha is 1.3 minus |sin|,
    /// between 0.3 and 1.3. It uses real time, so the pulse does not depend on Time.timeScale.
    /// </summary>
    IEnumerator PulseGlow() {
        while (true) {
            float alpha = 1.3f - Mathf.Abs((Mathf.Sin(Time.realtimeSinceStartup * 1.5f)));
            cardGlow.color = new Color(cardGlow.color.r, cardGlow.color.g, cardGlow.color.b, alpha);
            yield return null;
        }
    }

    /// <summary>
    /// Calling this again before the wait ends only resets the timer, which extends the wait
    /// without starting a second coroutine.
    /// </summary>
    void WaitBeforeMove(float length) {
        waitBeforeMoveTimer = length;
        if (waitBeforeMoveCoroutine == null) {
            waitBeforeMoveCoroutine = DoWaitBeforeMove();
            StartCoroutine(waitBeforeMoveCoroutine);
        }
    }

    /// <summary>
    /// Counts down in 0.25 s steps, so a 1 s wait takes four steps; it then returns the card and
    /// removes it from the casting list.
    /// </summary>
    IEnumerator DoWaitBeforeMove() {
        while (waitBeforeMoveTimer > 0f) {
            yield return new WaitForSeconds(0.25f);
            waitBeforeMoveTimer -= 0.25f;
        }
        // The timer is now zero or below, so the guard at the start of MoveToContainer lets this
        // call through even though the coroutine handle is still set.
        MoveToContainer();
        castingViews.Remove(this);
        waitBeforeMoveCoroutine = null;
    }

    /// <summary>
    /// Sends the view back to where its card belongs: an equipped item goes onto its equipee, and
    /// any other card goes to its container's slot. Calls are skipped while a highlight wait is
    /// running or the object is inactive, and deferred while an ability effect plays.
    /// </summary>
    public void MoveToContainer(bool instantly = false) {
        if (waitBeforeMoveTimer > 0f && waitBeforeMoveCoroutine != null) return;
        if (!gameObject || !gameObject.activeInHierarchy) return;

        // Delaying action waiting for Ability to finish showing to player
        if (abilityFX) {
            Debug.Log(this + " MoveToContainer had abilityFX!", this);
            shouldMoveToContainer = true;
            return;
        }

        // Items that are equipped stay on the troop that carries them instead of going to a
        // container slot.
        if (!isClone && card.type == CardType.ITEM) {
            ItemCard i = card as ItemCard;
            if (i.equipee) {
                i.equipee.view.Attach(this);
                return;
            }
        }

        // Needs the card to have a container, because containerView is null otherwise.
        Vector3 localPosition = containerView.PointForCard(card);
        Vector3 localScale = containerView.ScaleForCard(card);

        transform.parent = containerView.transform;

        // Face-up cards lie flat, and hidden cards are turned 180 degrees about Z so their back
        // faces up.
        Quaternion targetRotation = Card.revealed ? Quaternion.Euler(0f, 0f, 0f) : Quaternion.Euler(0f, 0f, 180f);

        // Can't use coroutines if not active

        if (!gameObject.activeInHierarchy) instantly = true;

        // Any running move is stopped first, so the newest destination wins.
        if (!instantly) {
            if(movementCorot != null) StopCoroutine(movementCorot);
            movementCorot = AnimateMovement(localPosition, targetRotation, localScale);
            StartCoroutine(movementCorot);
        } else {
            transform.localPosition = localPosition;
            transform.localRotation = targetRotation;
            transform.localScale = localScale;

            // Call Arrived manually
            if (!isClone && containerView) containerView.CardViewArrived(this);
        }
    }

    /// <summary>
    /// Stops any running move and remembers that the card must return later, so the card stays put
    /// while the effect transform t is active.
    /// </summary>
    public void WaitForAbilityFX(Transform t) {
        if (!t ||!gameObject.activeInHierarchy) return;

        if (movementCorot != null) {
            shouldMoveToContainer = true;
            StopCoroutine(movementCorot);
            movementCorot = null;
        }

        abilityFX = t;
        StartCoroutine(WaitForFX());
    }

    /// <summary>
    /// Polls once per frame until the effect is destroyed or deactivated, then does a move that was
    /// deferred.
    /// </summary>
    IEnumerator WaitForFX() {
        while (abilityFX && abilityFX.gameObject.activeSelf) {
            yield return null;
        }

        abilityFX = null;
        
        if (shouldMoveToContainer) {
            shouldMoveToContainer = false;
            MoveToContainer();
        }
    }

    /// <summary>
    /// Cancels any deferred return, waits for current movement, then brings the card in front of
    /// the camera at x = -30 or 30 depending on the side; it stays there until EndCombatZoom.
    /// </summary>
    public IEnumerator CombatZoom(bool fromTheLeft) {
        shouldMoveToContainer = false;
        while (movementCorot != null) {
            yield return movementCorot;
        }
        var gameCamera = GameController.instance.gameCamera.GetComponent<Camera>();

        Vector3 destination = new Vector3(fromTheLeft ? -30 : 30, 5f, 120f);
        Quaternion targetRotation = card.revealed ? Quaternion.Euler(-90f,0f,0f) : Quaternion.Euler(-90f, 180f, 0f);

        // The handle is kept so EndCombatZoom can stop the approach halfway.
        zoomCoRot = StartCoroutine(this.DoMoveTransform(0.5f, destination, targetRotation, gameCamera.transform));
        yield return zoomCoRot;
    }

    public void EndCombatZoom() {
        if (zoomCoRot != null) {
            StopCoroutine(zoomCoRot);
            zoomCoRot = null;
        }
        MoveToContainer();
    }

    public IEnumerator AnimateAttack(CardView target = null) {
        bool fromTheLeft = true;
        // The card counts as coming from the left when its x is at or left of the target's x; it
        // then plays the right-facing attack.
        if (target) fromTheLeft = (transform.position - target.transform.position).x <= 0f;
        var animHash = fromTheLeft ? attackRightHash : attackLeftHash;
        if (!Options.disableAnimation.Value) {
            animator.enabled = true;
            animator.Play(animHash);
            // Waits first for the animator to enter the attack state, then for it to leave, so the
            // projectile fires after the swing ends.
            while (animator.GetCurrentAnimatorStateInfo(0).shortNameHash != animHash) {
                yield return null;
            }
            while (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == animHash) {
                yield return null;
            }
        }

        if (card.attackPrefab) {
            // The muzzle is put on the side facing the target, at +23 or -23 on x.
            muzzleTransform.localPosition = new Vector3(fromTheLeft ? muzzleTransformXOffset : -muzzleTransformXOffset, 10f, 0f);
            if (target) {
                card.attackPrefab.Attack(muzzleTransform, target.transform);
            } else {
                // Without a target the attack fires at the base HP label in the game UI.
                var baseHPTransform = InGameUI.instance.baseHPLabel.transform;
                card.attackPrefab.Attack(muzzleTransform, baseHPTransform);
            }
        }
        animator.enabled = false;
    }

    public bool IsZoomed {
        get { return zoomed; }
    }

    /// <summary>
    /// Makes a non-interactive clone from the prefab and flies it to the screen centre at depth 70,
    /// in camera-local space. Any earlier clone is destroyed first; the original stays in place and
    /// is marked zoomed.
    /// </summary>
    public virtual CardView FullZoom(bool instantly = false) {
        Camera gameCamera = null;
        // The game camera is used inside a game and the menu camera otherwise.
        if (GameController.instance)
            gameCamera = GameController.instance.gameCamera.GetComponent<Camera>();
        else
            gameCamera = MenuController.instance.menuCam.GetComponent<Camera>();

        if (clone) {
            Destroy(clone.gameObject);
        }

        zoomed = true;
        clone = Instantiate(CardViewPrefab, transform.position, transform.rotation) as CardView;
        if (containerView) clone.transform.localScale = containerView.ScaleForCard(Card);
        clone.Card = card;

        // Compute a world space position based on main camera settings that will
        // result by projection to be at the center of the screen. We use z=70 here
        // but it could be modified to your likings.
        Vector3 wp;
        wp = new Vector3();
        wp.z = 70;
        wp.x = Screen.width * 0.5f;
        wp.y = Screen.height * 0.5f;
        wp = gameCamera.ScreenToWorldPoint(wp);
        var targetRotation = Quaternion.Euler(-90f, 0f, 0f);
        // Converted to camera-local coordinates because the instant branch parents the clone to
        // the camera and assigns this value as its local position.
        wp = gameCamera.transform.InverseTransformPoint(wp);
        clone.interactable = false;
        clone.isClone = true;
        if (!instantly)
            clone.zoomCoRot = clone.StartCoroutine(clone.DoMoveTransform(0.5f, wp, targetRotation, gameCamera.transform, Vector3.one));
        else {
            clone.transform.parent = gameCamera.transform;
            clone.transform.localPosition = wp;
            clone.transform.localRotation = targetRotation;
        }

        return clone;
    }

    /// <summary>
    /// Uses the shared clone, so FullZoom must have made one. When animated, the clone flies back
    /// to its container and is destroyed after translationTime so the return can play.
    /// </summary>
    public virtual void FullZoomOut(bool instantly = false) {
        if (!instantly) {
            if(clone.zoomCoRot != null) {
                clone.StopCoroutine(clone.zoomCoRot);
                clone.zoomCoRot = null;
            }
            clone.MoveToContainer();
            Destroy(clone.gameObject, translationTime);
        } else {
            Destroy(clone.gameObject);
        }
        zoomed = false;
        clone = null;
    }

    /// <summary>
    /// Lerps the text colour toward playableColor and back with the same sine timing as PulseGlow.
    /// </summary>
    IEnumerator PulseText() {
        var originalTextColor = textLabel.color;

        while (true) {
            var t = 1f - Mathf.Abs((Mathf.Sin(Time.realtimeSinceStartup * 1.5f)));
            textLabel.color = Color.Lerp(originalTextColor, playableColor, t);
            yield return null;
        }
    }

    /// <summary>
    /// Views currently shown as casting; the Enabled setter refuses to hide them, and
    /// EndCastingAnimations returns them.
    /// </summary>
    private static List<CardView> castingViews = new List<CardView>();
    /// <summary>
    /// Waits one frame, cancels any container move, then parks the card near the upper right of the
    /// screen (90 % width, 68 % height) at two-thirds scale.
    /// </summary>
    protected virtual IEnumerator CastAnimation() {
        yield return null;
        if (movementCorot != null) {
            StopCoroutine(movementCorot);
            movementCorot = null;
        }
        var gameCamera = GameController.instance.gameCamera.GetComponent<Camera>();
        Vector3 screenPos;
        screenPos = new Vector3();
        screenPos.z = 133.33334f;
        screenPos.x = Screen.width * 0.9f;
        screenPos.y = Screen.height * 0.68f;
        Vector3 destination = gameCamera.ScreenToWorldPoint(screenPos);
        Quaternion targetRotation = Quaternion.Euler(-90f, 0f, 0f);
        destination = gameCamera.transform.InverseTransformPoint(destination);

        yield return StartCoroutine(this.DoMoveTransform(0.5f, destination, targetRotation, gameCamera.transform, Vector3.one * 2f / 3f));
    }

    /// <summary>
    /// Activates the object first, because coroutines cannot start on an inactive one.
    /// </summary>
    public void WillCast() {
        gameObject.SetActive(true);
        if (!castingViews.Contains(this))
            castingViews.Add(this);
        StartCoroutine(CastAnimation());
    }

    /// <summary>
    /// Shows the card as if cast and sends it back after the given seconds; during that time
    /// MoveToContainer ignores other calls.
    /// </summary>
    public void Highlight(float seconds = 1) {
        WillCast();
        WaitBeforeMove(seconds);
    }

    public IEnumerator ClientCastAnimation() {
        castingViews.Add(this);
        yield return StartCoroutine(CastAnimation());
    }

    /// <summary>
    /// Returns and unregisters one view, and only if it is in the casting list.
    /// </summary>
    public static void EndCastingAnimations(CardView view) {
        if (castingViews.Contains(view)) {
            view.MoveToContainer();
            castingViews.Remove(view);
        }
    }

    public static void EndCastingAnimations() {
        foreach (var view in castingViews) {
            view.MoveToContainer();
        }
        castingViews.Clear();
    }

    /// <summary>
    /// Waits until movementCorot is cleared so the flip does not fight a running move.
    /// </summary>
    public IEnumerator Reveal(bool reveal = true) {
        while (movementCorot != null) {
            yield return movementCorot;
        }
        yield return StartCoroutine(DoReveal(reveal));
    }
    /// <summary>
    /// Turns the card to face up or face down over translationTime and lifts it by 100 * sin(t *
    /// pi), so it peaks 100 units up halfway and lands where it started.
    /// </summary>
    IEnumerator DoReveal(bool reveal = true) {

        var targetRotation = reveal ? Quaternion.Euler(0f, 0f, 0f) : Quaternion.Euler(180f, 180f, 0f);
        var originalRotation = transform.localRotation;
        var yOffset = new Vector3(0f, 100f, 0f);
        var originalPosition = transform.localPosition;
        // Stops at once when the card already has the target rotation, so revealing a face-up card
        // does nothing.
        if(transform.localRotation == targetRotation) {
            yield break;
        }
        float totalTime = 0f;
        while (totalTime < translationTime) {
            totalTime += Time.deltaTime;
            float t = totalTime / translationTime;
            t = Mathfx.SmoothStep(0f, 1f, t);
            transform.localRotation = Quaternion.Lerp(originalRotation, targetRotation, t);

            // FLIP IT!
            transform.localPosition = originalPosition + yOffset * Mathf.Sin(t * Mathf.PI);
            yield return null;
        }
        transform.localRotation = targetRotation;
        transform.localPosition = originalPosition;
        movementCorot = null;
    }


    /// <summary>
    /// Only face-up cards can be zoomed. The clone is placed beside the card, rotated to face the
    /// camera and parented to it; the method returns this view, not the clone.
    /// </summary>
    public virtual CardView Zoom(Camera camera = null) {
        if (!card.revealed) return null;
        if (!camera) camera = Camera.main;

        if (clone) {
            Destroy(clone.gameObject);
        }
        
        clone = Instantiate(CardViewPrefab, transform.position, transform.rotation) as CardView;
        clone.Card = card;
        clone.interactable = false;
        clone.isClone = true;

        clone.transform.rotation = camera.transform.rotation;
        clone.transform.Rotate(new Vector3(-90f, 0f, 0f));
        clone.transform.position = ZoomedWorldPosition(camera, transform.position);
        clone.transform.SetParent(camera.transform, true);

        return this;
    }
    public void ZoomOut() {
        if (clone) {
            Destroy(clone.gameObject);
        }
    }

    /// <summary>
    /// Resets scale and cancels movement so a drag is not undone by a running animation.
    /// </summary>
    public void StartDragging() {
        transform.localScale = Vector3.one;

        if (movementCorot != null) {
            StopCoroutine(movementCorot);
            movementCorot = null;
        }
    }

    /// <summary>
    /// Handles a drop: on a LANE the card is played, on another container it is added, and with
    /// trash set it is trashed there. With no drop target it goes back to its current container, or
    /// to its previous container if it has none.
    /// </summary>
    public void StopDragging(CardContainerView newContainer = null, bool trash = false) {
        if (newContainer) {
            if (!trash) {
                if (newContainer.Container.type == ContainerType.LANE) {
                    card.Play(newContainer.Container);
                } else {
                    newContainer.Container.AddCard(card);
                }
            } else {
                newContainer.Container.Trash(card);
            }
        } else {
            if (card.container)
                MoveToContainer();
            else
                card.previousContainer.AddCard(card);
        }
    }

    /// <summary>
    /// Keeps the screen depth projection but puts the zoom opposite the mouse: with the cursor in
    /// the right half the clone goes to 25 % of the width, otherwise to 75 %, at depth 75 and mid
    /// height.
    /// </summary>
    protected virtual Vector3 ZoomedWorldPosition(Camera camera, Vector3 originalPosition) {
        var viewportPos = camera.WorldToScreenPoint(originalPosition);
        viewportPos.x = Input.mousePosition.x > Screen.width * 0.5f ? Screen.width * 0.25f : Screen.width * 0.75f;
        viewportPos.z = 75f;
        viewportPos.y = Screen.height * 0.5f;

        return camera.ScreenToWorldPoint(viewportPos);
    }

    /// <summary>
    /// Delays add up: two calls of 0.2 make the next container move wait about 0.4 s.
    /// </summary>
    public void AddDelay(float delay) {
        animationDelay += delay;
    }

    /// <summary>
    /// Runs out any accumulated delay, then uses SmoothStep to ease position, rotation and scale
    /// from their current values to the targets over translationTime. It snaps to the exact targets
    /// at the end and tells the container the card arrived.
    /// </summary>
    protected IEnumerator AnimateMovement(Vector3 destination, Quaternion targetRotation, Vector3 localScale) {
        while (animationDelay > 0f) {
            yield return null;
            animationDelay -= Time.deltaTime;
        }
        animationDelay = 0f;
        var originalPosition = transform.localPosition;
        var originalRotation = transform.localRotation;
        var originalScale = transform.localScale;
        float totalTime = 0f;
        while (totalTime < translationTime) {
            totalTime += Time.deltaTime;
            float t = totalTime / translationTime;
            t = Mathfx.SmoothStep(0f, 1f, t);
            transform.localPosition = Vector3.Lerp(originalPosition, destination, t);
            transform.localRotation = Quaternion.Lerp(originalRotation, targetRotation, t);
            transform.localScale = Vector3.Lerp(originalScale, localScale, t);
            yield return null;
        }
        transform.localPosition = destination;
        transform.localRotation = targetRotation;
        transform.localScale = localScale;

        // Call Arrived manually
        if (!isClone && containerView) containerView.CardViewArrived(this);
        movementCorot = null;
    }

    /// <summary>
    /// Positive values show as damage and negative values as healing.
    /// </summary>
    public void TookDamage(int dmg) {
        StartCoroutine(AnimateDamage(dmg));
    }

    /// <summary>
    /// Counts damage popups on this view so consecutive numbers spread out instead of stacking.
    /// </summary>
    int damageCounter;
    private static Transform DamageFXPrefab;

    /// <summary>
    /// Uses a pooled damage effect on the card canvas when the DamageFX resource exists, and
    /// otherwise animates damageLabel; each number fades out over 2 s while it rises.
    /// </summary>
    IEnumerator AnimateDamage(int dmg) {
        var targetPosition = new Vector3(12f, 300f, 0f);
        float totalTime = 0f;

        if (!DamageFXPrefab) {
            DamageFXPrefab = Resources.Load<Transform>("DamageFX");
            PrefabPool.RegisterPrefab(DamageFXPrefab, -1);
        }
        if (DamageFXPrefab) {
            Transform dmgFX = PrefabPool.Spawn(DamageFXPrefab, DamageFXPrefab.position, DamageFXPrefab.rotation, canvas.transform);

            dmgFX.localScale = Vector3.one;
            var txt = dmgFX.GetComponent<Text>();
            txt.CrossFadeAlpha(1, 0, true);
            // 5 shows as "-5", -3 as "+3", and 0 as "-0".
            txt.text = (dmg >= 0 ? "-" : "+") + Mathf.Abs(dmg);
            txt.CrossFadeAlpha(0, 2f, false);

            // Cycles through three offsets: counts 1, 2, 3 give i = -0.3, 0.4, -1, so the targets
            // end at x = -24, 32, -80 and y = 185, 180, 150 from the label's rest position.
            var i = (++damageCounter) % 3 * 0.7f - 1f;
            targetPosition = originalDamagePosition + new Vector3(i * 80f, 150f + (1 - Mathf.Abs(i)) * 50f, 0f);
            Vector3 offset = new Vector3(i * 30f, (1 - Mathf.Abs(i)) * 15f);

            float time = 0;
            while (time < 2f) {
                float t = Mathfx.Coserp(0f, 1f, time / 2f);
                // t * 0.9 + 0.1 starts the number 10 % of the way along its path.
                txt.rectTransform.anchoredPosition3D = Vector3.Lerp(originalDamagePosition, targetPosition, t * 0.9f + 0.1f) + offset;
                yield return null;
                time += Time.deltaTime;
            }
            PrefabPool.Despawn(dmgFX);
        }
        else {
            damageLabel.gameObject.SetActive(true);
            damageLabel.CrossFadeAlpha(1, 0, true);
            damageLabel.text = (dmg >= 0 ? "-" : "+") + Mathf.Abs(dmg);
            damageLabel.CrossFadeAlpha(0, 2f, false);
            while (totalTime < 2f) {
                totalTime += Time.deltaTime;
                float t = totalTime / 2f;
                t = Mathfx.Coserp(0f, 1f, t);
                damageLabel.rectTransform.anchoredPosition = Vector3.Lerp(originalDamagePosition, targetPosition, t);
                yield return null;
            }
            damageLabel.gameObject.SetActive(false);
            damageLabel.rectTransform.anchoredPosition = originalDamagePosition;
        }

    }

    List<CardView> attachedViews = new List<CardView>();
    /// <summary>
    /// Puts an equipped view under this one, offset by its 1-based position in the list: the first
    /// sits at z 14 and y -0.67, the second at z 28 and y -1.33. Re-attaching a view keeps its
    /// place in the list.
    /// </summary>
    public void Attach(CardView c) {
        if (!attachedViews.Contains(c)) attachedViews.Add(c);
        c.transform.parent = this.transform;
        var i = attachedViews.IndexOf(c) + 1;
        var localPosition = new Vector3(0f, -i / 1.5f, cardSpacing * i);
        if (c.movementCorot != null)
            c.StopCoroutine(c.movementCorot);
        c.movementCorot = c.AnimateMovement(localPosition, Quaternion.identity, Vector3.one);
        c.StartCoroutine(c.movementCorot); 
    }

    public void DeAttach(CardView c) {
        attachedViews.Remove(c);
    }

    /// <summary>
    /// Assigning a non-null card builds the visuals immediately through SetupView.
    /// </summary>
    public virtual Card Card {
        set{ 
            card = value; 
            if (card) SetupView();
        }
        get { 
            return card; 
        }
    }

    /// <summary>
    /// Returns null when the card has no container.
    /// </summary>
    public CardContainerView containerView {
        get {
            if (!card.container) return null;
            return card.container.view;
        }
    }

    /// <summary>
    /// Hides the canvas and renderer and disables the component, which stops FixedUpdate refreshes.
    /// Views in the casting list cannot be disabled; enabling does not make the card clickable
    /// again.
    /// </summary>
    public bool Enabled {
        set {
            if (!value && castingViews.Contains(this)) {
                return;
            }

            canvas.gameObject.SetActive(value);
            renderer.enabled = value;
            enabled = value;

            // Make not clickable
            if (!value) {
                interactable = false;
            }
        }
        get {
            return enabled;
        }
    }

    public virtual Renderer renderer {
        get { return GetComponent<Renderer>(); }
    }

    /// <summary>
    /// Clickability is the collider's enabled state, looked up on each access.
    /// </summary>
    public bool interactable { 
        get { return GetComponent<Collider>().enabled; }
        set { GetComponent<Collider>().enabled = value; }
    }

    /// <summary>
    /// True when the card's container lists it in its trash; the card must have a container.
    /// </summary>
    public bool IsInTrash {
        get { return card.container.TrashIndexOf(card) != -1; }
    }

    /// <summary>
    /// Cards owned by a division that is not active cannot be played unless solo play is on;
    /// otherwise the card decides.
    /// </summary>
    public bool CanPlay {
        get {
            if (card.Owner != null && card.Owner != Division.activeDivision) {
                if (!Game.soloPlay) return false;
            }
            return card.CanPlay;
        }
    }

    /// <summary>
    /// Clears the coroutine handles and deferred-move flags so null checks in Glow, MoveToContainer
    /// and WaitBeforeMove start fresh when the view comes back.
    /// </summary>
    protected virtual void OnDisable() {
        if (glowCoroutine != null) {
            StopCoroutine(glowCoroutine);
            glowCoroutine = null;
            cardGlow.color = normalColor;
        }
        abilityFX = null;
        shouldMoveToContainer = false;
        movementCorot = null;
        waitBeforeMoveTimer = 0f;
        waitBeforeMoveCoroutine = null;
        if (damageLabel) {
            damageLabel.gameObject.SetActive(false);
            damageLabel.rectTransform.anchoredPosition = originalDamagePosition;
        }
        
    }

    void OnDestroy() {
        StopAllCoroutines();
    }

    /// <summary>
    /// Uses the pre-generated frame sprite for the card id if there is one, otherwise builds the
    /// face from parts with GenerateView; force rebuilds even when a sprite exists. It then
    /// refreshes the live numbers.
    /// </summary>
    public virtual void SetupView(bool force = false) {
        var framePath = frameBasePath + card.id;
        var sprite = Resources.Load<Sprite>(framePath);
        // A pre-generated sprite was not found, generate sprite
        if (!sprite || force) {
            if (!sprite) Debug.LogWarning("Pre-generated frame for " + card.id + " not found!");
            GenerateView();
        } // Load pre-generated sprite
        else {
            // The pre-generated sprite already shows the static parts, so they are hidden.
            ToggleStaticElements(false);
            cardFrame.sprite = sprite;
            if (card.type == CardType.HIVE) {
                var info = (Resources.Load(hiveMaterialBasePath + card.wave) as Material);
                GetComponent<Renderer>().material = info;
            }
        }
        UpdateCardView();
    }

    /// <summary>
    /// When hiding, zero power and HP labels are also hidden for cards that are not troops or
    /// hives, and a zero cost label is hidden for any card.
    /// </summary>
    protected virtual void ToggleStaticElements(bool toggle) {
        if (!toggle) {

            if (card.power == 0 && card.type != CardType.TROOP && card.type != CardType.HIVE)
                powerLabel.gameObject.SetActive(false);

            if (card.hp == 0 && card.type != CardType.TROOP && card.type != CardType.HIVE)
                hpLabel.gameObject.SetActive(false);

            if (card.cost == 0)
                costLabel.gameObject.SetActive(false);
        }
        foreach (var ele in staticElements) {
            ele.SetActive(toggle);
        }
    }

    public virtual void ToggleDynamicElements(bool toggle) {
        
        powerLabel.gameObject.SetActive(toggle);
        hpLabel.gameObject.SetActive(toggle);
        costLabel.gameObject.SetActive(toggle);
        powerLabel.gameObject.SetActive(toggle);
        armorSymbol.gameObject.SetActive(toggle);
        preventionLabel.gameObject.SetActive(toggle);
        cardGlow.gameObject.SetActive(toggle);
    }

    /// <summary>
    /// Builds the face from parts: title, formatted text, centrepiece, cost panel, frame by card
    /// type, boss symbol, trait icons, resource layout and power and HP panels. It is used when no
    /// pre-generated frame exists.
    /// </summary>
    public virtual void GenerateView() {
        ToggleStaticElements(true);

        titleLabel.text = card.title.ToUpper();
        textLabel.text = FormattedText();
        centerpiece.sprite = CenterPiece();
        
        // Set active ability token
        if (card.activeAbility && card.activeAbility.Exhausted) abilityToken.enabled = true;
        else abilityToken.enabled = false;

        if (card.type == CardType.TROOP || card.type == CardType.ITEM) {
            // Troops and items show their cost in the cost panel; a zero cost is shown as the
            // no-cost image instead of the number.
            costLabel.text = (card as NortecCard).cost.ToString();
            if(costLabel.text == "0") {
                costLabel.gameObject.SetActive(false);
                noCostImage.gameObject.SetActive(true);
            }
            xenoCostPanel.gameObject.SetActive(true);
        } else {
            xenoCostPanel.gameObject.SetActive(false);
        }

        if (card.type == CardType.TROOP) {
            cardFrame.sprite = troopFrame;
        }

        if (card.type == CardType.HIVE) {
            var info = (Resources.Load(hiveMaterialBasePath + card.wave) as Material);
            GetComponent<Renderer>().material = info;

            cardFrame.sprite = hiveFrame;

            var enemy = card as Enemy;
            if (enemy.boss) {
                bossSymbol.gameObject.SetActive(true);
            } else {
                bossSymbol.gameObject.SetActive(false);
            }

        } else {
            bossSymbol.gameObject.SetActive(false);
        }

        
        if (card.type == CardType.ITEM) {
            cardFrame.sprite = itemFrame;
            ItemCard item = card as ItemCard;
            // Each trait fills the next image slot, and the sprite is chosen by the trait's value.
            for(int i = 0; i < item.traits.Count; ++i) {
                traitImages[i].sprite = traitSprites[(int)item.traits[i]];
                traitImages[i].gameObject.SetActive(true);
            }

            textLabel.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 180f);
            textLabel.rectTransform.anchoredPosition = new Vector2(0f, -205f);
        }

        if (card.type == CardType.RESOURCE) {
            cardFrame.sprite = oreFrame;
            // Resource cards enlarge the centrepiece by 16 % and move the text to a wider,
            // lower-left-aligned box.
            centerpiece.rectTransform.sizeDelta *= 1.16f;
            centerpiece.rectTransform.anchoredPosition = new Vector2(0f, 50f);
            textLabel.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 440f);
            textLabel.alignment = TextAnchor.LowerLeft;
            textLabel.resizeTextMaxSize = 17;
            textLabel.rectTransform.anchoredPosition = new Vector2(0f, -230f);
            var resource = this.Card as ResourceCard;
            oreLabel.text = "+" + resource.value;
            oreLabel.gameObject.SetActive(true);
        } else {
            oreLabel.gameObject.SetActive(false);
        }

        // Zero power or HP hides both the panel and its label.
        if(card.power == 0) {
            powerPanel.gameObject.SetActive(false);
            powerLabel.gameObject.SetActive(false);
        } else {
            powerPanel.gameObject.SetActive(true);
            powerLabel.text = card.power.ToString();
        }
        if(card.hp == 0) {
            hpPanel.gameObject.SetActive(false);
            hpLabel.gameObject.SetActive(false);
        } else {
            hpPanel.gameObject.SetActive(true);
            hpLabel.text = card.hp.ToString();
        }
    }

    /// <summary>
    /// Builds the asset path from the card's folder and id, logs an error when no sprite is found,
    /// and returns the result.
    /// </summary>
    protected virtual Sprite CenterPiece() {
        string centerPiecePath = "Assets/CardArt/" + Card.FolderForID(card.id) + card.id.ToString() + ".png";
        var info = (Sprite)null;
        if (!info) UnityEngine.Debug.LogError("CenterPiece missing for path: " + centerPiecePath);
        return info;
    }

    /// <summary>
    /// Builds rich text for textLabel. Resource cards return early with yellow rules text and
    /// uppercase flavour. Other cards get the uppercase rules text with colour tags swapped in, and
    /// flavour text is added in italics: red for hives, blue otherwise.
    /// </summary>
    string FormattedText() {
        string text = string.Empty;

        string displayColor = nortecTextColor;
        if (card.type == CardType.RESOURCE) {
            text = "<color=" + resourceYellowColor + ">" + card.text + "</color> ";
            text += card.flavorText.ToUpper();
            return text;
        } else if (card.type == CardType.ITEM || card.type == CardType.TROOP) {
            // Troops and items from wave 2 on, other than hero troops, get a line saying from
            // which wave they are available.
            if(card.wave > 1 && !card.id.IsHeroTroop()) {
                text += "<color=" + nortecTextColor + ">NOT AVAILABLE UNTIL WAVE " + card.wave + "+</color>\n\n";
            }
        }

        if (card.text != string.Empty) {
            // Substring drops the leading # so HexToColor gets the eight hex digits.
            textLabel.color = defaultTextColor.Substring(1, 8).HexToColor();
            text += card.text.ToUpper();
            if (card.flavorText != string.Empty) text += "\n\n";
        }

        // Tags are replaced after ToUpper, so they are matched in any letter case; a closing white
        // tag also adds a blank line.
        text = text.Replace("[WHITE]", "<color=" + Color.white.ToHex() + ">");
        text = text.Replace("[/WHITE]", "</color>\n\n");

        text = text.Replace("[BLUE]", "<color=" + nortecTextColor + ">");
        text = text.Replace("[/BLUE]", "</color>");
        text = text.Replace("[RED]", "<color=" + hiveFlavorTextColor + ">");
        text = text.Replace("[/RED]", "</color>");
        // Each "(W)" marker is coloured pink.
        text = text.Replace("(W)", "<color=" + pinkTextColor + ">(W)</color>");

        if (card.type == CardType.HIVE) {
            displayColor = hiveFlavorTextColor;
        }

        // Flavour text is appended only when it is neither null nor empty.
        if (!String.IsNullOrEmpty(card.flavorText)) {
            text = text + "<color=" + displayColor + "><size=" + flavorTextSize + "><i>" + card.flavorText.ToUpper() + "</i></size></color>";
        }

        return text;
    }

}

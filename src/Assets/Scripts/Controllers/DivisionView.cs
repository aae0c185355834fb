using UnityEngine;
using System.Collections;
using ExtensionMethods;
using System.Collections.Generic;

public class DivisionView : CardView
{
    // We'll load this instead of the cardViewPrefab
    public const string cardViewPath = "DivisionView";

    /// <summary>
    /// Shared by every DivisionView and loaded from Resources at cardViewPath the first time
    /// CardViewPrefab is read.
    /// </summary>
    private static CardView cardViewPrefab;

    // Model/Controller
    protected Division division;
    // View component, renderer and sprites
    public Renderer                cardRenderer;         // So we can find our z index
    public List<Collider>          abilityColliders   = new List<Collider>(); // Hold references to collilders clicked in Abilities
    public List<UnityEngine.UI.Image> abilityOverlays= new List<UnityEngine.UI.Image>(); // UI overlays
    public List<UnityEngine.UI.Image> abilityTokens  = new List<UnityEngine.UI.Image>();

    // Show the player the card is glowing!
    private static Color abilityPulseColor = new Color(241f/255f, 0f/255f, 255f/255f, 50f/255f); // Pink
    private IEnumerator glowCorot;
    protected override CardView CardViewPrefab
    {
        get
        {
            if(!cardViewPrefab)
                cardViewPrefab = Resources.Load<CardView>(cardViewPath);
            
            return cardViewPrefab;
        }
    }

    // Every frame
    protected override void FixedUpdate()
    {
        // During DEPLOY, the glow and the exhausted tokens keep whatever state they had last
        // frame.
        if(Game.currentPhase == GamePhase.DEPLOY)
            return;
        
        CheckGlowStatus();

        for (int i = 0; i < abilityTokens.Count; ++i)
        {
            // There may be more tokens than abilities; tokens past the last ability are left as
            // they are.
            if (i >= division.activeAbilities.Length)
                break;

            var image = abilityTokens[i];
            // A null ability slot counts as not exhausted, so its token is hidden.
            if (division.activeAbilities[i] && division.activeAbilities[i].Exhausted)
            {
                image.enabled = true;
            }
            else
            {
                image.enabled = false;
            }
        }
    }

    // Get the ability that was the parent of the passed collider
    public override Ability AbilityForCollider(Collider c)
    {
        // Colliders and abilities are paired by index: abilityColliders[i] belongs to
        // activeAbilities[i].
        return division.activeAbilities[abilityColliders.IndexOf(c)];
    }

    // DivisionView monopolizes MovingToTarget coroutine so it fails
    // when CardView calls StopCoroutine(movementCorot).
    // Need to figure out another way of managing the container
    // RectTransforms
    public override CardView FullZoom(bool instantly = false)
    {
        // Any running container move is stopped first so it cannot fight the zoom coroutine over
        // this transform.
        if (movementCorot != null)
            StopCoroutine(movementCorot);
        movementCorot = null;
        if (zoomCoRot != null)
        {
            StopCoroutine(zoomCoRot);
            zoomCoRot = null;
        }

        // Set before the move starts, so Zoom() refuses a second zoom while this one animates.
        zoomed  = true;

        Camera gameCamera = GameController.instance.gameCamera.GetComponent<Camera>();
		// This is the screen centre, 60 units in front of the camera; 1920x1080 gives (960, 540,
		// 60).
		Vector3 screenPos = new Vector3
		{
			z = 60f,
			x = Screen.width  * 0.50f,
			y = Screen.height * 0.50f
		};
		Vector3 destination =  gameCamera.ScreenToWorldPoint(screenPos);
		Quaternion targetRotation = Quaternion.Euler(-90f,0f,0f);
		
		// Converted to camera-local space because the card is parented under the camera and
		// DoMoveTransform is given the camera as parent.
		destination = gameCamera.transform.InverseTransformPoint(destination);

		transform.parent        = gameCamera.transform;
		transform.localRotation = targetRotation;

		// The target scale is 1 over the camera's x scale, so a camera scaled 2 gives a local
		// scale of 0.5. This assumes a uniform camera scale.
		if(!instantly)
		{
            // Use the BFG
            zoomCoRot = StartCoroutine(this.DoMoveTransform(0.5f,
				destination, targetRotation, gameCamera.transform, Vector3.one * (1f/transform.parent.localScale.x)
			));
		}
		else
		{
			transform.parent    = gameCamera.transform;
			transform.localPosition = destination;		
			transform.localRotation = targetRotation;
		}
		return this;
	}
	public override void FullZoomOut(bool instantly)
	{
        // Quick stop gradually
        if (zoomCoRot != null)
        {
            StopCoroutine(zoomCoRot);
            zoomCoRot = null;
        }

        // zoomed is cleared only after the move back to the container has started.
        MoveToContainer(instantly);
		zoomed = false;
	}
    
    // Don't zoom again while already zoomed
    public override CardView Zoom(Camera camera)
    {
        // If we've already been zoomed
        if (zoomed)
            return null;

		// When already zoomed, Zoom returns null and callers get no view.
		return base.Zoom(camera);
    }

    // Called by fixed update to configure border texture
    protected override void CheckGlowStatus()
    {
        // First off, ask the game controller if we are targetable
        Ability target = GameController.targetingAbility;
        // While some ability is targeting, the ability-text pulse is off and the border shows
        // target state. Otherwise the border shows whether an ability can be played.
        if(target)
        {
            GlowText(false);

            if(target.CanTarget(card))
            {
                // Color the card if this card is a target 
                if(target.targets != null && target.targets.Contains(card))
                {
                    // Being already chosen as a target wins over merely being a valid target.
                    cardGlow.color = targettedColor;
                    Glow(true);
                }
                    
                // Not targeted but a valid target
                else
                {
                    cardGlow.color = playableColor;
                    Glow(true);
                }
            }

    		// Not targeted and not a target
    		else
    		{
    			Glow(false);
    		}
        }
        else
        {
			// See if we can play any ability
			foreach(var ability in this.division.activeAbilities)
			{
				if(ability == null)
					continue;

				// One playable ability is enough; the return skips the Glow(false) fallback below.
				if(ability.CanBePlayed)
				{
					cardGlow.color = abilityColor;
					Glow(true);
                    GlowText(true);
				    return;
				}
			}
			
			// Can't play, not a target
			Glow(false);
            GlowText(false);
        }
    }

    // Start or stop pulsing the ability texts
    private void GlowText(bool glow)
    {
        if (glow)
        {
            // Start pulsing
            if(glowCorot == null)
            {
                glowCorot = PulseAbilityTexts();
                StartCoroutine(glowCorot);
            }
        }
        else
        {
            if (glowCorot != null)
            {
                StopCoroutine(glowCorot);
                glowCorot = null;
            }

            // Overlays are cleared on every non-glow call, even when no pulse was running.
            for (int i = 0; i < abilityOverlays.Count; ++i)
            {
                var overlay = abilityOverlays[i];
                overlay.color = Color.clear;
            }
        }
    }
    private IEnumerator PulseAbilityTexts()
    {
        Color startColor = Color.clear;

        while(true)
        {
            // Lerp alpha
            var t = 1f - Mathf.Abs(Mathf.Sin(Time.realtimeSinceStartup * 1.5f));

            for(int i = 0; i < abilityOverlays.Count; ++i)
            {
                if (i >= division.activeAbilities.Length)
                    break;

                var overlay = abilityOverlays[i];
                if(division.activeAbilities[i] && division.activeAbilities[i].CanBePlayed)
                    overlay.color = Color.Lerp(startColor, abilityPulseColor, t);
                else
                    overlay.color = startColor;
            }
            
            // Runs once per frame and only ends through StopCoroutine.
            yield return null;
        }
    }

    // Was simple, used to be anyway
    public override Renderer renderer
    {
        get{return cardRenderer;}
    }
    
    // Fly to the upper right of the screen
    protected override IEnumerator CastAnimation()
    {
        if (movementCorot != null)
            StopCoroutine(movementCorot);

        Camera gameCamera = GameController.instance.gameCamera.GetComponent<Camera>();
        Vector3 screenPos = new Vector3
        {
            z = 300,
            x = Screen.width * 0.9f,
            y = Screen.height * 0.8f
        };

        // This point is 300 units out at 90% width and 80% height; 1920x1080 gives (1728, 864).
        Vector3 destination = gameCamera.ScreenToWorldPoint(screenPos);
        Quaternion targetRotation = Quaternion.Euler(-90f, 0f, 0f);

        // Don't use world position here
        destination = gameCamera.transform.InverseTransformPoint(destination);

        yield return StartCoroutine(this.DoMoveTransform(0.5f,
            destination, targetRotation, gameCamera.transform, Vector3.one * 0.6666667f
        ));
    }

    // Set the artwork and the ability colliders
    public override void SetupView(bool force = false)
    {
        // Colliders are only ever disabled here and never re-enabled.
        centerpiece.sprite = CenterPiece();

        // Disable ability colliders if we don't have an ability to use
        for(int i = 0; i < abilityColliders.Count; ++i)
        {
            // Make sure activeAbilities is valid
            if(division.activeAbilities.Length <= i || division.activeAbilities[i] == null)
                abilityColliders[i].enabled = false;
        }
    }

    // Populates the artwork field of the card view memebers
    protected override Sprite CenterPiece()
    {
        // A missing sprite is logged and null is returned as the artwork.
        string path = "CardArt/" + global::Card.FolderForID(card.id) + card.id.ToString();

        var sprite = Resources.Load<Sprite>(path);
        if(!sprite)
        {
            Debug.LogWarning("CenterPiece missing for path: " + path);
        }

        return sprite;
    }

    public override Card Card
    {
        get { return base.Card; }
        set
        {
            // division is null whenever the assigned card is not a Division.
            division = value as Division;
            base.Card = value;
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // Stop the ability gradient
        if(glowCorot != null)
        {
            StopCoroutine(glowCorot);
            glowCorot = null;

            // Overlays beyond activeAbilities.Length keep their current color.
            for (int i = 0; i < abilityOverlays.Count; ++i)
            {
                if (i >= division.activeAbilities.Length)
                    break;

                var overlay = abilityOverlays[i];
                overlay.color = Color.clear;
            }
        }
    }

    // Show a zoomed copy of the card next to the mouse
    public static CardView InstaZoom(Card card)
    {
        Camera camera = Camera.main;
        // Falls back to the object named "MenuCam" when no camera is tagged MainCamera.
        if(!camera) // not sure why this would be
            camera = GameObject.Find("MenuCam").GetComponent<Camera>();

        Vector3 worldPosition = camera.ScreenToWorldPoint(Input.mousePosition);

        // A new instance is created on every call, and nothing here destroys it.
        DivisionView view = (DivisionView)Instantiate(Resources.Load<DivisionView>(cardViewPath),
            Vector3.zero,
            Quaternion.identity
        );

        view.Card              = card;

        // Only for viewing
        view.interactable    = false;
        view.transform.rotation  = camera.transform.rotation;
        // Tilted -90 degrees about X relative to the camera, matching the rotation used for
        // zooming.
        view.transform.Rotate(new Vector3(-90f,0,0));
        view.transform.position  = view.InstaZoomPosition(camera, worldPosition);
        // worldPositionStays is true, so the computed position survives parenting to the camera.
        view.transform.SetParent(camera.transform, true);

        return view;
    }

    // Move to a corner that avoids squeezing the card into the screen or obstructing the mouse
    private Vector3 InstaZoomPosition(Camera camera, Vector3 originalPosition)
    {
        Vector3 result = camera.WorldToScreenPoint(originalPosition);

        Vector3 mouse = Input.mousePosition;

        // Choose the opposite corner
        result.x = mouse.x > Screen.width * 0.5f  ? Screen.width  * 0.30f : Screen.width  * 0.70f;
        result.z = 90f;
        // Screen y grows upward, so a mouse in the lower half puts the card at 70% height.
        result.y = mouse.y < Screen.height * 0.5f ? Screen.height * 0.70f : Screen.height * 0.30f;

        return camera.ScreenToWorldPoint(result);
    }
    protected override Vector3 ZoomedWorldPosition(Camera camera, Vector3 originalPosition)
    {
        Vector3 result = camera.WorldToScreenPoint(originalPosition);

        // Choose the opposite corner
        result.x = Input.mousePosition.x > Screen.width * 0.5f ? Screen.width * 0.4f : Screen.width * 0.6f;
        result.z = 90f;
        // Only x follows the mouse; the card is always centred vertically, at 40% or 60% of the
        // width.
        result.y = Screen.height * 0.5f;

        return camera.ScreenToWorldPoint(result);
    }
}

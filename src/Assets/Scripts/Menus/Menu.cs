/*
 * Base behaviour for one menu screen. It plays an entrance clip when the screen is shown. When a
 * button is clicked, it records the target menu name and asks MenuController to hide the active
 * menu; it then plays its exit clip and, once that stops, asks MenuController to show the recorded
 * menu. If no clips are assigned, Awake can build linear fades of a CanvasGroup alpha. An optional
 * background Image fades on its own coroutine alongside the clips, and Escape routes to
 * OnBackButton, which goes to previousMenu when it is set.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class Menu : MonoBehaviour 
{
    [Tooltip("Create fade animations if there are no clips set")]
    public bool createFadeAnimations = true;
    public bool hidesMainElements;
    public bool hidesStatusPanel;
    public bool autoDisable;

    public Image backgroundPanel;
    
    public AnimationClip entranceAnim;
    public AnimationClip exitAnim;

    public string previousMenu;
    /// <summary>
    /// Set by OnButtonClick and read once the exit animation ends; subclasses set it to
    /// string.Empty to leave without opening another menu, since MenuController.ShowMenu ignores
    /// empty names.
    /// </summary>
    protected string nextMenu;

    protected Animation animation;

    /// <summary>
    /// The panel's color as authored, captured in Awake; FadeInBG fades up to it, so each entrance
    /// restores the original opacity.
    /// </summary>
    private Color targetColor;

    protected virtual void Awake()
    {
        animation = GetComponent<Animation>();

        if (backgroundPanel)
        {
            targetColor = backgroundPanel.color;
        }

        if (createFadeAnimations)
        {
            if (!entranceAnim)
            {
                entranceAnim = new AnimationClip();
                entranceAnim.name = name + "_entrance";
                entranceAnim.legacy = true;
                // Fades the CanvasGroup alpha from 0 to 1 over a third of a second; the empty path
                // targets this GameObject itself, and the clip is marked legacy because the
                // Animation component plays legacy clips.
                entranceAnim.SetCurve(string.Empty, typeof(CanvasGroup), "m_Alpha", AnimationCurve.Linear(0.0f, 0.0f, 1.0f/3.0f, 1.0f));
                animation.AddClip(entranceAnim, entranceAnim.name);
            }

            if (!exitAnim)
            {
                exitAnim = new AnimationClip();
                exitAnim.name = name + "_exit";
                exitAnim.legacy = true;
                exitAnim.SetCurve(string.Empty, typeof(CanvasGroup), "m_Alpha", AnimationCurve.Linear(0.0f, 1.0f, 1.0f/3.0f, 0.0f));
                animation.AddClip(exitAnim, exitAnim.name);
            }
        }
    }

	public virtual void OnButtonClick(string buttonName)
    {
        nextMenu = buttonName;
        MenuController.HideActiveMenu();
    }

    public void AnimateExit()
    {
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(animateExit());
        }
    }

    protected virtual IEnumerator animateExit()
    {
        if (backgroundPanel)
        {
            StartCoroutine(FadeOutBG());
        }

        if (exitAnim)
        {
            animation.clip = exitAnim;
            animation.Rewind();
            animation.Play();

            // Waiting here means the next menu is shown only after this one has played out; the
            // background fade runs on its own coroutine and is not waited on.
            while (animation.isPlaying)
            {
                yield return null;
            }
        }

        ShowMenu(nextMenu);

        if (autoDisable)
        {
            gameObject.SetActive(false);
        }
    }

    protected virtual void ShowMenu(string nextMenu)
    {
        MenuController.ShowMenu(nextMenu);
    }

    public virtual IEnumerator AnimateEntrance()
    {
        gameObject.SetActive(true);

        if (backgroundPanel)
        {
            StartCoroutine(FadeInBG());
        }

        if (entranceAnim)
        {
            animation.clip = entranceAnim;
            animation.Rewind();
            animation.Play();
        }

        // Callers that yield on this coroutine, such as MenuController.DoShowMenu, resume only
        // once the clip has stopped.
        while (animation.isPlaying)
        {
            yield return null;
        }
    }

    protected IEnumerator FadeInBG()
    {
        float accTime = 0.0f;
        const float totalTime = 0.5f;
        // Starts from the panel's RGB at zero alpha; for a target alpha of 0.8, each frame adds
        // about 0.8 * deltaTime / 0.5, and the assignment after the loop pins the exact target,
        // since step stays below 1 inside it.
        Color originalColor = new Color(backgroundPanel.color.r, backgroundPanel.color.g, backgroundPanel.color.b, 0.0f);
        while (accTime < totalTime)
        {
            float step = accTime / totalTime;
            backgroundPanel.color = Color.Lerp(originalColor, targetColor, step);
            yield return null;
            accTime += Time.deltaTime;
        }
        backgroundPanel.color = targetColor;
        yield return null;
    }

    protected IEnumerator FadeOutBG()
    {
        float accTime = 0.0f;
        const float totalTime = 0.3f;
        Color originalColor = backgroundPanel.color;
        // Same RGB with zero alpha, reached over 0.3 s, faster than the 0.5 s fade-in.
        Color finalColor = new Color(backgroundPanel.color.r, backgroundPanel.color.g, backgroundPanel.color.b, 0.0f);
        while (accTime < totalTime)
        {
            float step = accTime / totalTime;
            backgroundPanel.color = Color.Lerp(originalColor, finalColor, step);
            yield return null;
            accTime += Time.deltaTime;
        }
        backgroundPanel.color = finalColor;
    }

    protected virtual void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            OnBackButton();
        }
    }

    protected virtual void OnBackButton()
    {
        if (!string.IsNullOrEmpty(previousMenu))
        {
            OnButtonClick(previousMenu);
        }
    }
}

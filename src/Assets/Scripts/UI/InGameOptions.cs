/*
 * Fades an options panel in when it is enabled and out when it is closed, then notifies the parent
 * InGameUI and deactivates itself. Awake creates one options screen as a child of this panel. That
 * screen's Back button routes to Close and its Quit button to GameController.Quit.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class InGameOptions : MonoBehaviour {
  private const float fadeTime = 0.5f;
  public OptionsScreen optionsScreenPrefab;
  private OptionsScreen optionsScreen;
  private CanvasGroup canvasGroup;
  InGameUI parentUI;
  private void Awake() {
    canvasGroup = GetComponent<CanvasGroup>();
    canvasGroup.alpha = 0;
    parentUI = transform.parent.GetComponent<InGameUI>();
    if(!optionsScreen) {
      optionsScreen = (OptionsScreen)Instantiate(optionsScreenPrefab);
      optionsScreen.OptionsHandler += new OptionsScreen.OptionsClosedHandler(OptionsHandler);
      RectTransform optionsTransform = optionsScreen.transform as RectTransform;
      optionsTransform.SetParent(transform, false);
      optionsTransform.anchoredPosition = new Vector2(0, 0);
    }
  }
  private void OnEnable() {
    StartCoroutine(FadeCanvas(1));
  }
  private void OptionsHandler(OptionsScreen os, string buttonName) {
    if(buttonName == "Back") {
      Close();
    }
    if(buttonName == "Quit") {
      GameController.Quit();
    }
  }
  public void Close() {
    StartCoroutine(FadeCanvas(0));
  }
  private IEnumerator FadeCanvas(float targetAlpha) {
    float startTime = 0;
    while(startTime <= fadeTime) {
      startTime += Time.deltaTime;
      float t = startTime / fadeTime;
      // Fading in takes the alpha from 0 to 1, and fading out takes it from 1 to 0. On the last
      // frame t can pass 1, but Lerp clamps it.
      canvasGroup.alpha = Mathf.Lerp(1 - targetAlpha, targetAlpha, t);
      yield return null;
    }
    if(targetAlpha == 0) {
      parentUI.CloseOptions();
      this.gameObject.SetActive(false);
    }
  }
}

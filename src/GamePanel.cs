/*
 * Runs the in-game HUD: brief tutorial pulses, the screenshot sequence, and the combo and
 * game-over text. Tutorial calls enlarge a button or swap a keyboard/mouse hint sprite, then start
 * a coroutine that restores the stored default after a short wait. TempScreenshotTaker hides the
 * controls, moves the boards and starts the flash, which Update then runs frame by frame while
 * isFlashing is set. Once CaptureScreenshot has a texture, it restores the layout and tweens a
 * thumbnail off screen. Awake must cache references and default sizes before OnEnable resets the
 * indicators and Start computes canvas-based positions.
 */
using System.Collections;
using CnControls;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class GamePanel : Panel
{
    /// <summary>
    /// One cached wait object is reused by both button reset coroutines, so each pulse lasts 0.15
    /// s.
    /// </summary>
    private WaitForSeconds tutorialButtonsWFS = new WaitForSeconds(.15f);
    /// <summary>
    /// Multiplier for a tutorial pulse: for example, a 100x100 button shows at 120x120 until its
    /// reset coroutine restores the default.
    /// </summary>
    private float gameButtonTutorialSizeDelta = 1.2f;

    /// <summary>
    /// Shared 0.35 s hold before the web hint sprites return to their default images.
    /// </summary>
    private WaitForSeconds webTutorialWFS = new WaitForSeconds(.35f);

    public SimpleJoystick joystick;
    public GameObject skillButtonObject;
    public GameObject screenshotTitleObject;

    public Button attackButton;
    public Button takeScreenshotButtonComponent;
    public Image screenshotFlashImage;

    public RectTransform tempScreenshotParent;
    public RectTransform canvas;
    public RectTransform leaderBoard;
    public RectTransform playerBoard;
    public RawImage screenshotTempImage;
    public RectTransform takeScreenshotButton;
    public Text comboIndicatorText;
    public Text gameOverIndicatorText;
    public RectTransform attackButtonRectTransform;
    public RectTransform skillButtonRectTransform;

    public Image tutorialWebSpaceImage;
    public Image tutorialWebWKeyImage;
    public Image tutorialWebMouseImage;

    public Sprite tutorialWebSpacePressed;
    public Sprite tutorialWebSpaceDefault;

    public Sprite tutorialWebWKeyPressed;
    public Sprite tutorialWebWKeyDefault;

    public Sprite tutorialWebMouseLeftClick;
    public Sprite tutorialWebMouseRightClick;
    public Sprite tutorialWebMouseDefault;

    private RectTransform comboIndicatorRectTransform;
    private RectTransform gameOverIndicatorRectTransform;
    private GameObject attackButtonObject;
    private GameObject takeScreenshotButtonObject;
    private GameObject joystickObject;

    private GameObject comboIndicatorObject;
    private GameObject gameOverIndicatorObject;

    private Vector2 leaderboardScreenshotPosition;
    private Vector2 leaderboardFirstPosition;
    private Vector2 playerboardScreenshotPosition;
    private Vector2 playerboardFirstPosition;
    private Vector2 takeScreenshotButtonFirstPosition;
    private Vector2 takeScreenshotButtonEndPosition;

    private Color tempComboTextColor;
    private Color tempGameOverTextColor;

    private Vector2 attackButtonDefaultSize;
    private Vector2 skillButtonDefaultSize;
    private Vector3 skillButtonDefaultScale;

    private Color tempFlashColor;
    private bool isFlashIncreasing;

    private bool isFlashing;
    private float flashSpeed = 4f;

    private int comboTextFirstFontSize = 10;
    private int gameOverTextFirstFontSize = 10;

    private Vector3 tempPos;
    private float zAngle;

    /// <summary>
    /// Length of the growth phase of both text animations; the combo fade phase gets
    /// initialComboTimer minus this value, so a 2 s timer and a 0.3 s start give a 1.7 s fade.
    /// </summary>
    public float comboAnimStartTime;

    private Sequence comboSequence;
    private Sequence comboStartSequence;

    void Awake()
    {
        attackButtonObject = attackButton.gameObject;
        takeScreenshotButtonObject = takeScreenshotButton.gameObject;
        joystickObject = joystick.gameObject;
        comboIndicatorRectTransform = comboIndicatorText.GetComponent<RectTransform>();
        comboIndicatorObject = comboIndicatorText.gameObject;
        gameOverIndicatorRectTransform = gameOverIndicatorText.GetComponent<RectTransform>();
        gameOverIndicatorObject = gameOverIndicatorText.gameObject;
        // The button starts at half the canvas width and opens 200 units to the left of that: on a
        // 1080-wide canvas it goes from x 540 to x 340.
        takeScreenshotButtonFirstPosition = new Vector2(canvas.sizeDelta.x / 2f, takeScreenshotButton.anchoredPosition.y);
        takeScreenshotButtonEndPosition = takeScreenshotButtonFirstPosition;
        takeScreenshotButtonEndPosition.x -= 200;
        // Defaults are captured once, so a reset restores the original size even after several
        // pulses have stacked the 1.2 factor (two quick pulses give 1.44).
        attackButtonDefaultSize = attackButtonRectTransform.sizeDelta;
        skillButtonDefaultSize = skillButtonRectTransform.sizeDelta;
        skillButtonDefaultScale = skillButtonRectTransform.localScale;
    }

    private void OnEnable()
    {
        // Awake has already cached the objects these resets use, because Unity runs it before the
        // first OnEnable.
        ResetComboIndicator();
        ResetGameOverIndicator();
    }

    void Start()
    {
        takeScreenshotButton.anchoredPosition = takeScreenshotButtonFirstPosition;
        leaderboardFirstPosition = leaderBoard.anchoredPosition;
        // The x values depend on canvas width minus four fifths of its height: on a 1920x1080
        // canvas, 1080 * 0.8 = 864, so the leaderboard goes to (1920 - 864 + 40) / 2 = 548 and the
        // player board to 554.5.
        leaderboardScreenshotPosition = new Vector2((canvas.sizeDelta.x - canvas.sizeDelta.y / 5f * 4f + 40) / 2, leaderBoard.anchoredPosition.y);
        playerboardFirstPosition = playerBoard.anchoredPosition;
        playerboardScreenshotPosition = new Vector2((canvas.sizeDelta.x - canvas.sizeDelta.y / 5f * 4f + 53) / 2, playerBoard.anchoredPosition.y);
        // The thumbnail holder is given a width of four fifths of the canvas height (864 on a
        // 1080-high canvas) and a zero height delta.
        tempScreenshotParent.sizeDelta = new Vector2(canvas.sizeDelta.y / 5f * 4f, 0);
    }

    void Update()
    {
        if (isFlashing)
            ScreenshotFlash();
    }

    IEnumerator ResetAttackButton()
    {
        yield return tutorialButtonsWFS;
        // Only sizeDelta is restored, because the attack pulse changes size and not scale.
        attackButtonRectTransform.sizeDelta = attackButtonDefaultSize;
    }

    IEnumerator ResetSkillButton()
    {
        yield return tutorialButtonsWFS;
        // The skill pulse changes scale, but both scale and size are restored to their captured
        // defaults.
        skillButtonRectTransform.localScale = skillButtonDefaultScale;
        skillButtonRectTransform.sizeDelta = skillButtonDefaultSize;
    }

    public void ExpandAttackButtonForTutorial()
    {
        attackButtonRectTransform.sizeDelta = attackButtonRectTransform.sizeDelta * gameButtonTutorialSizeDelta;
        StartCoroutine(ResetAttackButton());
    }

    public void ExpandSkillButtonForTutorial()
    {
        skillButtonRectTransform.localScale = skillButtonRectTransform.localScale * gameButtonTutorialSizeDelta;
        StartCoroutine(ResetSkillButton());
    }

    IEnumerator ResetWebTutorialAttack()
    {
        yield return webTutorialWFS;
        tutorialWebSpaceImage.sprite = tutorialWebSpaceDefault;
        // The mouse image is shared by the attack and skill hints, so each reset sets it back to
        // default.
        tutorialWebMouseImage.sprite = tutorialWebMouseDefault;
    }

    IEnumerator ResetWebTutorialSkill()
    {
        yield return webTutorialWFS;
        tutorialWebWKeyImage.sprite = tutorialWebWKeyDefault;
        tutorialWebMouseImage.sprite = tutorialWebMouseDefault;
    }

    public void ChangeWebTutorialAttackSprite()
    {
        tutorialWebSpaceImage.sprite = tutorialWebSpacePressed;
        tutorialWebMouseImage.sprite = tutorialWebMouseLeftClick;
        StartCoroutine(ResetWebTutorialAttack());
    }

    public void ChangeWebTutorialSkillSprite()
    {
        tutorialWebWKeyImage.sprite = tutorialWebWKeyPressed;
        tutorialWebMouseImage.sprite = tutorialWebMouseRightClick;
        // The skill hint also pulses the on-screen skill button, unlike the attack hint.
        ExpandSkillButtonForTutorial();
        StartCoroutine(ResetWebTutorialSkill());
    }

    public void InitializeJoystick()
    {
        // Both axes are zeroed so the last stick value does not keep driving movement when input
        // resumes.
        joystick.VerticalAxis.Value = 0;
        joystick.HorizontalAxis.Value = 0;
        joystick.resetBase();
    }

    public void SetForNonMobile()
    {
        takeScreenshotButton.gameObject.SetActive(false);
        joystick.gameObject.SetActive(false);
        attackButton.gameObject.SetActive(false);
    }

    private void ScreenshotFlash()
    {
        if (isFlashIncreasing)
        {
            // Fade-in rises at flashSpeed (4 per second) and is clamped to 0.45, so it peaks after
            // about 0.11 s; the next frame sees the cap and switches to fading out.
            if (tempFlashColor.a < 0.45f)
            {
                tempFlashColor.a += Time.deltaTime * flashSpeed;

                if (tempFlashColor.a >= 0.45f)
                    tempFlashColor.a = 0.45f;

                screenshotFlashImage.color = tempFlashColor;
            }
            else isFlashIncreasing = false;
        }
        else
        {
            if (tempFlashColor.a > 0)
            {
                // Fade-out runs at a quarter of that speed, 1 per second, so 0.45 alpha takes
                // about 0.45 s to clear.
                tempFlashColor.a -= Time.deltaTime * (flashSpeed / 4f);
                screenshotFlashImage.color = tempFlashColor;
            }
            else
            {
                // When alpha reaches zero or below, it is clamped to exactly zero, the image is
                // hidden and Update stops calling this method.
                isFlashing = false;
                tempFlashColor.a = 0f;
                screenshotFlashImage.color = tempFlashColor;
                screenshotFlashImage.gameObject.SetActive(false);
            }
        }
    }

    public IEnumerator TempScreenshotTaker()
    {
        // The button stays disabled until the thumbnail tween completes, so a second capture
        // cannot start while one is running.
        takeScreenshotButtonComponent.enabled = false;
        yield return new WaitForEndOfFrame();
        tempFlashColor = Color.white;
        tempFlashColor.a = 0;
        screenshotFlashImage.color = tempFlashColor;
        screenshotFlashImage.gameObject.SetActive(true);
        isFlashIncreasing = true;
        isFlashing = true;
        leaderBoard.anchoredPosition = leaderboardScreenshotPosition;
        playerBoard.anchoredPosition = playerboardScreenshotPosition;
        screenshotTitleObject.SetActive(true);
        takeScreenshotButtonObject.SetActive(false);
        attackButtonObject.SetActive(false);
        skillButtonObject.SetActive(false);
        joystickObject.SetActive(false);
        // Waits with the controls hidden and the boards in screenshot layout until
        // CaptureScreenshot exposes a texture; if none appears, the HUD stays in that state and
        // the button stays disabled.
        yield return new WaitUntil(() => CaptureScreenshot.instance.ScreenshotTexture != null);
        screenshotTempImage.texture = CaptureScreenshot.instance.ScreenshotTexture;
        tempScreenshotParent.gameObject.SetActive(true);
        leaderBoard.anchoredPosition = leaderboardFirstPosition;
        playerBoard.anchoredPosition = playerboardFirstPosition;
        screenshotTitleObject.SetActive(false);
        takeScreenshotButtonObject.SetActive(true);
        attackButtonObject.SetActive(true);
        skillButtonObject.SetActive(true);
        joystickObject.SetActive(true);
        // After 0.2 s the thumbnail shrinks to 0.2 scale and moves so its centre sits near
        // mid-width: an 864-wide holder becomes 172.8, giving x = 960 - 86.4 = 873.6 on a 1920
        // canvas, with y at a third of the height. After a further 1 s it slides out to x = canvas
        // width over 0.5 s.
        DOTween.Sequence()
            .SetDelay(.2f)
            .Append(tempScreenshotParent.transform.DOScale(.2f, .2f))
            .Append(tempScreenshotParent.DOAnchorPos(new Vector2(canvas.sizeDelta.x / 2f - tempScreenshotParent.sizeDelta.x * .2f / 2, canvas.sizeDelta.y * .333f), .2f))
            .Append(tempScreenshotParent.DOAnchorPosX(canvas.sizeDelta.x, .5f).SetDelay(1f))
            .OnComplete(() =>
            {
                // Scale and position are reset so the next capture starts from a full-size holder
                // at its origin.
                tempScreenshotParent.gameObject.SetActive(false);
                tempScreenshotParent.transform.localScale = Vector3.one;
                tempScreenshotParent.anchoredPosition = Vector2.zero;
                takeScreenshotButtonComponent.enabled = true;
            });
    }

    public IEnumerator takeScreenshotButtonMover(bool isOpening)
    {
        // Movement starts from the current position, so a close request can reverse a
        // half-finished open.
        tempPos = takeScreenshotButton.anchoredPosition;

        if (isOpening)
        {
            while (takeScreenshotButton.anchoredPosition.x > takeScreenshotButtonEndPosition.x)
            {
                // The speed is 375 units per second, so the 200-unit move takes about 0.53 s;
                // frame steps can overshoot, which is why the position is snapped to the exact end
                // afterwards.
                tempPos.x -= 7.5f * 50 * Time.deltaTime;
                takeScreenshotButton.anchoredPosition = tempPos;
                yield return null;
            }
            tempPos.x = takeScreenshotButtonEndPosition.x;
            takeScreenshotButton.anchoredPosition = tempPos;
            yield break;
        }
        else
        {
            while (takeScreenshotButton.anchoredPosition.x < takeScreenshotButtonFirstPosition.x)
            {
                tempPos.x += 7.5f * 50 * Time.deltaTime;
                takeScreenshotButton.anchoredPosition = tempPos;
                yield return null;
            }
            tempPos.x = takeScreenshotButtonFirstPosition.x;
            takeScreenshotButton.anchoredPosition = tempPos;
            yield break;
        }
    }

    private void ResetComboIndicator()
    {
        // Hides the text and restores font size 10, zero rotation and full alpha, keeping the
        // text's existing RGB.
        comboIndicatorObject.SetActive(false);
        comboIndicatorText.fontSize = comboTextFirstFontSize;
        comboIndicatorRectTransform.localRotation = Quaternion.identity;
        tempComboTextColor = comboIndicatorText.color;
        tempComboTextColor.a = 1;
        comboIndicatorText.color = tempComboTextColor;
    }

    public void ComboIndicatorAnim(float comboValue)
    {
        // Both sequences are killed, so a new combo restarts the animation instead of running over
        // a previous one.
        if (comboSequence != null)
            comboSequence.Kill();

        if (comboStartSequence != null)
            comboStartSequence.Kill();

        ResetComboIndicator();

        comboIndicatorObject.SetActive(true);
        // For example, a comboValue of 3 shows "Combo x3".
        comboIndicatorText.text = "Combo x" + comboValue.ToString();

        // The integer Random.Range returns 0 to 8, so the text tilts to -10..-5 degrees in 5 of 9
        // cases and to 5..10 degrees otherwise.
        if (Random.Range(0, 9) < 5)
            zAngle = Random.Range(-10f, -5f);
        else
            zAngle = Random.Range(5f, 10f);

        // Phase one grows the font from 10 to 100 and tilts the text over comboAnimStartTime,
        // using a linear ease on the sequence.
        comboStartSequence = DOTween.Sequence()
            .Append(DOTween.To(() => comboIndicatorText.fontSize, x => comboIndicatorText.fontSize = x, 100, comboAnimStartTime))
            .Join(comboIndicatorRectTransform.DOLocalRotate(new Vector3(0, 0, zAngle), comboAnimStartTime)).SetEase(Ease.Linear)
            .OnComplete(() =>
            {
                // Phase two fades the text out and rotates it back to level over the remaining
                // combo time, then hides and resets it.
                comboSequence = DOTween.Sequence()
                    .Append(comboIndicatorText.DOFade(0f, GameManager.Instance.initialComboTimer - comboAnimStartTime))
                    .Join(comboIndicatorRectTransform.DOLocalRotate(Vector3.zero, GameManager.Instance.initialComboTimer - comboAnimStartTime)).SetEase(Ease.Linear)
                    .OnComplete(() => ResetComboIndicator());
            });

    }

    private void ResetGameOverIndicator()
    {
        gameOverIndicatorObject.SetActive(false);
        gameOverIndicatorText.fontSize = gameOverTextFirstFontSize;
        gameOverIndicatorRectTransform.localRotation = Quaternion.identity;
        tempGameOverTextColor = gameOverIndicatorText.color;
        tempGameOverTextColor.a = 1;
        gameOverIndicatorText.color = tempGameOverTextColor;
    }

    public void GameOverIndicatorAnim()
    {
        ResetGameOverIndicator();

        gameOverIndicatorObject.SetActive(true);

        // The game-over text only grows from 10 to 150; it has no fade, so it stays visible until
        // the panel is enabled again and resets it.
        DOTween.Sequence()
            .Append(DOTween.To(() => gameOverIndicatorText.fontSize, x => gameOverIndicatorText.fontSize = x, 150, comboAnimStartTime))
            .SetEase(Ease.Linear);
    }
}

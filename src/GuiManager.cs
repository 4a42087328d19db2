/*
 * Runs the game's UI windows and the small widgets that fill them. GuiManager is a scene-wide
 * singleton that keeps at most one current window, opened by index into allWindows or by
 * reference. Opening a window slides the header and footer off screen, and closing it slides them
 * back. Update animates that slide, and while it runs, opening and closing are refused. The
 * village and radial overlay are told about each open and close, and the class also shows modal
 * dialogs, swaps grayscale materials, spawns fading text, and switches scenes behind a cloud
 * transition. The banner, contributor and country classes fill list items and report choices back
 * through callbacks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

/// <summary>
/// Entries of allWindows are indexed by StaticData.Windows values cast to int. The inspector
/// decides how many there are, and null slots are allowed.
/// </summary>
public class GuiManager : MonoBehaviour {

    #region Class Variables
    /// <summary>
    /// Set in Awake to the last GuiManager that woke, so other scripts reach the manager through
    /// GuiManager.gui.
    /// </summary>
    public static GuiManager gui;

    public GameObject cameraBlackOverlay;
    public GameObject blackOverlay;
    public GameObject blackBackground;

    // UI Windows
    public WindowScript[] allWindows = new WindowScript[10];

    public QuestsWindow questsWindow;
    public GameObject guildWindow;

    public SocialWindowScript socialWindow;
    public InventoryWindowScript inventoryWindow;
    public GameObject goodsPopup;

    public GameObject ritualsWindow;    
    public GameObject loginRegisterWindow;

    public GemsStore gemsStoreWindow;
    public MissingResourcesWindow missingResourceWindow;

    public PlayerProfileWindow profileWindow;
    public ConfirmDialog ConfirmDialogWindow;
    public ErrorDialog ErrorDialogWindow;
    public LoadingDialog LoadingDialogWindow;
    public System.Action onWindowCloseCallback;
    public System.Action onWindowOpenCallback;

    public UnitInfoWindow unitPopupWindow;
    
    // Header and Footer
    public RectTransform Header;
    public RectTransform Footer;
    public GameObject bottomButtons;

    public Canvas mainCanvas;
    public Canvas cameraCanvas;
    public RectTransform mainWindowsContainer;

    /// <summary>
    /// The "in" positions are the resting places read in Start, and the "out" positions are just
    /// past the top and bottom screen edges. Update moves the bars between the two.
    /// </summary>
    private Vector3 headerOutPosition;
    private Vector3 headerInPosition;
    private Vector3 footerOutPosition;
    private Vector3 footerInPosition;

    /// <summary>
    /// Distance moved per frame, not per second. The header moves 12 units a frame and the footer
    /// 1.3 times that, 15.6 units, so the slide speed follows the frame rate.
    /// </summary>
    private float headerFooterTransitionStep = 12.0f;
    /// <summary>
    /// While either flag is true, OpenWindow, OpenScreenWindow and CloseActiveWindow return at once
    /// without doing anything. Update clears the flag when a bar reaches its target.
    /// </summary>
    private bool isMovingInHeaderFooter;
    private bool isMovingOutHeaderFooter;
    
    /// <summary>
    /// Null when no window is open. Both open paths compare against it to ignore a request to
    /// reopen the same window.
    /// </summary>
    public WindowScript currentWindow;
    /// <summary>
    /// Set only by OpenWindow and reset to -1 by CloseActiveWindow. CloseActiveWindow reads it to
    /// decide whether the village is notified.
    /// </summary>
    private int currentWindowId;

    /// <summary>
    /// Loaded once in Awake from Resources and shared by every SetToGrayscale call. The image
    /// material and the font material are kept apart because Text needs its own.
    /// </summary>
    private Material grayscaleMaterial;
    private Material grayscaleMaterialFont;

    public TextFadeOutScript fadeOutText;
    public FadeOutImageText fadeOutImageText;
    #endregion

    #region Init
    private void Awake() {
        GuiManager.gui = this;

        // Every listed window starts inactive so that ShowWindow controls when it appears. The
        // RectTransform is cached here because ShowWindow sets its scale before the object is
        // first activated.
        for (int i = 0, count = allWindows.Length; i < count; i++) {
            if (allWindows[i] != null) {
                WindowScript window = allWindows[i];
                if(window.rectTransform == null)
                    window.rectTransform = window.GetComponent<RectTransform>();
                window.gameObject.SetActive(false);
            }
        }

        // If either asset is missing, Resources.Load returns null and the cast keeps it null.
        // SetToGrayscale then logs and applies null, which leaves default UI materials.
        grayscaleMaterial = Resources.Load("Materials/GrayScale_UI", typeof(Material)) as Material;
        grayscaleMaterialFont = Resources.Load("Materials/GrayScale_UI_Font", typeof(Material)) as Material;
    }
    
    // Use this for initialization
    private void Start() {

        // Runs in Start so the layout has already placed the bars. Example: on a 1080 by 1920
        // screen with a 200-unit header, headerOutPosition is (540, 2020). That puts a centered
        // pivot half the bar's height above the top edge. Screen.width / 2 is integer division, so
        // an odd width rounds down.
        if (Header != null) {
            headerInPosition = Header.position;
            headerOutPosition = new Vector2(Screen.width / 2, Screen.height + Header.rect.height / 2);
        }

        if (Footer != null) {
            footerInPosition = Footer.position;
            footerOutPosition = new Vector2(Screen.width / 2, -Footer.rect.height / 2);
        }
    }

    // Update is called once per frame
    private void Update() {

        // Without either bar nothing can clear the flags, so they are dropped here. Otherwise
        // every later open and close would be refused.
        if (Header == null && Footer == null) {
            isMovingInHeaderFooter = false;
            isMovingOutHeaderFooter = false;
        }

        // Whichever bar arrives first snaps both bars to their targets and ends the slide. This
        // keeps them in step even though the footer moves 1.3 times faster. The footer check still
        // runs in the same frame, but it finds the footer already in place.
        if (isMovingInHeaderFooter) {
            if (Header != null) {
                if (Header.position.y > headerInPosition.y)
                    Header.position = Vector3.MoveTowards(Header.position, headerInPosition, headerFooterTransitionStep);
                else {
                    Header.position = headerInPosition;
                    if(Footer != null)
                        Footer.position = footerInPosition;
                    isMovingInHeaderFooter = false;
                }
            }

            if (Footer != null) {
                if (Footer.position.y < footerInPosition.y)
                    Footer.position = Vector3.MoveTowards(Footer.position, footerInPosition, headerFooterTransitionStep * 1.3f);
                else {
                    Footer.position = footerInPosition;
                    if (Header != null)
                        Header.position = headerInPosition;
                    isMovingInHeaderFooter = false;
                }
            }
        }

        // Same as the slide-in, but on arrival both bars are also deactivated. CloseActiveWindow
        // turns them back on before sliding them in.
        if (isMovingOutHeaderFooter) {
            if (Header != null) {
                if (Header.position.y < headerOutPosition.y)
                    Header.position = Vector3.MoveTowards(Header.position, headerOutPosition, headerFooterTransitionStep);
                else {
                    Header.position = headerOutPosition;
                    Header.gameObject.SetActive(false);
                    if (Footer != null) {
                        Footer.position = footerOutPosition;
                        Footer.gameObject.SetActive(false);
                    }
                    isMovingOutHeaderFooter = false;
                }
            }

            if (Footer != null) {
                if (Footer.position.y > footerOutPosition.y)
                    Footer.position = Vector3.MoveTowards(Footer.position, footerOutPosition, headerFooterTransitionStep*1.3f);
                else {
                    Footer.position = footerOutPosition;
                    Footer.gameObject.SetActive(false);
                    if (Header != null) {
                        Header.position = headerOutPosition;
                        Header.gameObject.SetActive(false);
                    }
                    isMovingOutHeaderFooter = false;
                }
            }
        }
    }

    #endregion
       
    /// <summary>
    /// window is an allWindows index, usually a StaticData.Windows value. The early return repeats
    /// CloseActiveWindow's own animation check, so the forced close below always goes through.
    /// </summary>
    public void OpenWindow(int window) {
        if ((currentWindow != null && currentWindow == allWindows[window]) || isMovingInHeaderFooter || isMovingOutHeaderFooter) {
            return;
        }
        
        if (currentWindow != null) {
            // A forced close deactivates the old window at once, clears currentWindow and sets
            // isMovingInHeaderFooter. The flags set below then turn that slide-in into a
            // slide-out.
            CloseActiveWindow(true);
        }

        // When opening black out
        if (window != (int)StaticData.Windows.Inventory
            && window != (int)StaticData.Windows.Rituals 
            && window != (int)StaticData.Windows.Buildings) 
        {
            // Inventory, Rituals and Buildings open without the black overlay. Every other index
            // turns it on, and CloseActiveWindow turns it off again.
            blackOverlay.SetActive(true);
        }

        // Hides a backdrop left on by a dialog or popup so it does not sit behind the new window.
        if (blackBackground != null && blackBackground.activeSelf) {
            blackBackground.SetActive(false);
        }

        isMovingOutHeaderFooter = true;
        isMovingInHeaderFooter = false;

        if (RadialOverlay.instance != null) {
            RadialOverlay.instance.Hide();
        }

        // Selections are cleared before either village call is made.
        if (Village.instance != null) {
            Village.instance.deSelectEverything();
            
            // If this is a village view window dont save state (the visit window shows the neighbour's village, tactics and the camp window place units on it)
            if (window != (int)StaticData.Windows.Inventory 
                && window != (int)StaticData.Windows.NeighborCastle
                && window != (int)StaticData.Windows.Tactics
                && window != (int)StaticData.Windows.CampInteraction
                && window != (int)StaticData.Windows.Rituals 
                && window != (int)StaticData.Windows.Buildings
                && window != (int)StaticData.Windows.Quests
                && window != (int)StaticData.Windows.Kingdoms
                && window != (int)StaticData.Windows.Wallet) 
            {
                Village.instance.OnGuiWindowOpen();
            }
            else
                Village.instance.SaveLastState();
        }

        // Both fields are set before the coroutine starts, because ShowWindow reads currentWindow
        // rather than taking the window as an argument.
        currentWindowId = window;
        currentWindow = allWindows[window];

        StartCoroutine(ShowWindow());
    }

    /// <summary>
    /// The window is scaled to zero before it is activated and then shown over two yielded frames.
    /// Order per frame: OnOpenCallback while still inactive, then activation and PopulateWindow,
    /// then onWindowOpenCallback and the window's own ShowWindow.
    /// </summary>
    private IEnumerator ShowWindow() {

        currentWindow.rectTransform.localScale = Vector3.zero;
        currentWindow.OnOpenCallback();
        yield return true;

        currentWindow.gameObject.SetActive(true);

        currentWindow.PopulateWindow();
        yield return true;

        if (onWindowOpenCallback != null) {
            onWindowOpenCallback();
        }

        currentWindow.ShowWindow();
    }

    /// <summary>
    /// force true deactivates the window immediately. false lets the window's CloseWindow handle
    /// its own hiding. Either way the bars are reactivated and start sliding in.
    /// </summary>
    public void CloseActiveWindow(bool force = false) {

        if (currentWindow == null || isMovingInHeaderFooter || isMovingOutHeaderFooter) {
            return;
        }
		
        cameraBlackOverlay.SetActive (false);
        blackOverlay.SetActive(false);        

        if (bottomButtons != null) {
            bottomButtons.SetActive(true);
        }

        if (Header != null) {
            Header.gameObject.SetActive(true);
        }

        if (Footer != null) {
            Footer.gameObject.SetActive(true);
        }

        isMovingInHeaderFooter = true;
        isMovingOutHeaderFooter = false;
        
        currentWindow.OnCloseCallback(); // just in case
        
        if (Village.instance != null) {
            
            // Camera windows always notify the village on close. Other windows do so only when
            // they are not among the six below, which OpenWindow lists with the village-view windows.
            if (currentWindow.isCameraWindow) {
                Village.instance.OnGuiWindowClose();
            }
            else if (currentWindowId != (int)StaticData.Windows.Inventory
                   && currentWindowId != (int)StaticData.Windows.Rituals
                   && currentWindowId != (int)StaticData.Windows.Buildings
                   && currentWindowId != (int)StaticData.Windows.Quests
                   && currentWindowId != (int)StaticData.Windows.Kingdoms
                   && currentWindowId != (int)StaticData.Windows.Wallet) 
            {
                Village.instance.OnGuiWindowClose();
            } 
            
        }

        // Runs before currentWindow is cleared, so a subscriber can still read the closing window
        // through GuiManager.gui.currentWindow.
        if (onWindowCloseCallback != null) {
            onWindowCloseCallback();
        }

        if (force) {
            currentWindow.gameObject.SetActive(false);
            currentWindow = null;
        }
        else {
            currentWindow.CloseWindow();
            currentWindow = null;
        }

        // -1 matches no window index. A close right after this one cannot take the village branch
        // through the id check, although that close still returns first when nothing is open.
        currentWindowId = -1;
    }


    public void OpenQuestsWindow() {
        OpenScreenWindow(questsWindow);
    }

    /// <summary>
    /// Each call creates a new instance of the prefab under the camera canvas. The anchor settings
    /// stretch it to fill the canvas: anchors 0 to 1 with zero sizeDelta and zero offset.
    /// </summary>
    public void OpenKingdomsWindow() {

        GameObject go = Instantiate(guildWindow);
        go.transform.SetParent(cameraCanvas.transform);

        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.anchoredPosition3D = Vector3.zero;
        rt.sizeDelta = Vector2.zero;

        // Kept inactive so that ShowWindow activates it only after OnOpenCallback has run with
        // scale zero.
        go.SetActive(false);

        OpenScreenWindow(go.GetComponent<GuildWindowScript>());
    }

    /// <summary>
    /// Works like OpenKingdomsWindow, with the rituals prefab and its RitualsWindow component.
    /// </summary>
    public void OpenRitualsWindow() {

        GameObject go = Instantiate(ritualsWindow);
        go.transform.SetParent(cameraCanvas.transform);

        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.anchoredPosition3D = Vector3.zero;
        rt.sizeDelta = Vector2.zero;

        go.SetActive(false);

        OpenScreenWindow(go.GetComponent<RitualsWindow>());
    }

    /// <summary>
    /// Works like OpenKingdomsWindow, but the Facebook button is hidden on the new instance before
    /// it is deactivated and opened.
    /// </summary>
    public void OpenLoginRegisterWindow() {

        GameObject go = Instantiate(loginRegisterWindow);
        go.transform.SetParent(cameraCanvas.transform);

        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.anchoredPosition3D = Vector3.zero;
        rt.sizeDelta = Vector2.zero;
        go.GetComponent<LoginRegisterWindow>().HideFacebookButton();

        go.SetActive(false);

        OpenScreenWindow(rt.GetComponent<LoginRegisterWindow>());
    }

    /// <summary>
    /// Not tracked as currentWindow, so it does not close the open window or move the bars. The
    /// caller receives the popup component and drives it directly.
    /// </summary>
    public TradeGoodsPopup OpenGoodsPopup() {

        GameObject go = Instantiate(goodsPopup);
        go.transform.SetParent(mainWindowsContainer);
        // Putting the popup at the confirm dialog's sibling index pushes the dialog one place
        // later. The dialog is therefore drawn on top of the popup.
        go.transform.SetSiblingIndex(ConfirmDialogWindow.transform.GetSiblingIndex());

        RectTransform rt = go.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        // Scale is forced to one because SetParent keeps the world transform by default, which can
        // leave a scale other than one under the container.
        rt.localScale = Vector3.one;
        rt.anchoredPosition3D = Vector3.zero;
        rt.sizeDelta = Vector2.zero;

        return rt.GetComponent<TradeGoodsPopup>();
    }

    /// <summary>
    /// The by-reference version of OpenWindow. It always uses the camera overlay and hides the
    /// bottom buttons, and it does not set currentWindowId.
    /// </summary>
    public void OpenScreenWindow(WindowScript window) {
        if ((currentWindow != null && currentWindow == window) || isMovingInHeaderFooter || isMovingOutHeaderFooter) {
            return;
        }

        if (currentWindow != null) {
            CloseActiveWindow(true);
        }
        
        cameraBlackOverlay.SetActive(true);
        blackBackground.SetActive(false);

        if(bottomButtons != null)
            bottomButtons.SetActive(false);

        isMovingOutHeaderFooter = true;
        isMovingInHeaderFooter = false;

        if (RadialOverlay.instance != null)
            RadialOverlay.instance.Hide();

        if (Village.instance != null) {
            Village.instance.deSelectEverything();

            // Unlike OpenWindow's index list, the choice here rests only on the window's
            // isCameraWindow flag.
            if(window.isCameraWindow)
                Village.instance.OnGuiWindowOpen();
            else
                Village.instance.SaveLastState();
        }

        currentWindow = window;
        StartCoroutine(ShowWindow());
    }

    /// <summary>
    /// True only when a touch exists and the pointer with id 0 is over a UI object. Mouse input
    /// with no touches gives false.
    /// </summary>
    public static bool IsGUIMatter {
        get {
            if (Input.touchCount > 0 && EventSystem.current.IsPointerOverGameObject(0))
                return true;
            return false;
        }
    }

    /// <summary>
    /// The button parameters go into the labels' key fields rather than their text. The Confirm and
    /// Cancel actions are stored on the dialog, and Cancel may stay null.
    /// </summary>
    public void ShowConfirmDialogWindow(string Message, Action Confirm, Action Cancel = null, string okButtonText = "confirm_ok", string cancelButtonText = "confirm_cancel") {
        ConfirmDialogWindow.Message.text = Message;
        ConfirmDialogWindow.OnOkClick = Confirm;
        ConfirmDialogWindow.OnCancelClick = Cancel;
        ConfirmDialogWindow.okButtonText.key = okButtonText;
        ConfirmDialogWindow.cancelButtonText.key = cancelButtonText;
        ConfirmDialogWindow.ShowWindow();
        // The backdrop is turned on after ShowWindow here, but before it in ShowErrorDialogWindow.
        // Neither method turns it off.
        blackBackground.SetActive(true);
    }

    public void ShowErrorDialogWindow(string Message, Action Ok = null, string okButtonText = "error_ok") {
        ErrorDialogWindow.Message.text = Message;
        ErrorDialogWindow.okButtonText.key = okButtonText;
        ErrorDialogWindow.OnOkClick = Ok;
        blackBackground.SetActive(true);
        ErrorDialogWindow.ShowWindow();
    }

    /// <summary>
    /// Leaves blackBackground alone, unlike the confirm and error dialogs.
    /// </summary>
    public void ShowLoadingWindow(string Message) {
        LoadingDialogWindow.Message.text = Message;
        LoadingDialogWindow.ShowWindow();
    }

    /// <summary>
    /// The activeSelf check skips CloseWindow when the loading dialog is not showing, so calling
    /// this twice is harmless.
    /// </summary>
    public void HideLoadingWindow() {
        if (LoadingDialogWindow.gameObject.activeSelf) {
            LoadingDialogWindow.CloseWindow();
        }
    }

    /// <summary>
    /// Does nothing when no popup is assigned. Otherwise it turns on the shared backdrop and passes
    /// the unit id and offense mode to the popup.
    /// </summary>
    public void ShowUnitPopup(int unitId,bool offenseMode)
    {

        if (unitPopupWindow == null) {
            return;
        }

        blackBackground.SetActive(true);

        unitPopupWindow.ShowPopup(unitId,offenseMode);
    }

    /// <summary>
    /// Bypasses currentWindow, so an open window stays open underneath. The window is shown before
    /// it is populated.
    /// </summary>
    public void ShowSocialWindow() {
        if (socialWindow != null) {
            blackOverlay.SetActive(true);
            socialWindow.ShowWindow();
            socialWindow.PopulateWindow();
        }
    }

    /// <summary>
    /// The profile id and the hideButtons flag are stored on the window before PopulateWindow,
    /// which runs before ShowWindow.
    /// </summary>
    public void ShowProfileWindow(int id, bool hideButtons = false) {

        if (profileWindow != null) {
            blackBackground.SetActive(true);
            profileWindow.gameObject.SetActive(true);
            profileWindow.playerProfile = id;
            profileWindow.hideButtons = hideButtons;
            profileWindow.PopulateWindow();
            profileWindow.ShowWindow();
        }
    }

    /// <summary>
    /// Like the gems store below, this shows and populates the window without setting any overlay
    /// or backdrop.
    /// </summary>
    public void ShowInventoryWindow() {
        if (inventoryWindow != null) {
            inventoryWindow.ShowWindow();
            inventoryWindow.PopulateWindow();
        }
    }

    public void ShowGemsStore() {
        if (gemsStoreWindow != null) {
            gemsStoreWindow.ShowWindow();
            gemsStoreWindow.PopulateWindow();
        }
    }

    public void ShowMissingResourcesWindow(Action confirm) {
        if (missingResourceWindow != null) {
            blackBackground.SetActive(true);
            missingResourceWindow.gameObject.SetActive(true);
            missingResourceWindow.ShowWindow();
            // The buy callback is assigned after ShowWindow, so anything ShowWindow runs
            // synchronously sees the previous onBuyClick.
            missingResourceWindow.onBuyClick = confirm;
        }
    }

    /// <summary>
    /// With recursive false, only components on go itself change. With true, every child, including
    /// inactive ones, gets the grayscale materials too.
    /// </summary>
    public void SetToGrayscale(GameObject go, bool recursive = false) {

        // Only logs and carries on. Null materials then behave like RemoveGrayscale.
        if (grayscaleMaterial == null || grayscaleMaterialFont == null) {
            Debug.Log("Grayscale material is null");
        }

        setGameObjectMaterial(go, grayscaleMaterial, grayscaleMaterialFont, recursive);
    }

    public void RemoveGrayscale(GameObject go, bool recuresive = false) {
        setGameObjectMaterial(go, null, null, recuresive);
    }

    /// <summary>
    /// Passing null materials restores Unity's default UI material. The outline and shadow effects
    /// are on exactly when matText is null, so they are off while the grayscale font is in use.
    /// </summary>
    static private void setGameObjectMaterial(GameObject go, Material matImage, Material matText, bool recursive) {
        Image image = go.GetComponent<Image>();
        if (image != null) {
            image.material = matImage;
        }

        RawImage rImage = go.GetComponent<RawImage>();
        if (rImage != null) {
            rImage.material = matImage;
        }

        Text text = go.GetComponent<Text>();
        if (text != null) {
            text.material = matText;
            
            // switch outline and shadow value
            Outline outline = go.GetComponent<Outline>();
            // Outline derives from Shadow, so on an object with only an Outline both lookups
            // return the same component, and it is set the same way twice.
            Shadow shadow = go.GetComponent<Shadow>();
            if (outline != null) {
                outline.enabled = (matText == null) ? true : false;
            }
            if (shadow != null) {
                shadow.enabled = (matText == null) ? true : false;
            }
        }

        SpriteRenderer sprite = go.GetComponent<SpriteRenderer>();
        if (sprite != null) {
            sprite.material = matImage;
        }

        if (recursive) {
            // Passing true includes inactive children. GetComponentsInChildren also returns the
            // root's own components, so the root is set again with the same values.
            Image[] imgs = go.GetComponentsInChildren<Image>(true);
            int length = imgs.Length;
            if (imgs != null && length > 0) {
                for (int c = 0; c < length; c++) {
                    imgs[c].material = matImage;
                }
            }

            RawImage[] rimgs = go.GetComponentsInChildren<RawImage>(true);
            int rlength = rimgs.Length;
            if (rimgs != null && rlength > 0) {
                for (int c = 0; c < rlength; c++) {
                    rimgs[c].material = matImage;
                }
            }

            Text[] texts = go.GetComponentsInChildren<Text>(true);
            int tlength = texts.Length;
            if (texts != null && tlength > 0) {
                for (int c = 0; c < tlength; c++) {
                    Text txt = texts[c];
                    txt.material = matText;
                    
                    // switch outline and shadow value
                    Outline outline = txt.GetComponent<Outline>();
                    Shadow shadow = txt.GetComponent<Shadow>();
                    if (outline != null) {
                        outline.enabled = (matText == null) ? true : false;
                    }
                    if (shadow != null) {
                        shadow.enabled = (matText == null) ? true : false;
                    }
                }
            }

            SpriteRenderer[] sprites = go.GetComponentsInChildren<SpriteRenderer>(true);
            if (sprites != null && sprites.Length > 0) {
                for (int c = 0; c < sprites.Length; c++) {
                    sprites[c].material = matImage;
                }
            }
        }
    }

    /// <summary>
    /// Each call spawns a new TextFadeOutScript copy. The main canvas transform is passed as the
    /// spawn parent when it is set, and null otherwise.
    /// </summary>
    public void ShowFadeOutText(string text, float timer = 1.0f, float speed = 3.0f, float startPosition = 0) {

        if (fadeOutText == null) {
            return;
        }

        Transform spawnTranform = null;

        if (mainCanvas != null) {
            spawnTranform = mainCanvas.transform;
        }

        TextFadeOutScript fadeout = Instantiate(fadeOutText);
        fadeout.ShowText(text, timer, speed, spawnTranform, startPosition);
    }

    public void ShowFadeOutImageText(string amount, Sprite icon, string text, float timer = 1.0f, float speed = 3.0f, float startPosition = 0)
    {
        if(fadeOutImageText == null)
        {
            return;
        }

        // Unlike ShowFadeOutText, the Header transform is passed as the spawn parent, even while
        // the header is slid out or inactive.
        FadeOutImageText fadeout = Instantiate(fadeOutImageText);
        fadeout.ShowText(amount,icon,text, timer, speed, Header, startPosition);
    }


    // Scene Managment

    public void SwitchScene(string sceneName) {

        // With clouds present, the load waits for WaitForTheClouds. Without them the scene loads
        // at once and StaticData.SceneLoadingTime is not updated.
        if (CloudsManager.Clouds != null) {
            CloudsManager.Clouds.Show();
            StartCoroutine(WaitForTheClouds(sceneName));
        }
        else {
            SceneManager.LoadSceneAsync(sceneName);
        }
    }

    /// <summary>
    /// Spends about one second before loading, zooming the camera out when one exists and otherwise
    /// just waiting.
    /// </summary>
    private IEnumerator WaitForTheClouds(string sceneName) {

        float currentTime = 0.0f;
        float totalTime = 1.0f;


        if (CameraScript.instance != null) {

            while (currentTime < totalTime) {
                // Grows by 0.1 per frame rather than per second. At 60 frames per second the loop
                // runs about 60 times, adding roughly 6 to the orthographic size.
                CameraScript.instance.attachedCamera.orthographicSize += 0.1f;

                currentTime += Time.deltaTime;

                yield return new WaitForEndOfFrame();
            }
        }
        else {
            yield return new WaitForSeconds(totalTime);
        }

        // Realtime is recorded just before the async load starts, so timing measured from it
        // includes the load.
        StaticData.SceneLoadingTime = Time.realtimeSinceStartup;
        SceneManager.LoadSceneAsync(sceneName);
    }
    
    /// <summary>
    /// Clears the saved Facebook flag and login credentials, writes PlayerPrefs to disk, and nulls
    /// the three API tokens before going to the Login scene.
    /// </summary>
    public void Logout() {
        PlayerPrefs.SetInt("facebook_logged", 0);
        PlayerPrefs.DeleteKey("login_email");
        PlayerPrefs.DeleteKey("login_password");
        PlayerPrefs.Save();

        StaticData.API_AuthToken = null;
        StaticData.API_AuthenticityToken = null;
        StaticData.API_Cookie = null;

        SwitchScene("Login");
    }
}

/// <summary>
/// Lets the player choose a banner form, symbol and color through three snapping scrollers and
/// hands the chosen indices to the guild window on confirm.
/// </summary>
public class ChooseBannerWindowScript : MonoBehaviour {
    public GuildWindowScript guildWindow;


    public Image flagImage;
    public Image flagFrameImage;
    public Image flagLogoImage;

    public ScrollerSnap scrollerSnapForm;
    public ScrollerSnap scrollerSnapSybmol;
    public ScrollerSnap scrollerSnapColor;

    private int currentFormIndex;
    private int currentSymbolIndex;
    private int currentColorIndex;

    private bool isInitiallized;

    /// <summary>
    /// Each scroller reports its index through its CallbackMethod. The current banner images and
    /// indices change only through these callbacks or PopulateWindow.
    /// </summary>
    public void Init() {
        scrollerSnapForm.CallbackMethod = OnFormCallback;
        scrollerSnapSybmol.CallbackMethod = OnSymbolCallback;
        scrollerSnapColor.CallbackMethod = OnColorCallback;

        isInitiallized = true;
    }

    /// <summary>
    /// Init is run lazily once. The three callbacks are applied directly so the images are correct
    /// before the scrollers move. SetScreen then moves each scroller to its starting index.
    /// </summary>
    public void PopulateWindow(int formIndex, int symbolIndex, int colorIndex) {
        if (!isInitiallized) {
            Init();
        }

        currentFormIndex = formIndex;
        currentSymbolIndex = symbolIndex;
        currentColorIndex = colorIndex;

        gameObject.SetActive(true);

        OnFormCallback(formIndex);
        OnSymbolCallback(symbolIndex);
        OnColorCallback(colorIndex);

        scrollerSnapForm.SetScreen(formIndex);
        scrollerSnapSybmol.SetScreen(symbolIndex);
        scrollerSnapColor.SetScreen(colorIndex);
    }

    private void OnFormCallback(int index) {
        flagImage.sprite = KingdomBannerManager.GetForm(index);
        flagFrameImage.sprite = KingdomBannerManager.GetFrame(index);
        currentFormIndex = index;
    }

    private void OnSymbolCallback(int index) {
        flagLogoImage.sprite = KingdomBannerManager.GetSymbol(index);
        currentSymbolIndex = index;
    }

    private void OnColorCallback(int index) {
        // The same color index colors every part. The flag body uses variant 0 and the frame and
        // logo variant 1.
        flagImage.color = KingdomBannerManager.GetColor(index, 0);
        flagFrameImage.color = KingdomBannerManager.GetColor(index, 1);
        flagLogoImage.color = KingdomBannerManager.GetColor(index, 1);
        currentColorIndex = index;
    }

    /// <summary>
    /// Sends whatever indices the last callbacks or PopulateWindow left, so it works without the
    /// player touching any scroller.
    /// </summary>
    public void OnConfirmClicked() {
        guildWindow.OnBannerConfirmed(currentFormIndex, currentSymbolIndex, currentColorIndex);
    }
}

/// <summary>
/// Fills one contributor row from a PlayerInfo. The numbers are formatted with
/// StaticData.NumberFormat, and the avatar is loaded asynchronously.
/// </summary>
public class ContributorItemScript : MonoBehaviour {

    public RawImage avatarImage;
    public Text wealthText;
    public Text workersText;
    public Text gemsText;
    public Text playerNameText;
    public Text rankingText;

    private PlayerInfo playerInfo;

    public void Populate(PlayerInfo pInfo, int index) {
        playerInfo = pInfo;
        wealthText.text = StaticData.NumberFormat(playerInfo.wealth);
        workersText.text = StaticData.NumberFormat(playerInfo.workers);
        gemsText.text = StaticData.NumberFormat(playerInfo.credits);
        playerNameText.text = playerInfo.name;
        // The rank shows index exactly as passed, so the caller decides whether counting starts at
        // 0 or 1.
        rankingText.text = index.ToString();

        ApiService.instance.DownloadTexture(playerInfo.avatarLink, AvatarCallback);
    }

    /// <summary>
    /// The error argument is ignored. On a failed download the image keeps its previous texture,
    /// and the null check covers a missing avatarImage reference.
    /// </summary>
    private void AvatarCallback(Texture2D avatarTx, string error) {
        if (avatarTx != null && avatarImage != null)
            avatarImage.texture = avatarTx;
    }
}

/// <summary>
/// Shows one country entry, with its name set at once and its flag downloaded from flagUrl.
/// Clicking the entry reports the flag texture and country to the callback given at Populate.
/// </summary>
public class CountryItemScript : MonoBehaviour {

    private Country country;
    private Action<Texture, Country> onClick;

    public RawImage flagImage;
    public Text countryNameText;


    public void Populate(Country country, Action<Texture, Country> onClick) {

        this.country = country;
        this.onClick = onClick;

        countryNameText.text = country.name;
        ApiService.instance.DownloadTexture(country.flagUrl, AvatarCallback);
    }

    /// <summary>
    /// Passes flagImage.texture as it is at click time, which is whatever the RawImage held before
    /// the download finished if it has not finished yet.
    /// </summary>
    public void OnItemClicked() {
        if (onClick != null) {
            onClick(flagImage.texture, country);
        }
    }

    /// <summary>
    /// Any result without both a texture and a flag image starts the same download again. The
    /// request keeps repeating for as long as that holds.
    /// </summary>
    private void AvatarCallback(Texture2D avatarTx, string error) {
        if (avatarTx != null && flagImage != null)
            flagImage.texture = avatarTx;
        else
            // Re-download frame
            ApiService.instance.DownloadTexture(country.flagUrl, AvatarCallback);
    }
}

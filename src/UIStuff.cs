/*
 * Drives the app's screen-space UI as one scene-wide MonoBehaviour, reached through a static
 * instance that is found on first use. Two menu systems coexist: ShowMenu switches between whole
 * screens such as main, setup and edit, while GoToMenu keeps a stack of UIMenu children under
 * menuHierachyHolder and shows only its top entry. Each frame, Update opens a delayed dropdown,
 * refits the layout when the screen size, scale or safe area changes, and maps the Cancel button
 * to closing whichever screen or popup is frontmost. The popup methods store the item a popup was
 * opened for in fields, so later button handlers can act on it, and HidePopups resets that state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using System.Collections.Generic;

public class UIStuff : MonoBehaviour
{
    #region Instance
    /// <summary>
    /// Decides which action DismissPopups applies when the selected die is clicked again soon after
    /// its popup opened; None matches none of the four checks there, so it does nothing.
    /// </summary>
    public enum DicePopupShortCutType { Delete, Disregard, Pin, Reroll, None }

    /// <summary>
    /// True while the main UI holder is hidden by ToggleUI; CanUseKeyboardShortcut reads it so the
    /// toggle key keeps working while the UI is hidden.
    /// </summary>
    static bool hideUI = false;
    private static UIStuff _instance;
    public static UIStuff instance
    {
        get {
            // Looked up only once and then cached; every static method here goes through this
            // property, so the scene needs one UIStuff object.
            if (_instance == null)
                _instance = FindObjectOfType<UIStuff>().GetComponent<UIStuff>();
            return _instance;
        }
    }
    #endregion  

    /// <summary>
    /// Name of the last screen passed to ShowMenu; ShowMenu reads the old value to run cleanup when
    /// leaving "edit".
    /// </summary>
    public static string currentMenu = "main";
    /// <summary>
    /// Set by ShowDicePopup and cleared by HidePopups; DismissPopups applies its click shortcut
    /// only while this is true.
    /// </summary>
    public static bool showingDicePopup = false;
    public static DicePopupShortCutType dicePopupShortcut = DicePopupShortCutType.Reroll;

    // LISTS //////////////////////////
    private List<UIMenu> currentUIMenuStack = new List<UIMenu>();

    // OBJECTS: IMPORTANT!!!!! /////////////////////
    public UnityEngine.UI.Text creditsText;
    public TextAsset creditsTextFile;
    public UnityEngine.UI.Text uiMenuTitle;
    public Transform menuHierachyHolder;
    /// <summary>
    /// Filled once by InitUIMenus; a null value means the menus have not been collected yet.
    /// </summary>
    UIMenu[] allUIMenus;
    /// <summary>
    /// Frames left before spindownDropdown.Show is called in Update; zero means nothing is pending.
    /// </summary>
    private int dropdownFrameDelay = 0;

    // Android permission hotfix stuff
    public GameObject imageImportButton;
    public RectTransform imageSelectBackButton;

    // MOBILE SIZE RESIZES
    public RectTransform[] buttonsToResize;
    public RectTransform[] slidersToResize;
    public RectTransform[] dropdownsToResize;
    public SinputSystems.Rebinding.SinputRebinder sinputRebinder;

    // MATCH UI TO SCREEN /////////////////////////
    public RectTransform mainUIMenu;
    public RectTransform buttonPanel;
    public GameObject hotbar;
    bool showingHotbar = true;
    public RectTransform hotbarTransform;
    public Transform hotbarContentHolder;
    public Transform hotbarAddButton;
    public GameObject hotbarButtonPrefab;
    public GameObject expressionBar;
    public RectTransform expressionBarTransform;
    private bool showingExpressionBar;

    // SETUP MENUS, ETC //////////////////////////////
    public GameObject mainUIHolder;
    public GameObject setupMenu;
    public RectTransform menuRect;
    public GameObject savedRollEditMenu;
    public GameObject bagEditMenu;
    public GameObject moveToBagMenu;
    public GameObject editMenu;
    public GameObject shapeSelectMenu;
    public GameObject imageSelectMenu;
    public GameObject rebindMenu;
    public GameObject expressionStatsMenu;

    // Screen safe area and such fitting, literally the most ANNOYING thing I've ever had to do
    public RectTransform safeAreaFitter_Panel;
    public RectTransform nonSafeTop_panel;
    public RectTransform nonSafeBottom_panel;
    public RectTransform nonSafeLeft_panel;
    public RectTransform nonSafeRight_panel;
    /// <summary>
    /// These start at values no real screen or scale can have, so the first FitStuffToScreen call
    /// never matches the cache and runs the full layout.
    /// </summary>
    private int lastScreenWidth = -3;
    private int lastScreenHeight = -3;
    public CanvasScaler canvasScaler;
    float lastCanvasScale = -1;
    private Rect lastSafeArea = new Rect(0, 0, 0, 0);
    /// <summary>
    /// Height in screen pixels of the unsafe strip at the bottom, kept for BottomBarUpdate, which
    /// divides it by the canvas scale.
    /// </summary>
    private float screenBottomSafeDistance = 0;

    public RectTransform popupDialogueWindow;

    // Event for useful things
    public UnityEvent displaySizeChange;

    // Popups aaaaaaaaa //////////////////////////////
    public RectTransform hotbarBackground;

    // Holy shit this sucks but you have to do it this way if you want to use
    // the "lost focus of input field will let you submit" shit
    private Die hotbarPopupDieReference;
    /// <summary>
    /// Saved-roll index for the open hotbar popup; HidePopups resets it to -1.
    /// </summary>
    private int hotbarPopupindex = -1;
    private string hotbarPopupBagReference;
    /// <summary>
    /// Selects which of the three stored references the HotbarPopup handlers act on.
    /// </summary>
    DiceBrowser.HotbarItemType currentPopupIsFor = DiceBrowser.HotbarItemType.Die;
    public RectTransform popupBG;
    public RectTransform hotbarPopup, dicePopup, hotbarAddPopup, imagePopup;
    public UnityEngine.UI.Text dicePopupLabel;
    DieObject selectedDiceForPopup;
    public GameObject dicePopupStatusIcon_pinned;
    public GameObject dicePopupStatusIcon_disregarded;
    public GameObject dicePopupStatusIcon_explodedChild;
    public GameObject dicePopupStatusIcon_spundown;
    public GameObject dicePopupStatusIcon_wasNotRolled;
    public UnityEngine.UI.Dropdown spindownDropdown;
    /// <summary>
    /// Maps each spindown dropdown option to an index in the die's faces array, in the same order
    /// as the options.
    /// </summary>
    public List<int> spindownDropdownIndices;
    /// <summary>
    /// Time the dice popup opened; -99 keeps the 0.5 second quick-click window in DismissPopups
    /// closed until a popup sets it.
    /// </summary>
    float timeWhenPopupDiceWasSelected = -99;

    /// <summary>
    /// Collects every UIMenu under the hierarchy holder, hides them all and starts the stack with
    /// the child named MenuTop. It expects such a child to exist, since element 0 of the stack is
    /// read right after the loop.
    /// </summary>
    void InitUIMenus()
    {
        // Guards against running twice, which would push MenuTop onto the stack again.
        if (allUIMenus != null)
            return;

        allUIMenus = menuHierachyHolder.gameObject.GetComponentsInChildren<UIMenu>();
        for (int i = 0; i < allUIMenus.Length; i++)
        {
            allUIMenus[i].gameObject.SetActive(false);
            if (allUIMenus[i].gameObject.name == "MenuTop")
            {
                currentUIMenuStack.Add(allUIMenus[i]);
                allUIMenus[i].gameObject.SetActive(true);
            }
        }
        // The title falls back to the object name when no display name is set; GoToMenu uses the
        // same rule for the top of the stack.
        if (currentUIMenuStack[0].displayName == "")
            uiMenuTitle.text = currentUIMenuStack[0].gameObject.name;
        else
            uiMenuTitle.text = currentUIMenuStack[0].displayName;
    }

    public void GoToPreviousMenu() {
        InitUIMenus();
        // At the root there is nothing to pop, so Back leaves the menu hierarchy and returns to
        // the main screen.
        if (currentUIMenuStack.Count == 1)
        {
            ShowMain();
            return;
        }
        // Pops the current menu, then redisplays the new top with goingBack set, so GoToMenu does
        // not push it a second time.
        currentUIMenuStack.RemoveAt(currentUIMenuStack.Count - 1);
        GoToMenu(currentUIMenuStack[currentUIMenuStack.Count - 1].gameObject.name, false, true);
    }
    public void GoQuit() {
        Application.Quit();
    }

    public void GoToMenu(string menuName) {
        GoToMenu(menuName, false, false);
    }
    public void GoToMenuInstantly(string menuName) {
        GoToMenu(menuName, true, false);
    }
    /// <summary>
    /// Pushes the named menu, shows only the top of the stack and updates the title. With goInstant
    /// the stack is first cut back to its root, so Back from the new menu returns straight to
    /// MenuTop. With goingBack nothing is pushed and the existing top is shown.
    /// </summary>
    public void GoToMenu(string menuName, bool goInstant, bool goingBack = false)
    {
        InitUIMenus();
        if (goInstant == true)
        {
            // Removing index 1 repeatedly keeps element 0, the MenuTop root, in place.
            while(currentUIMenuStack.Count > 1)
            {
                currentUIMenuStack.RemoveAt(1);
            }
        }

        if(goingBack == false)
        {
            // Every UIMenu whose object name matches is pushed; if none matches, the stack is
            // unchanged and the current top stays visible.
            for (int i = 0; i < allUIMenus.Length; i++)
            {
                if (allUIMenus[i].gameObject.name == menuName)
                {
                    currentUIMenuStack.Add(allUIMenus[i]);
                }
            }
        }

        // The credits text is rebuilt on each visit from the version string and the credits asset,
        // with extra lines that depend on the platform.
        if (menuName == "Credits")
        {
            creditsText.text = GlobalStuff.versionNumberString;
            creditsText.text += "\n" + creditsTextFile.text;
            creditsText.text += "\n\nDice expressions results calculated using Expression Parser by Alex Example";

            if (GlobalStuff.IsMobile())
                creditsText.text += "\n\nWavUtility by Sam Example";

            if (GlobalStuff.isIOS)
                creditsText.text += "\n\nThanks to Jordan Sample (@jordansample) for Xcode help";

            creditsText.text += "\n";
        }

        // Opening the user values menu asks UserVars to rebuild its group list.
        if (menuName == "UserValues")
            UserVars.instance.ShowGroupList();

        // Compares by reference with the top of the stack, so exactly that one menu object is
        // active afterwards.
        for (int i = 0; i < allUIMenus.Length; i++)
        {
            if (allUIMenus[i] != currentUIMenuStack[currentUIMenuStack.Count - 1])
            {
                allUIMenus[i].gameObject.SetActive(false);
            }
            else
            {
                allUIMenus[i].gameObject.SetActive(true);
            }
        }

        if (currentUIMenuStack[currentUIMenuStack.Count - 1].displayName == "")
            uiMenuTitle.text = currentUIMenuStack[currentUIMenuStack.Count - 1].gameObject.name;
        else
            uiMenuTitle.text = currentUIMenuStack[currentUIMenuStack.Count - 1].displayName;
    }

    // Update is called once per frame
    void Update () {

        // Hider frame delay for whatever reason I EVEN DON'T KNOW WHAT
        if (dropdownFrameDelay > 0)
        {
            // Counts down once per frame and opens the dropdown list when the count reaches zero.
            // With the value 2 set by DicePopupOpenSpindown, Show runs on the second Update after
            // that call.
            dropdownFrameDelay--;
            if(dropdownFrameDelay == 0)
            {
                spindownDropdown.Show();
            }
        }

        // Runs every frame but returns at once unless the screen size, canvas scale or safe area
        // has changed.
        FitStuffToScreen();

        // The toggle is ignored while an input field has focus, so typing the key into a text
        // field does not hide the UI.
        if (Sinput.GetButtonDown("Toggle UI") && CanUseKeyboardShortcut())
            ToggleUI();

        // Cancel is ignored while RollHotkeys is listening for a key binding. Otherwise the
        // branches form a priority order: each branch closes one overlay, and the first active
        // window in the list wins, so one press closes only one layer.
        if (Sinput.GetButtonDown("Cancel") && RollHotkeys.listenForBinding == false)
        {
            if (ColorSelectionUI.instance.colorSelectWindow.gameObject.activeInHierarchy)
            {
                ColorSelectionUI.instance.DismissColorSelect();
            }
            else if (shapeSelectMenu.activeInHierarchy)
            {
                ShapeList.instance.CancelChooseShape();
            }
            else if (imageSelectMenu.activeInHierarchy)
            {
                DieImages.instance.CancelChooseImage();
            }
            else if (editMenu.activeInHierarchy)
            {
                DieCollection.instance.CancelSOEdit();
            }
            else if (expressionStatsMenu.activeInHierarchy)
            {
                ExpressionTester.instance.CloseUI();
            }
            else if (savedRollEditMenu.activeInHierarchy)
            {
                DieCollection.instance.CancelSavedRollEdit();
            }
            else if (bagEditMenu.activeInHierarchy)
            {
                BagEditor.instance.CancelEditBag();
            }
            else if (moveToBagMenu.activeInHierarchy)
            {
                MoveToBag.instance.CancelMove();
            }
            else if(rebindMenu.activeInHierarchy)
            {
                // Pass, do nothing. Let the cancel close the rebind menu
            }
            else if (popupBG.gameObject.activeInHierarchy)
            {
                DismissPopups();
            }
            else if (popupDialogueWindow.gameObject.activeInHierarchy)
            {
                PopupDialogue.instance.PopupCancel();
            }
            else if (allUIMenus[0].transform.parent.gameObject.activeInHierarchy == true)
            {
                // The parent of the UIMenus is active, so a menu stack is on screen, and Cancel
                // steps back one level.
                GoToPreviousMenu();
            }
            else
            {
                // Nothing else is open, so Cancel opens the setup screen.
                ShowMenu("setup");
            }
        }
	}

    private void Start()
    {
        // Android permission hotfix stuff
        #region Android permission hotfix stuff
        // Hide the image import button if it's set in the file
        if (GlobalStuff.hideImageImportButton == true)
        {
            // With the import button hidden, the back button is widened to the full width of its
            // parent and centred horizontally to fill the freed space.
            imageImportButton.SetActive(false);
            imageSelectBackButton.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, imageSelectBackButton.parent.GetComponent<RectTransform>().rect.width);
            imageSelectBackButton.localPosition = new Vector3(0, imageSelectBackButton.localPosition.y, 0);
        }
        #endregion
    }

    /// <summary>
    /// On mobile, the listed controls are made taller first (buttons and dropdowns 60, sliders 40)
    /// and any LayoutElement minimum is raised to match, so layout groups do not shrink them back.
    /// </summary>
    private void Awake()
    {
        // Mobile Resizing
        if (GlobalStuff.IsMobile())
        {
            for (int i = 0; i < buttonsToResize.Length; i++)
            {
                buttonsToResize[i].SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60);
                LayoutElement le = buttonsToResize[i].GetComponent<LayoutElement>();
                if(le != null)
                    le.minHeight = 60;
            }

            for (int i = 0; i < slidersToResize.Length; i++)
            {
                slidersToResize[i].SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 40);
                LayoutElement le = slidersToResize[i].GetComponent<LayoutElement>();
                if (le != null)
                    le.minHeight = 40;
            }

            for (int i = 0; i < dropdownsToResize.Length; i++)
            {
                SetDropdownToMobileHeight(dropdownsToResize[i]);
            }
        }

        // Restores the bar visibility from the last session; with no saved value the hotbar is
        // shown and the expression bar hidden.
        showingHotbar = PlayerPrefs.GetInt("SessionShowingHotbar", 1) == 1;
        showingExpressionBar = PlayerPrefs.GetInt("SessionShowingExpressionBar", 0) == 1;

        InitUIMenus();

        // Applies the restored visibility to the bars and the button panel offset.
        BottomBarUpdate();
    }

    /// <summary>
    /// Sets a dropdown to 60 units high and its list item rows to 40. skipMainRect leaves the
    /// dropdown's own rect alone but still sets the rows and any LayoutElement heights.
    /// </summary>
    public static void SetDropdownToMobileHeight(RectTransform dd, bool skipMainRect = false)
    {
        if(skipMainRect == false)
            dd.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60);
        // The item text's parent is the row in the dropdown template, so this sets the height of
        // each option in the opened list.
        dd.GetComponent<Dropdown>().itemText.transform.parent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 40);
        if (dd.gameObject.GetComponent<LayoutElement>())
        {
            dd.gameObject.GetComponent<LayoutElement>().minHeight = 60;
            dd.gameObject.GetComponent<LayoutElement>().preferredHeight = 60;
        }
    }

    /// <summary>
    /// Sets the height and also the LayoutElement minimum, so a parent layout group keeps the new
    /// height.
    /// </summary>
    public static void SetElementHeight(RectTransform rt, float h)
    {
        rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);
        LayoutElement le = rt.GetComponent<LayoutElement>();
        if(le != null)
        {
            le.minHeight = h;
        }
    }


    public void OpenRebindMenu()
    {
        // Sinput's rebind flag is set before the rebinder opens and the Rebinding screen is shown.
        Sinput.inRebindMenu = true;
        sinputRebinder.OpenRebindMenu();
        ShowMenu("Rebinding");
    }


    /// <summary>
    /// Converts Screen.safeArea from pixels to canvas units by dividing by the scale factor, then
    /// sizes the safe panel and the four unsafe border panels. For example, on a 2340-pixel-high
    /// screen with safe area y 100, height 2140 and scale 2, the bottom panel is 50 units and the
    /// top panel (2340 - 2240) / 2 = 50.
    /// </summary>
    void FitStuffToScreen()
    {
        if (lastScreenWidth == Screen.width && lastScreenHeight == Screen.height && lastCanvasScale == canvasScaler.scaleFactor && lastSafeArea == Screen.safeArea)
            return;

        // Let the tray know that the screen resized to reposition
        TraySizer.ToggledCustomSized();

        Rect safeArea = Screen.safeArea;
        // Two calls are needed because each sets only one axis, first horizontal from the left
        // edge and then vertical from the bottom edge.
        safeAreaFitter_Panel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, safeArea.x / canvasScaler.scaleFactor, safeArea.width / canvasScaler.scaleFactor);
        safeAreaFitter_Panel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, safeArea.y / canvasScaler.scaleFactor, safeArea.height / canvasScaler.scaleFactor);

        nonSafeTop_panel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, (Screen.height - (safeArea.y + safeArea.height)) / canvasScaler.scaleFactor);
        nonSafeBottom_panel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0, (safeArea.y) / canvasScaler.scaleFactor);
        nonSafeLeft_panel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, safeArea.x / canvasScaler.scaleFactor);
        nonSafeRight_panel.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Right, 0, (Screen.width - (safeArea.x + safeArea.width)) / canvasScaler.scaleFactor);

        screenBottomSafeDistance = safeArea.y;

        // In landscape the menu is a 300-unit strip on the left; in portrait it fills the whole
        // screen.
        if (Screen.width > Screen.height)
        {
            menuRect.anchorMin = new Vector2(0, 0);
            menuRect.anchorMax = new Vector2(0, 1);

            menuRect.offsetMin = new Vector2(0, 0);
            menuRect.offsetMax = new Vector2(300, 0);
        }
        else
        {
            menuRect.anchorMin = new Vector2(0, 0);
            menuRect.anchorMax = new Vector2(1, 1);

            menuRect.offsetMin = Vector2.zero;
            menuRect.offsetMax = Vector2.zero;
        }

        // In landscape with setup open, the main UI starts 300 units from the left so it sits
        // beside the menu strip.
        if (Screen.width > Screen.height && setupMenu.activeInHierarchy == true)
        {
            mainUIMenu.anchorMin = new Vector2(0, 0);
            mainUIMenu.anchorMax = new Vector2(1, 1);

            mainUIMenu.offsetMin = new Vector2(300, 0);
            mainUIMenu.offsetMax = Vector2.zero;
        }
        else
        {
            mainUIMenu.anchorMin = new Vector2(0, 0);
            mainUIMenu.anchorMax = new Vector2(1, 1);

            mainUIMenu.offsetMin = Vector2.zero;
            mainUIMenu.offsetMax = Vector2.zero;
        }

        // The cache is updated before the remaining layout, so the next frame returns early unless
        // something changes again.
        lastScreenWidth = Screen.width;
        lastScreenHeight = Screen.height;
        lastCanvasScale = canvasScaler.scaleFactor;
        lastSafeArea = Screen.safeArea;

        // In portrait the button panel stretches across the full width; in landscape it is
        // anchored to the left edge with a fixed width of 240.
        if (Screen.width < Screen.height)
        {
            buttonPanel.anchorMin = new Vector2(0, buttonPanel.anchorMin.y);
            buttonPanel.anchorMax = new Vector2(1, buttonPanel.anchorMax.y);

            buttonPanel.sizeDelta = new Vector2(0, buttonPanel.sizeDelta.y);
        }
        else
        {
            buttonPanel.anchorMin = new Vector2(0, buttonPanel.anchorMin.y);
            buttonPanel.anchorMax = new Vector2(0, buttonPanel.anchorMax.y);

            buttonPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 240);
        }

        FitMainUIBesideMenu();
        // Redone here because the bottom bar background depends on the new bottom safe distance
        // and scale.
        BottomBarUpdate();

        // The dialogue is 400 units wide, but never wider than the safe area; a 360-unit safe area
        // gives a 360-unit dialogue.
        if (safeAreaFitter_Panel.rect.width < 400)
        {
            popupDialogueWindow.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, safeAreaFitter_Panel.rect.width);
        }
        else
        {
            popupDialogueWindow.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 400);
        }

        // Listeners hear of the change only after every size above is final.
        displaySizeChange.Invoke();
    }

    /// <summary>
    /// Places the main UI beside the setup menu in landscape. In portrait, if setup is open, it
    /// hides the main UI because the menu covers the screen; with setup closed it only resets the
    /// offsets and leaves the active state alone.
    /// </summary>
    void FitMainUIBesideMenu()
    {
        if (Screen.width > Screen.height && setupMenu.activeInHierarchy == true)
        {
            mainUIMenu.anchorMin = new Vector2(0, 0);
            mainUIMenu.anchorMax = new Vector2(1, 1);

            mainUIMenu.offsetMin = new Vector2(300, 0);
            mainUIMenu.offsetMax = Vector2.zero;

            mainUIMenu.gameObject.SetActive(true);
        }
        else
        {
            mainUIMenu.anchorMin = new Vector2(0, 0);
            mainUIMenu.anchorMax = new Vector2(1, 1);

            mainUIMenu.offsetMin = Vector2.zero;
            mainUIMenu.offsetMax = Vector2.zero;

            if (setupMenu.activeInHierarchy == true)
            {
                mainUIMenu.gameObject.SetActive(false);
            }
        }
    }

    public bool HotbarIsVisible()
    {
        // True if either bottom bar is shown.
        return showingHotbar || showingExpressionBar;
    }

    public void ToggleHotbar()
    {
        // Turning on one bar turns off the other, so the two toggles never show both.
        showingHotbar = !showingHotbar;
        showingExpressionBar = false;
        BottomBarUpdate();
    }
    public void ToggleExpressionBar()
    {
        showingExpressionBar = !showingExpressionBar;
        showingHotbar = false;
        BottomBarUpdate();
    }

    public void ClearDiceButton()
    {
        DieSpawner.ClearDice();
    }

    /// <summary>
    /// Applies the bar flags to the scene, saves them for the next session, and makes room for an
    /// open bar.
    /// </summary>
    public void BottomBarUpdate()
    {
        hotbar.SetActive(showingHotbar);
        expressionBar.SetActive(showingExpressionBar);

        // Both keys are reset to 0 first, so each ends as 1 only if its bar is shown.
        PlayerPrefs.SetInt("SessionShowingHotbar", 0);
        PlayerPrefs.SetInt("SessionShowingExpressionBar", 0);

        if (showingHotbar)
            PlayerPrefs.SetInt("SessionShowingHotbar", 1);
        if (showingExpressionBar)
            PlayerPrefs.SetInt("SessionShowingExpressionBar", 1);

        // An open bar is 60 units high, so the button panel moves up by 60. The background also
        // covers the unsafe bottom strip: a 68-pixel strip at scale 2 gives 60 + 34 = 94.
        if (showingHotbar || showingExpressionBar)
        {
            buttonPanel.anchoredPosition = Vector2.up * 60;
            hotbarTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60);
            expressionBarTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 60);
            hotbarBackground.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 60 + screenBottomSafeDistance / canvasScaler.scaleFactor);
        }
        else
        {
            buttonPanel.anchoredPosition = Vector2.zero;
        }
    }

    /// <summary>
    /// Returns false while the main UI is inactive or any input field has focus. While the UI is
    /// hidden by ToggleUI it returns true before those checks, so the key can bring the UI back.
    /// </summary>
    public static bool CanUseKeyboardShortcut()
    {
        if (hideUI)
            return true;

        if (!instance.mainUIHolder.activeInHierarchy)
            return false;

        // Checks every active Selectable each call, so the cost grows with the number of UI
        // controls.
        Selectable[] allSelectables = Selectable.allSelectablesArray;
        for (int i = 0; i < allSelectables.Length; i++)
        {
            if(allSelectables[i].GetComponent<InputField>() != null && allSelectables[i].GetComponent<InputField>().isFocused)
            {
                return false;
            }
        }

        return true;
    }

    public static void ToggleUI()
    {
        // Only works while the main screen is active, so the UI cannot be hidden from setup or the
        // editor screens.
        if (!instance.mainUIMenu.gameObject.activeSelf)
            return;
        
        hideUI = !hideUI;
        instance.mainUIHolder.SetActive(!hideUI);
    }

    public void ShowSetup()
    {
        ShowMenu("setup");
    }

    public void ShowMain()
    {
        ShowMenu("main");
    }

    /// <summary>
    /// Hides every full screen, activates the one named, and updates the shared state that depends
    /// on the screen. An unknown name leaves every screen hidden, with the unsafe border panels
    /// shown.
    /// </summary>
    public static void ShowMenu(string menuName)
    {
        bool activeSafeArea = true;

        // Asking for setup while it is already open returns to main instead, so the setup button
        // works as a toggle.
        if (instance.setupMenu.activeSelf && menuName == "setup")
            menuName = "main";

        instance.mainUIMenu.gameObject.SetActive(false);
        instance.setupMenu.SetActive(false);
        instance.editMenu.SetActive(false);
        instance.shapeSelectMenu.SetActive(false);
        instance.imageSelectMenu.SetActive(false);
        instance.savedRollEditMenu.SetActive(false);
        instance.bagEditMenu.SetActive(false);
        instance.moveToBagMenu.SetActive(false);
        instance.rebindMenu.SetActive(false);
        instance.expressionStatsMenu.SetActive(false);

        if (menuName == "main")
        {
            instance.mainUIMenu.gameObject.SetActive(true);
            // Only the main screen hides the unsafe border panels; every other screen keeps them
            // on.
            activeSafeArea = false;
        }

        if (menuName == "setup")
        {
            instance.setupMenu.SetActive(true);
            OptionsScript.instance.ShowCurrentResolution();
        }

        if (menuName == "edit")
            instance.editMenu.SetActive(true);

        if (menuName == "shapeSelect")
        {
            instance.shapeSelectMenu.SetActive(true);

            // These screens build their lists on first open and reuse them after that.
            if (!ShapeList.instance.shapeUIhasBeenBuilt)
                ShapeList.instance.BuildShapeUI();
        }
        if (menuName == "imageSelect")
        {
            instance.imageSelectMenu.SetActive(true);

            if (!DieImages.imageUIHasBeenBuilt)
                DieImages.instance.BuildImageUI();
        }

        if (menuName == "editSavedRoll")
        {
            instance.savedRollEditMenu.SetActive(true);
        }

        if (menuName == "editBag")
        {
            instance.bagEditMenu.SetActive(true);
        }

        if (menuName == "moveToBag")
        {
            instance.moveToBagMenu.SetActive(true);
        }

        if (menuName == "Rebinding")
        {
            instance.rebindMenu.SetActive(true);
        }

        if (menuName == "ExpressionStats")
        {
            instance.expressionStatsMenu.SetActive(true);
        }


        // Returning to main brings back a UI hidden by ToggleUI.
        if (menuName == "main" && hideUI)
            ToggleUI();

        // Reads the old value of currentMenu before it is overwritten, so the effects are cleared
        // only when leaving the editor.
        if (currentMenu == "edit")
            DiceVFX.ClearVFX();

        currentMenu = menuName;

        // Reset on every switch, so the flag is true only while the edit screen is current.
        DieEdit.isEditing = false;
        if (menuName == "edit")
        {
            DieEdit.isEditing = true;
        }

        instance.nonSafeTop_panel.gameObject.SetActive(activeSafeArea);
        instance.nonSafeBottom_panel.gameObject.SetActive(activeSafeArea);
        instance.nonSafeLeft_panel.gameObject.SetActive(activeSafeArea);
        instance.nonSafeRight_panel.gameObject.SetActive(activeSafeArea);

        // Run last, because the layout depends on whether the setup menu ended up active.
        instance.FitMainUIBesideMenu();
    }



    #region Popups
    /// <summary>
    /// Only the reference that matches the item type is updated; the other two keep older values
    /// and are ignored, because currentPopupIsFor selects which one the handlers read.
    /// </summary>
    public void ShowHotbarPopup(Die dieSO, DiceBrowser.HotbarItemType hotbarItemType, int savedRollIndex = 0, string folderPath = "")
    {
        // First off, show the right bits on the popup menu
        hotbarPopup.gameObject.SetActive(true);
        dicePopup.gameObject.SetActive(false);
        hotbarAddPopup.gameObject.SetActive(false);
        imagePopup.gameObject.SetActive(false);

        if (hotbarItemType == DiceBrowser.HotbarItemType.Die)
        {
            hotbarPopupDieReference = dieSO;
        }


        if (hotbarItemType == DiceBrowser.HotbarItemType.Roll)
        {
            hotbarPopupindex = savedRollIndex;
        }
        if (hotbarItemType == DiceBrowser.HotbarItemType.Bag)
        {
            hotbarPopupBagReference = folderPath;
        }



        // The shared popup background is what DismissPopups and HidePopups later turn off.
        popupBG.gameObject.SetActive(true);
        currentPopupIsFor = hotbarItemType;
        Vector3 mousePos = Input.mousePosition;
        // Each popup opens at the pointer position.
        hotbarPopup.position = mousePos;
    }

    public void ShowAddPopup()
    {
        // First off, show the right bits on the popup menu
        hotbarPopup.gameObject.SetActive(false);
        dicePopup.gameObject.SetActive(false);
        hotbarAddPopup.gameObject.SetActive(true);
        imagePopup.gameObject.SetActive(false);

        popupBG.gameObject.SetActive(true);
        Vector3 mousePos = Input.mousePosition;
        hotbarAddPopup.position = mousePos;
    }

    public void ShowImagePopup()
    {
        // First off, show the right bits on the popup menu
        hotbarPopup.gameObject.SetActive(false);
        dicePopup.gameObject.SetActive(false);
        hotbarAddPopup.gameObject.SetActive(false);
        imagePopup.gameObject.SetActive(true);

        popupBG.gameObject.SetActive(true);
        Vector3 mousePos = Input.mousePosition;
        imagePopup.position = mousePos;
    }

    public void ShowDicePopup(DieObject selectedDice)
    {
        // First off, show the right bits on the popup menu
        hotbarPopup.gameObject.SetActive(false);
        dicePopup.gameObject.SetActive(true);
        hotbarAddPopup.gameObject.SetActive(false);
        imagePopup.gameObject.SetActive(false);
        spindownDropdown.gameObject.SetActive(false);

        popupBG.gameObject.SetActive(true);
        selectedDiceForPopup = selectedDice;
        // Starts the 0.5 second window in which DismissPopups treats a click on the same die as
        // the shortcut action.
        timeWhenPopupDiceWasSelected = Time.time;

        Vector3 mousePos = Input.mousePosition;
        dicePopup.position = mousePos;

        dicePopupLabel.text = selectedDiceForPopup.dieSO.label;
        // Numeric and range results show currentValue and string faces show currentStringValue;
        // other value types show only the label.
        if (selectedDiceForPopup.result.faceValueType == FaceValueType.Number || selectedDiceForPopup.result.faceValueType == FaceValueType.RandomRange)
           dicePopupLabel.text += ":   " + selectedDiceForPopup.result.currentValue;
        if (selectedDiceForPopup.result.faceValueType == FaceValueType.String)
            dicePopupLabel.text += ":   " + selectedDiceForPopup.result.currentStringValue;

        dicePopupStatusIcon_pinned.SetActive(selectedDiceForPopup.result.pinned);
        dicePopupStatusIcon_disregarded.SetActive(selectedDiceForPopup.result.disregard || selectedDiceForPopup.result.markedToDisregard);
        dicePopupStatusIcon_explodedChild.SetActive(selectedDiceForPopup.result.isExplodedChild || selectedDiceForPopup.result.isSubExpressionChild);
        dicePopupStatusIcon_spundown.SetActive(selectedDiceForPopup.result.spundown);
        // A die that was not rolled in the last record but is pinned shows only the pin icon.
        dicePopupStatusIcon_wasNotRolled.SetActive(selectedDiceForPopup.result.pinned == false && selectedDiceForPopup.wasRolledInLastRecord == false);

        showingDicePopup = true;
    }

    /// <summary>
    /// Closes the popups. If the dice popup opened less than 0.5 seconds ago and the pointer ray
    /// hits the selected die, it first applies dicePopupShortcut. For example, a die selected at
    /// time 10.0 qualifies at 10.3 (10.0 &gt; 9.8) but not at 10.6.
    /// </summary>
    public void DismissPopups()
    {
        if (showingDicePopup == true && timeWhenPopupDiceWasSelected > Time.time - 0.5f)
        {
            Ray mouseRay = DownResify.MousePosRay();
            RaycastHit hit;
            bool diceWasHit = false;
            // A die with no collider of its own is tested against its children's colliders, and
            // the search stops counting after the first hit.
            if (selectedDiceForPopup.GetComponent<Collider>())
            {
                if (selectedDiceForPopup.GetComponent<Collider>().Raycast(mouseRay, out hit, 999))
                {
                    diceWasHit = true;
                }
            }
            else
            {
                Collider[] childColliders = selectedDiceForPopup.GetComponentsInChildren<Collider>();
                for (int i = 0; i < childColliders.Length; i++)
                {
                    if (diceWasHit == false)
                        if (childColliders[i].Raycast(mouseRay, out hit, 999))
                        {
                            diceWasHit = true;
                        }
                }
            }
            // Each shortcut action calls HidePopups itself; the call after this block then runs
            // again and only resets the same state.
            if (diceWasHit == true)
            {
                // dicePopupShortcut
                if (dicePopupShortcut == DicePopupShortCutType.Reroll)
                    DicePopupReroll();
                if (dicePopupShortcut == DicePopupShortCutType.Pin)
                    DicePopupPin();
                if (dicePopupShortcut == DicePopupShortCutType.Disregard)
                    DicePopupDisregard();
                if (dicePopupShortcut == DicePopupShortCutType.Delete)
                    DicePopupRemove();
            }
        }
        HidePopups();
    }

    /// <summary>
    /// Resets the stored popup state so a stale index or selection time cannot carry into the next
    /// popup.
    /// </summary>
    public void HidePopups()
    {
        timeWhenPopupDiceWasSelected = -99;
        hotbarPopupindex = -1;
        popupBG.gameObject.SetActive(false);
        showingDicePopup = false;
    }

    public void HotbarPopupEdit()
    {
        if (currentPopupIsFor == DiceBrowser.HotbarItemType.Die)
            DieCollection.instance.EditSO(hotbarPopupDieReference, false);
        else if (currentPopupIsFor == DiceBrowser.HotbarItemType.Roll)
            DieCollection.instance.EditSavedRoll(hotbarPopupindex, false);
        else if (currentPopupIsFor == DiceBrowser.HotbarItemType.Bag)
        {
            // The bag edit screen is opened before editing begins.
            ShowMenu("editBag");
            BagEditor.BeginEdit(hotbarPopupBagReference, false);
        }
        // The popup is hidden after the editor is started, so the hotbarPopupindex passed above is
        // still valid.
        HidePopups();
    }

    public void HotbarPopupClone()
    {
        if (currentPopupIsFor == DiceBrowser.HotbarItemType.Die)
            DieCollection.instance.CloneSO(hotbarPopupDieReference);
        else if (currentPopupIsFor == DiceBrowser.HotbarItemType.Roll)
            DieCollection.instance.CloneSavedRoll(hotbarPopupindex);
        else if (currentPopupIsFor == DiceBrowser.HotbarItemType.Bag)
            DiceIO.CloneBag(hotbarPopupBagReference);
        // Refreshes the browser so the clone appears.
        DiceBrowser.instance.UpdateUI();
        HidePopups();
    }

    public void HotbarPopupMove()
    {
        // The move screen is shown first, then BeginMove gets a path: dice and rolls get the data
        // folder plus their local path, while a bag path is passed as stored.
        ShowMenu("moveToBag");
        if (currentPopupIsFor == DiceBrowser.HotbarItemType.Die)
        {
            MoveToBag.currentMoveDie = hotbarPopupDieReference;
            MoveToBag.BeginMove(DiceIO.diceDataPath + hotbarPopupDieReference.localPath, currentPopupIsFor);
        }
        else if (currentPopupIsFor == DiceBrowser.HotbarItemType.Roll)
        {
            MoveToBag.currentMoveRoll = hotbarPopupindex;
            MoveToBag.BeginMove(DiceIO.diceDataPath + DieCollection.savedRolls[hotbarPopupindex].localPath, currentPopupIsFor);
        }
        else if (currentPopupIsFor == DiceBrowser.HotbarItemType.Bag)
        {
            MoveToBag.BeginMove(hotbarPopupBagReference, currentPopupIsFor);
        }
        // HidePopups must come last, because it resets hotbarPopupindex, which is used above.
        HidePopups();
    }

    public void HotbarPopupDelete()
    {
        if (currentPopupIsFor == DiceBrowser.HotbarItemType.Die)
            DieCollection.instance.DeleteSO(hotbarPopupDieReference, true);
        else if (currentPopupIsFor == DiceBrowser.HotbarItemType.Roll)
            DieCollection.instance.DeleteSavedRoll(hotbarPopupindex, true);
        else if (currentPopupIsFor == DiceBrowser.HotbarItemType.Bag)
            PopupDialogue.instance.DeleteBagPopup(hotbarPopupBagReference);
        // The browser refreshes right after the request; for bags, deletion goes through
        // PopupDialogue.
        DiceBrowser.instance.UpdateUI();
        HidePopups();
    }
    public void DicePopupRemove()
    {
        selectedDiceForPopup.DestroySelf();
        HidePopups();
    }

    /// <summary>
    /// Builds the spindown dropdown from the die's faces, selects the option for the face that is
    /// showing, and opens the list two frames later through dropdownFrameDelay.
    /// </summary>
    public void DicePopupOpenSpindown()
    {
        List<UnityEngine.UI.Dropdown.OptionData> allOptions = new List<UnityEngine.UI.Dropdown.OptionData>();
        spindownDropdownIndices = new List<int>();
        int thisOptionSortIndex = 0;
        // Stays 0, the first option, if no option matches the current face.
        int selectedIndex = 0;

        for (int i = 0; i < selectedDiceForPopup.dieSO.faceCount; i++)
        {

            // Build the display value of this face
            string valueString = "-";
            if (selectedDiceForPopup.dieSO.faces[i].valueType == FaceValueType.Number)
            {
                valueString = selectedDiceForPopup.dieSO.faces[i].faceValue.ToString();
            }
            else if (selectedDiceForPopup.dieSO.faces[i].valueType == FaceValueType.String)
            {
                valueString = selectedDiceForPopup.dieSO.faces[i].stringValue.ToString();
            }
            else if (selectedDiceForPopup.dieSO.faces[i].valueType == FaceValueType.RandomRange)
            {
                valueString = selectedDiceForPopup.dieSO.faces[i].minValue.ToString() + " to ";
                valueString += selectedDiceForPopup.dieSO.faces[i].maxValue.ToString();
            }
            else if (selectedDiceForPopup.dieSO.faces[i].valueType == FaceValueType.Reroll)
            {
                valueString = "~ Reroll ~";
            }


            // Figure out where in the list to place it
            thisOptionSortIndex = 0;
            // Only numeric faces are sorted by value; any other face is inserted at position 0. A
            // numeric face goes before the first entry that is non-numeric or has a smaller value,
            // or at the end if there is none. Faces 1, 3, 2 build [3, 2, 1], which the reversal
            // below turns into [1, 2, 3].
            if (selectedDiceForPopup.dieSO.faces[i].valueType == FaceValueType.Number)
            {
                thisOptionSortIndex = allOptions.Count;
                bool inserted = false;
                for (int j = 0; j < allOptions.Count; j++)
                {
                    if (inserted == false && selectedDiceForPopup.dieSO.faces[spindownDropdownIndices[j]].valueType == FaceValueType.Number)
                    {
                        if (selectedDiceForPopup.dieSO.faces[spindownDropdownIndices[j]].faceValue < selectedDiceForPopup.dieSO.faces[i].faceValue)
                        {
                            inserted = true;
                            thisOptionSortIndex = j;
                        }
                    }
                    else if (inserted == false)
                    {
                        inserted = true;
                        thisOptionSortIndex = j;
                    }
                }
            }
           
            // Image faces carry their sprite as the option image; other faces show only text.
            if (selectedDiceForPopup.dieSO.faces[i].displayType == FaceDisplayType.Image)
            {
                UnityEngine.UI.Dropdown.OptionData option = new Dropdown.OptionData(valueString, DieImages.GetSpriteByName(selectedDiceForPopup.dieSO.faces[i].textureName));
                allOptions.Insert(thisOptionSortIndex, option);
                spindownDropdownIndices.Insert(thisOptionSortIndex, i);
            }
            else
            {
                UnityEngine.UI.Dropdown.OptionData option = new Dropdown.OptionData(valueString);
                allOptions.Insert(thisOptionSortIndex, option);
                spindownDropdownIndices.Insert(thisOptionSortIndex, i);
            }
        }

        // Both lists are reversed together, so each option still lines up with its face index.
        allOptions.Reverse();
        spindownDropdownIndices.Reverse();

        for (int i = 0; i < spindownDropdownIndices.Count; i++)
        {
            // faceIndex is reduced by one before it is compared with indices into the faces array.
            if (selectedDiceForPopup.faces[selectedDiceForPopup.bestFaceIndex].faceIndex - 1 == spindownDropdownIndices[i])
                selectedIndex = i;
        }

        spindownDropdown.ClearOptions();
        spindownDropdown.AddOptions(allOptions);
        // Setting the value without notify keeps the dropdown's change callback from firing while
        // the list is being filled.
        spindownDropdown.SetValueWithoutNotify(selectedIndex);
        spindownDropdown.gameObject.SetActive(true);

        if (GlobalStuff.IsMobile())
        {
            // skipMainRect is set, so only the option rows and any LayoutElement heights change,
            // not the dropdown's own rect.
            SetDropdownToMobileHeight(spindownDropdown.GetComponent<RectTransform>(), true);
        }

        spindownDropdown.gameObject.SetActive(true);
        // The list is not opened here; Update calls Show when this count runs out.
        dropdownFrameDelay = 2;
    }

    public void DicePopupSelectSpindown()
    {
        // Converts the chosen option back to a face index through the mapping built in
        // DicePopupOpenSpindown.
        selectedDiceForPopup.SpinDown(spindownDropdownIndices[spindownDropdown.value]);
        spindownDropdown.gameObject.SetActive(false);
        HidePopups();
    }

    public void DicePopupReroll()
    {
        // The pin is cleared before the reroll is requested.
        selectedDiceForPopup.result.pinned = false;
        selectedDiceForPopup.result.PopReroll(true);
        HidePopups();
    }

    public void DicePopupPin()
    {
        // Pin and disregard are toggles, so choosing one again on the same die undoes it.
        selectedDiceForPopup.result.pinned = !selectedDiceForPopup.result.pinned;
        HidePopups();
    }

    public void DicePopupDisregard()
    {
        selectedDiceForPopup.result.markedToDisregard = !selectedDiceForPopup.result.markedToDisregard;
        HidePopups();
    }

    #endregion

    public void GotoDocumentation()
    {
        Application.OpenURL("http://docs.example/dice/documentation/");
    }
}

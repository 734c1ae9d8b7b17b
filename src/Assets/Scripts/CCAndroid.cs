/*
 * Builds a touch controller UI whose screen is split into a left and a right half, and writes
 * every control value into the preset dictionary returned by Sender.getPresetInstance(0). Each
 * half has tabs for a touchpad, four sliders and four buttons, and a shared Settings tab turns the
 * hardware sensors on or off and resets the rotation. Update follows up to two fingers, one per
 * half, and FixedUpdate writes the filtered accelerometer, compass and gyro values when the
 * sensors are on. Start must run the init methods in its fixed order, because later steps use the
 * sender dictionary and the UI objects that earlier steps create.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using ConductorConnect;
using Debug = UnityEngine.Debug;

/// <summary>
/// Arrays indexed by side use 0 for the left half and 1 for the right half. Dictionary values are
/// scaled to about -100..100.
/// </summary>
public class CCAndroid : MonoBehaviour
{
    public Slider frequencySlider;
    public Slider sensorFilterSlider;
    public Canvas canvas;
    public Image touchCircle;
    public Image logo;
    public Image touchDivider;
    public GameObject buttonPrefab;
    public GameObject sliderPrefab;
    public GameObject inputFieldPrefab;
    public GameObject sensorTogglePrefab;
    public GameObject quaternionDroid;

    public Color highlightColor;
    public Color normalColor;

    /// <summary>
    /// All four labels count toward the tab width in initTabs, but only the first three get
    /// per-side tabs. The last one names the single shared settings button.
    /// </summary>
    private static readonly string[] options = new string[4] { "Touchpad", "Sliders", "Buttons", "Settings" };
    private static Quaternion referenceRotation = Quaternion.identity;
    /// <summary>
    /// Reference attitude that ToEulerAngles2 divides out of the gyro reading. initSensors sets it
    /// to LookRotation(up), and resetRotation replaces it with the current attitude.
    /// </summary>
    private static Quaternion gyroCompensate;
    private static Vector3 accCompensate;
    private Sender sender;
    private Dictionary<string, double> presetInstance;
    private Stopwatch stopWatch;
    private GameObject settingButton;
    private GameObject resetRotationButton;
    private readonly GameObject resetAccelerationButton;
    private GameObject inputField;
    private GameObject sensorToggle;
    private Text infoText;

    /// <summary>
    /// These static readonly values are read once, when the type is first used, so they do not
    /// follow later resolution or orientation changes. With a 1080x1920 screen they give 540 for
    /// half, 270 for quarter and 147 for tabUIHeight.
    /// </summary>
    private static readonly int screenWidth = Screen.width;
    private static readonly int screenWidthHalf = Screen.width / 2;
    private static readonly int screenWidthQuarter = Screen.width / 4;
    private static readonly int screenHeight = Screen.height;
    private static readonly int screenHeightHalf = Screen.height / 2;
    private static readonly int yOffset = 0;
    private static readonly int tabUIHeight = Screen.height / 13;
    /// <summary>
    /// Font size in pixels is Screen.dpi times this factor. A 400 dpi screen gives 40.
    /// </summary>
    private static readonly float fontDpiScaleFactor = 0.1f;

    private bool sensorsEnabled;

    public int filterLength = 10;

    /// <summary>
    /// Remembers the tab last chosen on each side (0 touchpad, 1 sliders, 2 buttons), so
    /// applySettings can restore it after the settings view closes.
    /// </summary>
    private readonly int[] currentOption = new int[2];
    /// <summary>
    /// Filled with 50 zeros by initText and not read in the shown code.
    /// </summary>
    private Queue<double> elapsedTimes = new Queue<double>(100);

    /// <summary>
    /// Sliding window for LowPassAccelerometer. initSensors fills it with filterLength samples, and
    /// each call adds one sample and drops one, so its length stays the same.
    /// </summary>
    private Queue<Vector3> accFilterDataQueue = new Queue<Vector3>();
    private Queue<Quaternion> gyroFilterDataQueue = new Queue<Quaternion>();

    /// <summary>
    /// Holds four slider objects per side, created once in initSlidersAndTouchButtons and then only
    /// shown, hidden or moved.
    /// </summary>
    private readonly GameObject[][] sliders = new GameObject[2][];
    private readonly List<GameObject>[] tabButtons = new List<GameObject>[2];

    // TouchPad
    private List<Image> touchCircleInstances = new List<Image>();
    /// <summary>
    /// Finger id owning each touchpad, with -1 when that pad is free. Update clears an entry once
    /// its finger is gone.
    /// </summary>
    private int[] fingerIds = new int[2] { -1 , -1 };

    /// <summary>
    /// Screen position reused by every touch in Update's loop. Only the owning pad's branch sets
    /// its x, and y is always the raw touch height.
    /// </summary>
    private Vector3 tPos = new Vector3();

    // Buttons
    private readonly GameObject[][] touchButtons = new GameObject[2][];

    // Start is called before the first frame update
    void Start()
    {
        // Must run first: it sets presetInstance, which initSlidersAndTouchButtons and the touch
        // handling write into.
        initConductorConnect();
        initSensors();
        initTabs();
        // Must come before initSlidersAndTouchButtons and any tab click, because hideAll and
        // showSettings use the objects it creates.
        initSettingsUI();
        initLogo();
        initSlidersAndTouchButtons();
    }

    // Update is called once per frame
    void Update()
    {
        // update touch circles for new touches
        if (touchCircleInstances.Count <= 2 && touchCircleInstances.Count < Input.touchCount)
        {
            // save finger-ids for both touchpads, if it is a new touch
            if (touchCircleInstances.Count < 2)
            {
                // The touch at the index equal to the number of existing circles is treated as the
                // new one. It is assigned to a pad only if that pad has no finger yet.
                Touch touch = Input.GetTouch(touchCircleInstances.Count);
                Debug.Log(touch.ToString());
                // A touch exactly on the center line (x equal to half the width) goes to the left
                // pad.
                if (touch.position.x > screenWidthHalf && fingerIds[1] == -1)
                {
                    fingerIds[1] = touch.fingerId;
                }
                else if (touch.position.x <= screenWidthHalf && fingerIds[0] == -1)
                {
                    fingerIds[0] = touch.fingerId;
                }
            }
            // Adds circles until there is one per active touch. The scale grows with dpi, so 400
            // dpi gives 1.4.
            for (int i = 0; i < (Input.touchCount - touchCircleInstances.Count); i++)
            {
                Debug.Log("instantioating touch circle");
                Image t = Instantiate(touchCircle);
                t.transform.localScale = new Vector3(Screen.dpi * 0.0035f, Screen.dpi * 0.0035f, Screen.dpi * 0.0035f);
                t.transform.SetParent(canvas.transform, false);
                touchCircleInstances.Add(t);
            }
        }

        // remove touch circles for old touches
        else if (touchCircleInstances.Count > Input.touchCount)
        {
            for (int i = 0; i < (touchCircleInstances.Count - Input.touchCount); i++)
            {
                Destroy(touchCircleInstances[i]);
                touchCircleInstances.RemoveAt(i);
            }

            // if a finger has been released, store -1
            bool found1 = true;
            bool found2 = true;
            if (Input.touchCount != 0)
            {
                for (int i = 0; i < Input.touchCount; i++)
                {
                    if (fingerIds[0] == Input.GetTouch(i).fingerId)
                    {
                        found1 = false;
                    }
                    else if (fingerIds[1] == Input.GetTouch(i).fingerId)
                    {
                        found2 = false;
                    }
                }
            }
            if (found1)
            {
                fingerIds[0] = -1;
            }
            if (found2)
            {
                fingerIds[1] = -1;
            }
        }

        // update circle position
        for (int i = 0; i < Input.touchCount; i++)
        {
            float x = 0, y = 0;
            Touch touch = Input.GetTouch(i);
            tPos.y = touch.position.y;

            if (touch.fingerId == fingerIds[0])  // touchpad left
            {
                // A left-pad finger that slides past the divider is clamped to the divider, so x
                // stays in 0..half.
                if (touch.position.x > screenWidthHalf)
                {
                    x = screenWidthHalf;
                }
                else
                {
                    x = touch.position.x;
                }
                tPos.x = x;
                // Maps the left half onto -100..100. With half = 540, x = 270 gives 200*270/540 -
                // 100 = 0, and x = 0 gives -100.
                x = (200 * x / screenWidthHalf) - 100;
                // Maps the full height onto -100..100. With height 1920, y = 1440 gives
                // 100*(2*0.75 - 1) = 50.
                y = 100 * (2 * (tPos.y/screenHeight) - 1);

                presetInstance["touchPos_L_x"] = x;
                presetInstance["touchPos_L_y"] = y;
            }

            else if (touch.fingerId == fingerIds[1])  // touchpad right
            {
                // A right-pad finger that slides past the divider is clamped to it, so x stays in
                // half..width.
                if (touch.position.x < screenWidthHalf)
                {
                    x = screenWidthHalf;
                }
                else
                {
                    x = touch.position.x;
                }
                tPos.x = x;
                // Shifts by the half width before scaling. With half = 540, x = 810 gives
                // 200*270/540 - 100 = 0.
                x = (200 * (x - screenWidthHalf) / screenWidthHalf) - 100;
                y = 100 * (2 * (tPos.y / screenHeight) - 1);
                presetInstance["touchPos_R_x"] = x;
                presetInstance["touchPos_R_y"] = y;
            }
            // Circles are matched to touches by index, not by finger id.
            touchCircleInstances[i].transform.position = tPos;
        }
    }

    void FixedUpdate()
    {
        // only read sensor data if they are enabled
        if (sensorsEnabled)
        {
            // The window average is normalized, so only the direction counts. Each axis times 100
            // then lies in -100..100.
            Vector3 accData = LowPassAccelerometer();
            accData.Normalize();

            float compass = Input.compass.magneticHeading;
            // Euler angles in radians after the reference attitude is removed.
            Vector3 rotAccData = ToEulerAngles2(Input.gyro.attitude);

            // Fetched again each step, so the writes below go to whatever dictionary Sender
            // returns for preset 0.
            presetInstance = Sender.getPresetInstance(0);
            presetInstance["acceleration_x"] = accData.x * 100;
            presetInstance["acceleration_y"] = accData.y * 100;
            presetInstance["acceleration_z"] = accData.z * 100;

            // Turns a 0..360 degree heading into -100..100. Heading 90 gives 90/3.6*2 - 100 = -50.
            presetInstance["compass"] = (compass / 3.6 * 2) - 100;
            // Radians become degrees, then are divided by 1.8, so 180 degrees maps to 100. π/2
            // gives 90/1.8 = 50.
            presetInstance["rot_x"] = (rotAccData.x * (180 / Math.PI)) / 1.8;
            presetInstance["rot_y"] = (rotAccData.y * (180 / Math.PI)) / 1.8;
            presetInstance["rot_z"] = (rotAccData.z * (180 / Math.PI)) / 1.8;
        }
    }

    // -------------------------------------------------------- Init --------------------------------------------------
    void initConductorConnect()
    {
        sender = Sender.Instance;
        presetInstance = Sender.getPresetInstance(0);
        // Called once at startup after the preset is fetched.
        Sender.setAndroidIDs();
    }

    void initSensors()
    {
        // Turns all sensors on here. initSettingsUI later calls configHardwareSensors with the
        // toggle off, which turns the gyro and compass off again until the user enables them.
        Input.gyro.updateInterval = 0.0f;
        Input.gyro.enabled = true;
        Input.compass.enabled = true;
        Input.compensateSensors = true;

        gyroCompensate = Quaternion.LookRotation(Vector3.up);
        Time.fixedDeltaTime = 0.0f;
        // Fills the window before the first FixedUpdate, so LowPassAccelerometer's divide by
        // filterLength matches the queue length from the start. Changing filterLength afterwards
        // breaks that match.
        for (int i = 0; i < filterLength; i++)
        {
            accFilterDataQueue.Enqueue(Input.acceleration);
        }
    }

    void initText()
    {
        // Takes the last Text object named "infoText" found in the scene. If there is none,
        // infoText stays null and the next line throws.
        Text[] objects = UnityEngine.Object.FindObjectsOfType<Text>();
        foreach (Text o in objects)
        {
            if (o.name.Equals("infoText"))
            {
                infoText = o;
            }
        }
        infoText.alignment = TextAnchor.UpperLeft;
        infoText.transform.position = new Vector3(50, 0, 0);
        stopWatch = new Stopwatch();
        for (int i = 0; i < 50; i++)
        {
            elapsedTimes.Enqueue(0);
        }
    }

    void initLogo()
    {
        logo.transform.position = new Vector3(0, 0, 0);
    }

    void initTabs()
    {
        // Tab width is half the screen split four ways. With half = 540, w = 135.
        int w = screenWidthHalf / options.Length;

        for (int side = 0; side < 2; side++)
        {
            tabButtons[side] = new List<GameObject>();
            for (int i = 0; i < options.Length - 1; i++)
            {
                // The name "side:index" is what switchUI(GameObject) splits and parses to find the
                // side and tab, so it must keep this form.
                GameObject button = createButton(side.ToString() + ":" + i.ToString(), options[i], w, tabUIHeight);
                // Left tabs are centered at 67, 202 and 337 (w/2 is integer 67 when w = 135).
                // Right tabs shift by half + w = 675, giving 742, 877 and 1012. That leaves
                // 405..675 for the settings button.
                setButtonPosition(button, (w / 2) + (i * w) + (side * (screenWidthHalf + w)), screenHeight - (tabUIHeight / 2));

                Debug.Log("Registering " + button);
                // button is declared inside the loop, so each listener captures its own button.
                button.GetComponent<Button>().onClick.AddListener(() => switchUI(button));

                if (i == 0) // selected
                {
                    // ColorBlock is a struct, so it is copied, changed and assigned back. Changing
                    // the copy alone would not change the button.
                    ColorBlock colors = button.GetComponent<Button>().colors;
                    colors.normalColor = highlightColor;
                    button.GetComponent<Button>().colors = colors;
                }

                if (side == 0)
                {
                    tabButtons[0].Add(button);
                }

                else
                {
                    tabButtons[1].Add(button);
                }
            }
        }

        // Double width (270) centered at 4w = 540, the screen middle. Its name "Settings" is what
        // switchUI checks.
        settingButton = createButton("Settings", "Settings", w * 2, tabUIHeight);
        setButtonPosition(settingButton, (4 * w), screenHeight - (tabUIHeight / 2));
        settingButton.GetComponent<Button>().onClick.AddListener(() => switchUI(settingButton));

        touchDivider.transform.position = new Vector3(screenWidthHalf, 0, 0);
    }

    private void initSettingsUI()
    {
        int y = screenHeight / 7;
        resetRotationButton = createButton("RotSettings", "Set current rotation to 0", screenWidthHalf - 100, y);
        // A PointerDown trigger makes the reset happen on press, not on click release.
        resetRotationButton.AddComponent<EventTrigger>();
        EventTrigger trigger = resetRotationButton.GetComponent<EventTrigger>();
        EventTrigger.Entry entry = new EventTrigger.Entry();
        entry.eventID = EventTriggerType.PointerDown;
        entry.callback.AddListener((data) => { resetRotation(); });
        trigger.triggers.Add(entry);

        resetRotationButton.SetActive(false);

        inputField = Instantiate(inputFieldPrefab);
        RectTransform iRect = inputField.GetComponent<RectTransform>();
        iRect.sizeDelta = new Vector2(screenWidthHalf-100, y);

        var childs = inputField.GetComponentsInChildren<Text>();
        foreach (var child in childs)
        {
            child.fontSize = (int)(Screen.dpi * fontDpiScaleFactor);
        }

        inputField.transform.SetParent(canvas.transform);
        inputField.SetActive(false);

        sensorToggle = Instantiate(sensorTogglePrefab);
        iRect = sensorToggle.GetComponent<RectTransform>();
        iRect.sizeDelta = new Vector2(screenWidthHalf-100, screenHeight / 20);

        sensorToggle.GetComponentInChildren<Text>().fontSize = (int)(Screen.dpi * fontDpiScaleFactor);

        sensorToggle.transform.SetParent(canvas.transform);
        sensorToggle.SetActive(false);

        // Any change of the toggle, on or off, reapplies the sensor state through
        // configHardwareSensors.
        sensorToggle.GetComponent<Toggle>().onValueChanged.AddListener((bool b) =>
        {
            configHardwareSensors();
        }
        );

        // Setting isOn does not call the listener if the value is already false. The explicit call
        // below makes sure the sensors match the toggle either way.
        sensorToggle.GetComponent<Toggle>().isOn = false;

        configHardwareSensors();

        quaternionDroid.SetActive(false);
    }

    void initSlidersAndTouchButtons()
    {
        // Four buttons and four sliders per side. The show and hide loops assume exactly four.
        touchButtons[0] = new GameObject[4];
        touchButtons[1] = new GameObject[4];
        sliders[0] = new GameObject[4];
        sliders[1] = new GameObject[4];

        for(int side = 0; side < 2; side++)
        {
            String sideName = "";
            if(side == 0)
            {
                sideName = "L";
            }

            else
            {
                sideName = "R";
            }
            
            for (int i = 0; i < 4; i++)
            {
                // The name, such as button_L_1, is the dictionary key that buttonDown and buttonUp
                // write, so it also sets what the receiver of the preset sees.
                GameObject button = createButton("button_"+sideName+"_"+(i+1), (i + 1).ToString(), (screenWidthQuarter)-10, (screenHeight) / 4);

                button.AddComponent<EventTrigger>();
                EventTrigger trigger = button.GetComponent<EventTrigger>();
                EventTrigger.Entry entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerDown;
                // PointerDown and PointerUp give press and release values (100 and -100), not a
                // single click event.
                entry.callback.AddListener((data) => { buttonDown(button); });
                trigger.triggers.Add(entry);

                EventTrigger.Entry exitEntry = new EventTrigger.Entry();
                exitEntry.eventID = EventTriggerType.PointerUp;
                exitEntry.callback.AddListener((data) => { buttonUp(button); });
                trigger.triggers.Add(exitEntry);

                button.SetActive(false);
                touchButtons[side][i] = button;

                presetInstance = Sender.getPresetInstance(0);
                // Seeds each button key as released (-100) before any touch.
                presetInstance["button_"+sideName+"_"+(i+1)] = -100;

                GameObject slider = Instantiate(sliderPrefab);
                slider.transform.SetParent(canvas.transform);
                slider.SetActive(false);
                RectTransform sRect = slider.GetComponent<RectTransform>();
                sRect.sizeDelta = new Vector2((screenWidthQuarter) / 4, (screenHeight) * 0.8f);

                RectTransform handleRect = slider.transform.Find("Handle Slide Area/Handle").GetComponent<RectTransform>();


                // switch vertical/horizontal slider settings so that the knob size refers to the actual width
                // instead of the height in the default, vertical configuration of the slider prefab
                handleRect.sizeDelta = new Vector2(handleRect.sizeDelta.y, (screenWidthQuarter) / 6);

                // The Slider lives on the prefab root, and its name, such as slider_L_1, becomes
                // the dictionary key.
                Slider s = slider.GetComponent<Slider>();

                s.name = "slider_" + sideName + "_" + (i + 1);

                s.minValue = -100;
                s.maxValue = 100;
                // The start value is set before the listener is added, so the listener does not
                // fire for it, and the key is seeded directly below.
                s.value = -100;
                s.onValueChanged.AddListener((float f) =>
                {
                    sliderChanged(s);
                }
                );

                presetInstance[s.name] = -100;

                sliders[side][i] = slider;
            }
        }
    }

    // ------------------------------------------------------------ UI Handling ------------------------------------------------------    
    private GameObject createButton(String name, String text, int x, int y)
    {
        // Sizes, names and labels the prefab copy, then parents it to the canvas. The font size
        // follows dpi like the rest of the UI.
        GameObject button = Instantiate(buttonPrefab);
        setButtonSize(button, x, y);
        button.name = name;
        Text t = button.GetComponentInChildren<Text>();
        t.text = text;
        t.fontSize = (int)(Screen.dpi * fontDpiScaleFactor);

        button.transform.SetParent(canvas.transform);
        return button;
    }

    private void setButtonSize(GameObject button, int x, int y)
    {
        RectTransform rectTransform = button.GetComponent<RectTransform>();
        rectTransform.sizeDelta = new Vector2(x, y);
    }

    /// <summary>
    /// Sets the world position, which on this canvas is used as pixel coordinates.
    /// </summary>
    private void setButtonPosition(GameObject b, int x, int y)
    {
        b.transform.position = new Vector3(x, y, 0);
    }

    /// <summary>
    /// The shared settings button opens settings. Any other button is a tab whose name is parsed as
    /// "side:index" by int.Parse, so a name without a colon or number would throw.
    /// </summary>
    private void switchUI(GameObject b)
    {
        if (b.name.Equals("Settings"))
        {
            hideAll(0);
            hideAll(1);
            showSettings();
        }

        else
        {
            String[] p = b.name.Split(':');
            int side = int.Parse(p[0]);
            int type = int.Parse(p[1]);

            // Only the clicked side's tabs are reset before the clicked tab is highlighted, so
            // each side keeps its own highlight.
            resetTabButtonColorsOnSide(side);
            ColorBlock colors = b.GetComponent<Button>().colors;
            colors.normalColor = highlightColor;
            b.GetComponent<Button>().colors = colors;

            switchUI(side, type);
        }
    }

    private void switchUI(int side, int type)
    {
        currentOption[side] = type;

        // Re-enables the tabs, which showSettings disabled.
        setTabUIenabled(true);
        switch (type)
        {
            // Index 0 only hides the side's controls. The touchpad itself is handled in Update,
            // using the whole half.
            case 0:
                showTouchpad(side);
                break;
            case 1:
                showSliders(side);
                break;
            case 2:
                showButtons(side);
                break;
        }
    }

    private void showTouchpad(int side)
    {
        hideAll(side);
    }

    /// <summary>
    /// The settings widgets are hidden for both sides, but only the given side's buttons and
    /// sliders are hidden.
    /// </summary>
    private void hideAll(int side)
    {
        quaternionDroid.SetActive(false);
        resetRotationButton.SetActive(false);
        inputField.SetActive(false);
        sensorToggle.SetActive(false);
        quaternionDroid.SetActive(false);

        hideAllTouchButtons(side);
        hideAllSliders(side);
    }

    private void showButtons(int side)
    {
        hideAll(side);
        for (int j = 0; j < 4; j++)
        {
            touchButtons[side][j].SetActive(true);
            RectTransform rect = touchButtons[side][j].GetComponent<RectTransform>();
            // Each button is a quarter of the width minus 40 and 80% of half the height, laid out
            // two by two in its half.
            rect.sizeDelta = new Vector2(screenWidthQuarter-40, (screenHeightHalf) * 0.8f);
            if (j < 2)
            {
                // Top row: the first column is centered at a quarter width times 0.5 and the
                // second at 1.5, shifted by half the width for the right side. The y value is
                // three quarters of the height minus 20 and the tab bar height.
                touchButtons[side][j].transform.position = new Vector3((screenWidthQuarter * (0.5f + j)) + (side * screenWidthHalf), screenHeightHalf * 1.5f - 20f - tabUIHeight, 0);
            }
            else
            {
                touchButtons[side][j].transform.position = new Vector3((screenWidthQuarter * (0.5f + j - 2)) + (side * screenWidthHalf), screenHeightHalf * 0.5f - 20f - tabUIHeight, 0);
            }
        }
    }

    private void showSliders(int side)
    {
        hideAll(side);
        for (int j = 0; j < 4; j++)
        {
            sliders[side][j].SetActive(true);
            RectTransform rect = sliders[side][j].GetComponent<RectTransform>();
            // The width set here (quarter/3) replaces the quarter/4 given at creation. The height
            // of 80% of the screen is kept.
            rect.sizeDelta = new Vector2((screenWidthQuarter) / 3, rect.sizeDelta.y);
            RectTransform handleRect = sliders[side][j].transform.Find("Handle Slide Area/Handle").GetComponent<RectTransform>();
            handleRect.sizeDelta = new Vector2(handleRect.sizeDelta.y, (screenWidthQuarter) / 4);
            // x = side*(half + 30) + j*half/4 + width/2 + 40, so the four sliders sit side by side
            // in their half. The bottom edge is 60 pixels up.
            sliders[side][j].transform.position = new Vector3((side * (screenWidthHalf + 30)) + (j * screenWidthHalf / 4) + (rect.sizeDelta.x / 2) + 40, 60 + (rect.sizeDelta.y / 2), 0);
        }
    }

    private void showSettings()
    {
        hideAllTouchButtons(0);
        hideAllSliders(0);
        hideAllTouchButtons(1);
        hideAllSliders(1);

        // Tabs are disabled while settings are open, so only the Apply button leaves this view.
        setTabUIenabled(false);

        int nextY = screenHeightHalf;
        sensorToggle.SetActive(true);
        sensorToggle.transform.position = new Vector3(screenWidthQuarter, nextY);

        resetRotationButton.SetActive(true);
        resetRotationButton.transform.position = new Vector3(screenWidthQuarter + screenWidthHalf, (int)resetRotationButton.GetComponent<RectTransform>().sizeDelta.y);

        quaternionDroid.SetActive(true);

        settingButton.GetComponentInChildren<Text>().text = "Apply";
        // The settings button's listener is replaced so the same button now acts as Apply.
        // applySettings swaps it back.
        settingButton.GetComponent<Button>().onClick.RemoveAllListeners();
        settingButton.GetComponent<Button>().onClick.AddListener(() => applySettings());
    }

    private void applySettings()
    {
        setTabUIenabled(true);
        hideAll(0);
        hideAll(1);

        Button b = settingButton.GetComponent<Button>();
        settingButton.GetComponentInChildren<Text>().text = "Settings";
        b.onClick.RemoveAllListeners();
        b.onClick.AddListener(() => switchUI(settingButton));
        // Clears the current UI selection, so the pressed button does not keep its selected look.
        GameObject.Find("EventSystem").GetComponent<EventSystem>().SetSelectedGameObject(null);

        // Restores each side's last tab from currentOption, which also highlights nothing new and
        // re-enables the tabs.
        switchUI(0, currentOption[0]);
        switchUI(1, currentOption[1]);
    }

    void setTabUIenabled(bool l)
    {
        foreach (GameObject b in tabButtons[0])
        {
            b.GetComponent<Button>().interactable = l;
        }
        foreach (GameObject b in tabButtons[1])
        {
            b.GetComponent<Button>().interactable = l;
        }
    }

    void resetTabButtonColorsOnSide(int i)
    {

        foreach (GameObject b in tabButtons[i])
        {
            ColorBlock colors = b.GetComponent<Button>().colors;
            colors.normalColor = normalColor;
            b.GetComponent<Button>().colors = colors;

        }
    }

    void buttonDown(GameObject button)
    {
        // button.name is the key seeded in initSlidersAndTouchButtons. 100 means pressed and -100
        // means released.
        presetInstance[button.name] = 100;
    }

    void buttonUp(GameObject button)
    {
        presetInstance[button.name] = -100;
    }

    void sliderChanged(Slider s)
    {
        // The slider range is -100..100, set at creation, so the value is written unscaled.
        presetInstance[s.name] = s.value;
    }

    void configHardwareSensors()
    {
        // sensorsEnabled is what FixedUpdate checks. Turning sensors off leaves the last values in
        // the dictionary.
        if (sensorToggle.GetComponent<Toggle>().isOn)
        {
            Input.gyro.updateInterval = 0.0f;
            Input.gyro.enabled = true;
            Input.compass.enabled = true;
            Input.compensateSensors = true;
            sensorsEnabled = true;
        }
        else
        {
            Input.gyro.enabled = false;
            Input.compass.enabled = false;
            sensorsEnabled = false;
        }
    }

    void resetRotation()
    {
        // Makes the current attitude the reference, so ToEulerAngles2 gives zero angles for this
        // pose afterwards.
        gyroCompensate = Input.gyro.attitude;
    }

    void resetAcceleration()
    {
        accCompensate = Input.acceleration;
        accCompensate.Normalize();
    }

    private void hideAllTouchButtons(int side)
    {
        for (int i = 0; i < 4; i++)
        {
            touchButtons[side][i].SetActive(false);
        }
    }



    private void hideAllSliders(int side)
    {
        for (int j = 0; j < 4; j++)
        {
            sliders[side][j].SetActive(false);
        }
    }

    private Vector3 ToEulerAngles(Quaternion q)
    {
        // Dividing out gyroCompensate makes angles relative to the attitude stored by
        // resetRotation.
        q = Quaternion.Inverse(gyroCompensate) * q;
        q.z = -q.z;
        q.w = -q.w;

        if (quaternionDroid.activeSelf)
        {
            quaternionDroid.transform.rotation = q;
        }
        // Store the Euler angles in radians
        Vector3 pitchRollYawPredZPostY = new Vector3();

        double sqw = (q.w * q.w);
        double sqx = (q.x * q.x);
        double sqy = (q.y * q.y);
        double sqz = (q.z * q.z);
        double unit = (sqx + sqy + sqz + sqw); // if normalised is one, otherwise is correction factor
        double test = (q.x * q.y) + (q.z * q.w);
        if (test > 0.499f * unit) // singularity at north pole
        {
            pitchRollYawPredZPostY.y = 2f * (float)Math.Atan2(q.x, q.w); // Yaw
            pitchRollYawPredZPostY.x = (float)Math.PI / 2; // Pitch
            pitchRollYawPredZPostY.z = 0; // Roll
            return pitchRollYawPredZPostY;
        }
        else if (test < -0.499f * unit) // singularity at south pole
        {
            pitchRollYawPredZPostY.y = -2f * (float)Math.Atan2(q.x, q.w); // Yaw
            pitchRollYawPredZPostY.x = -(float)Math.PI / 2; // Pitch
            pitchRollYawPredZPostY.z = 0; // Roll
            return pitchRollYawPredZPostY;
        }
        pitchRollYawPredZPostY.y = (float)Math.Atan2(2f * q.y * q.w - 2f * q.x * q.z, sqx - sqy - sqz + sqw); // Yaw
        pitchRollYawPredZPostY.x = (float)Math.Asin(2d * test / unit); // Pitch
        pitchRollYawPredZPostY.z = (float)Math.Atan2(2f * q.x * q.w - 2f * q.y * q.z, -sqx + sqy - sqz + sqw); // Roll
        return q.eulerAngles;
    }

    private Vector3 ToEulerAngles2(Quaternion q)
    {
        // Multiplying by the inverse of the reference attitude removes it from the reading. The
        // sign changes on z and w follow, and the result also drives quaternionDroid while it is
        // shown.
        q = Quaternion.Inverse(gyroCompensate) * q;

        q.z = -q.z;

        q.w = -q.w;

        if (quaternionDroid.activeSelf)
        {
            quaternionDroid.transform.rotation = q;
        }
        double ysqr = q.y * q.y;

        // yaw (z-axis rotation)
        double t3 = +2.0 * (q.w * q.x + q.y * q.z);
        double t4 = +1.0 - 2.0 * (q.x * q.x + ysqr);
        // Standard quaternion-to-Euler formula. atan2 keeps the full -π..π range.
        double yaw = Math.Atan2(t3, t4);

        // pitch (x-axis rotation)
        double pitch = 0;
        double t2 = +2.0 * (q.w * q.y - q.z * q.x);
        // For |t2| > 1, caused by rounding, Asin would return NaN, so the angle is set to ±π
        // instead.
        if (Math.Abs(t2) >= 1)
        {
            if (t2 < 0)
                pitch = -Math.PI;
            else
                pitch = Math.PI;
        }
        else
        {
            pitch = Math.Asin(t2);
        }

        // roll (y-axis rotation)
        double t0 = +2.0 * (q.w * q.z + q.x * q.y);
        double t1 = +1.0 - 2.0 * (ysqr + q.z * q.z);
        double roll = Math.Atan2(t0, t1);

        // The returned order is yaw, pitch, roll in radians. FixedUpdate stores them as rot_x,
        // rot_y and rot_z.
        return new Vector3((float)yaw, (float)pitch, (float)roll);
    }

    public Vector3 LowPassAccelerometer()
    {
        // Zero or a negative length turns the filter off and returns the raw reading.
        if (filterLength <= 0)
        {
            return Input.acceleration;
        }

        // Adding one sample and dropping one keeps the window at the length set in initSensors.
        accFilterDataQueue.Enqueue(Input.acceleration);
        accFilterDataQueue.Dequeue();

        Vector3 result = Vector3.zero;
        foreach (Vector3 vec in accFilterDataQueue)
        {
            result += vec;
        }
        // The moving average of the window. With filterLength 10, the last ten readings are summed
        // and divided by 10.
        result /= filterLength;

        return result;
    }

    public Vector3 LowPassGyro()
    {
        // A slider value of 0 or less returns the raw accelerometer reading.
        if (sensorFilterSlider.value <= 0)
        {
            return Input.acceleration;
        }

        gyroFilterDataQueue.Enqueue(Input.gyro.attitude);
        gyroFilterDataQueue.Dequeue();

        Vector3 result = Vector3.zero;
        foreach (Vector3 vec in accFilterDataQueue)
        {
            result += vec;
        }
        result /= sensorFilterSlider.value;

        return result;
    }
}

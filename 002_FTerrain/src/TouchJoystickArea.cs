/*
 * Turns touches inside one screen rectangle into two axis values in [-1,1]. It writes them to
 * input channels fetched from MainController.inputController and drives the joystick graphics with
 * them. Start subscribes to events and resolves the channels. After a 0.1 s Invoke, a coroutine
 * waits for the scene GUI controller, computes the pixel touch area in SetBounds and sets started.
 * Update then sends each touch to handlers that let one finger own the stick and measure it
 * against stickCenter. The values are then clamped, locked if needed and stored in the channels.
 * Throttle-mode, control-mode and accelerometer events change the y layout and the passive flags,
 * which decide whether an axis is read from its channel or written to it.
 */
using UnityEngine;
using System.Collections;


public class TouchJoystickArea : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Gives the per-aspect-ratio rect, scale and position; FinalSetup replaces it with the scene
    /// GUI controller's settings unless overrideJoystickGUIPositions is true.
    /// </summary>
    public FGUIPositionHandler guiPositions = null;
    public bool overrideJoystickGUIPositions = false;
    
    /// <summary>
    /// When true, SetBounds places the area from wPs, as viewport fractions times screen pixels,
    /// instead of from touchAreaPercentages.x/y.
    /// </summary>
    public bool manualPosition;

    /// <summary>
    /// InputSetup turns these ids into channels; SetControlMode can change the ids and then fetches
    /// the channels again.
    /// </summary>
    public InputId inputIdX = InputId.X;
    public FInputChannel inputX = null;
    public InputId inputIdY;
    public FInputChannel inputY = null;

    /// <summary>
    /// These flip the sign of the computed axis values in TouchMoved; the graphics have their own
    /// flags, invertGraphicsX/Y.
    /// </summary>
    public bool invertXInput = false;
    public bool invertYInput = false;

    public Transform holderY = null;
    public Transform holderX = null;

    
    public FJoystickGraphics joyGraphics = null;
    /// <summary>
    /// When an axis is passive, Update reads its value from the channel instead of writing the
    /// touch result into it.
    /// </summary>
    public bool passiveInputX = false;
    public bool passiveInputY = false;

    // Reference to the FInputController
    public FInputController inputController = null;

    // Percentage of the screen that this joystick's active area occupies
    public Rect touchAreaPercentages;
    /// <summary>
    /// Pixel offset of the area from the screen edge, filled by SetBounds; when is_left is false, x
    /// is measured from the right edge.
    /// </summary>
    private
    Vector2 aPositionOffset;

    private Vector2 size;
    /// <summary>
    /// Active area in screen pixels, with the same bottom-left origin that Touch.position uses.
    /// </summary>
    private Rect touchArea = new Rect( 0, 0, 0, 0 );

    [System.Serializable]
    public class AxisInfoDisplay
    {
        public dfControl control;
        public dfLabel title;
    }

    public AxisInfoDisplay xAxisInfoDisplay;
    public AxisInfoDisplay yAxisInfoDisplay;

    /// <summary>
    /// Chooses which screen edge the horizontal offset is measured from, in SetBounds and in
    /// DrawArea.
    /// </summary>
    public bool is_left = false;
    /// <summary>
    /// Only used with manualPosition: it makes wPs the center of the area instead of its corner.
    /// </summary>
    public bool centeredPos = false;
    /// <summary>
    /// When true, y rests at the middle of the area and spans -1..1; when false, y rests at the
    /// bottom edge and grows upward from 0.
    /// </summary>
    public bool y_centered = false;
    /// <summary>
    /// When true, releasing the finger also resets y; when false, only x is reset and y keeps its
    /// last value.
    /// </summary>
    public bool y_gravity = false;


    // Area used to calculate stick movement
    private Rect stickBounds = new Rect( 0, 0, 0, 0 );
    // Center of the bounds
    private Vector2 stickCenter = new Vector2( 0, 0 );
    /// <summary>
    /// Half width and half height of stickBounds, used as the full-deflection distance on each
    /// axis.
    /// </summary>
    private Vector2 stickBounds_divided = new Vector2( 0, 0 );

    // Touch id of the finger currently controlling the stick
    private int stickTouchId;

    // True if the stick is depressed			
    private bool stickDown = false;

    public bool hasThrottle = false;

    public bool drawArea = false;


    /// <summary>
    /// Current axis values; Update clamps them to [-1,1] every frame before writing them to the
    /// channels.
    /// </summary>
    public float x_input = 0;      
    public float y_input = 0;

    public Transform centerObj = null;
    /// <summary>
    /// Deflection before dead zone and sensitivity are applied; it is reset on release and during
    /// lerp-back.
    /// </summary>
    private float x_input_orig;
    public float x_low_sens;
    public float x_sens;

    private float y_input_orig;
    public float y_low_sens;
    public float y_sens;

    /// <summary>
    /// For x, and for y when y_centered, this is a fraction of the half size treated as a dead
    /// zone; for bottom-anchored y it is compared directly with pixels.
    /// </summary>
    public Vector2 low_sens_area;

    /// <summary>
    /// Set on release when lerpBack is on, and forced true while input is locked; Update then calls
    /// LerpBack each frame.
    /// </summary>
    private bool lerpBackActive = false;

    public bool doubleTapFire = false;
    public InputId doubleTapInputId;
    public FInputChannel doubleTapInput = null;

    public bool tapLock = false;
    public bool doubleTapDown = false;

    /// <summary>
    /// Longest time in seconds between two touch-downs inside the area that still counts as a
    /// double tap.
    /// </summary>
    public float doubleTap_gap;
    public float lastTouchTime = 0f;

    public bool continuous_doubleTap = false;

	/// <summary>
	/// Screen size recorded at the last SetBounds.
	/// </summary>
	public Vector2 actualRes;
  
    public Camera guiCam;
    private bool eventsRegistered = false;

    public bool lockX = false;
    public bool lockY = false;

    /// <summary>
    /// Both the accelerometer status event and the toggle event set this; the axis-mode handlers
    /// read it.
    /// </summary>
    private bool accelActive = false;

    private FJoystickConfiguration currentControlMode;

    public FThrottleMode actualThrottleMode;

    private Vector3 wantedGraphicsScale;

    
    /// <summary>
    /// FinalSetup clears this on non-touch platforms; then Update passes y to the graphics
    /// unchanged instead of remapping 0..1 to -1..1.
    /// </summary>
    public bool updateInput = true;
    #endregion
    
    /// <summary>
    /// When true, SetBounds centers the area on centerObj's viewport position.
    /// </summary>
    public bool getPosition = false;

    public bool resizeObj = false;
    /// <summary>
    /// When true, FinalSetup moves joyGraphics and centerObj to the area's rest point.
    /// </summary>
    public bool handleGraphicsPosition = false;

    public Vector3 wPs;
    public Ray ray;
    public Vector3 screenPos;

    #region Unity Methods
    /// <summary>
    /// Only shows or hides the graphics object; input processing goes on either way.
    /// </summary>
    public void ToggleGraphics(bool st)
    {
        Debug.Log("TouchJoystickArea ToggleGraphics "+st);
        
        if (joyGraphics != null)
        {
            joyGraphics.gameObject.SetActive(st);
        }
    }
    /// <summary>	
    /// Register event listeners
    /// </summary>	
    private void RegisterEvents()
    {
        // The flag stops a second call from subscribing the handlers twice.
        if (eventsRegistered)
            return;

        GameController.onThrottleModeChange += ThrottleModeChange;

		// The scene GUI controller may not exist yet when Start runs; in that case camera changes
		// are not subscribed.
		if (GameController.sceneGUIController != null) 
		{
			GameController.sceneGUIController.onMainGUICameraChange += OnMainGUICameraChange;
		}

        // Accelerometer events are only subscribed on devices that report an accelerometer.
        if (MainController.inputController != null && MainController.hasAccellerometer)
        {
            MainController.inputController.onAccellerometerControlsStatusChange += AccelStatusChange;
            MainController.inputController.onAccellerometerXModeChange += AccelXModeChange;
            MainController.inputController.onAccellerometerYModeChange += AccelYModeChange;
            MainController.inputController.onAccellerometerToggle += AccelerometerToggle;
        }

        eventsRegistered = true;
    }
    


    /// <summary>	
    /// Deregister event listeners
    /// </summary>	
    private void DeRegisterEvents()
    {
        if (!eventsRegistered)
            return;

        GameController.onThrottleModeChange -= ThrottleModeChange;


        // Uses the same conditions as RegisterEvents; in C#, removing a handler that was never
        // added has no effect.
        if (GameController.sceneGUIController != null)
        {
            GameController.sceneGUIController.onMainGUICameraChange -= OnMainGUICameraChange;
        }

        if (MainController.inputController != null && MainController.hasAccellerometer)
        {
            MainController.inputController.onAccellerometerControlsStatusChange -= AccelStatusChange;
            MainController.inputController.onAccellerometerToggle -= AccelerometerToggle;
            MainController.inputController.onAccellerometerXModeChange -= AccelXModeChange;
            MainController.inputController.onAccellerometerYModeChange -= AccelYModeChange;
        }
        eventsRegistered = false;
    }

    /// <summary>
    /// AccelStatusChange and AccelerometerToggle both just store the flag; the mode handlers below
    /// use it.
    /// </summary>
    private void AccelStatusChange(bool st)
    {
        accelActive = st;
    }

    private void AccelerometerToggle(bool st)
    {
        accelActive = st;
    }

    /// <summary>
    /// A null camera is ignored and the previous guiCam is kept.
    /// </summary>
    public void OnMainGUICameraChange(Camera gC)
    {
        if(gC!=null)
        {
            guiCam = gC;
        }
        
    }


    private void AccelXModeChange(AccelModeX md)
    {
        // The platform type sets the starting value. With the accelerometer active, Bank makes X
        // passive only when this stick drives InputId.X, and Yaw only when it drives InputId.Yaw.
        // For example, with mode Bank, inputIdX Yaw and a touch platform, passiveInputX stays
        // false and touches keep writing yaw.
        passiveInputX = false;

        if (MainController.inputController.inputType == InputPlatformType.MobileAccelerometer)
        {
            passiveInputX = true;
        }
        else
        {
            passiveInputX = false;
        }


        if (accelActive)
        {
            switch (md)
            {
                case AccelModeX.Bank:
                    if(inputIdX == InputId.X)
                        passiveInputX = accelActive;
                    break;
                case AccelModeX.Yaw:
                    if (inputIdX == InputId.Yaw)
                        passiveInputX = accelActive;
                    break;
                default:
                    break;
            }
        }
    }

    private void AccelYModeChange(AccelModeY md)
    {
        // Same scheme as the X handler: only Pitch mode with a Pitch stick adds passivity;
        // Throttle mode changes nothing beyond the platform check.
        passiveInputY = false;

        if (MainController.inputController.inputType == InputPlatformType.MobileAccelerometer)
        {
            passiveInputY = true;
        }
        else
        {
            passiveInputY = false;
        }

        if (accelActive)
        {
            switch (md)
            {
                case AccelModeY.Pitch:
                    if(inputIdY == InputId.Pitch)
                        passiveInputY = accelActive;
                    break;
                case AccelModeY.Throttle:
                    break;
                default:
                    break;
            }
        }
    }

    private void DrawArea()
    {
        if (!drawArea)
            return;

        // Draws from the percentages, not from touchArea. A right-side area is mirrored: x = 0.05
        // and width = 0.3 become a left edge at 1 - 0.3 - 0.05 = 0.65.
        Rect a = touchAreaPercentages;

		if( is_left == false)
		{
			a.x = 1f - touchAreaPercentages.width - a.x;
		}

        // Each viewport corner is turned into a world point 30 units along the camera ray so that
        // Debug.DrawLine can show the outline.
        Vector3 p0 = guiCam.ViewportPointToRay( new Vector3( a.x, a.y , 0 ) ).GetPoint( 30f );


        Vector3 p1 = guiCam.ViewportPointToRay( new Vector3( a.x, a.y + a.height, 0f ) ).GetPoint( 30f );


        Vector3 p2 = guiCam.ViewportPointToRay( new Vector3( a.x + a.width, a.y + a.height, 0 ) ).GetPoint( 30f );

        Vector3 p3 = guiCam.ViewportPointToRay( new Vector3( a.x + a.width, a.y, 0 ) ).GetPoint( 30f );

        Debug.DrawLine( p0, p1, Color.green );
        Debug.DrawLine( p1, p2, Color.green );
        Debug.DrawLine( p2, p3, Color.green );
        Debug.DrawLine( p3, p0, Color.green );
    }
    /// <summary>	
    /// OnDestroy
    /// </summary>	
    void OnDestroy() 
    {
        // Unsubscribes so the static GameController event and the controller events stop calling
        // into this destroyed component.
        DeRegisterEvents();
    }

    /// <summary>	
    /// Start
    /// </summary>
    void Start() 
    {
		RegisterEvents();
        // The channels stay null if MainController.inputController is missing; Update returns
        // early in that case.
        InputSetup();
        // Invoke looks the method up by its name string after 0.1 s, so renaming STOCAZZO needs
        // this string changed too.
        Invoke("STOCAZZO",0.1f);
	}

    public void STOCAZZO() 
    {
        StartCoroutine(FinalSetup());
    }

    public IEnumerator FinalSetup()
    {
        // Waits one frame at a time until the scene GUI controller exists, because the settings
        // and the 3D GUI camera come from it.
        while (GameController.sceneGUIController == null)
        {
            yield return null;
        }

        if (!overrideJoystickGUIPositions)
        {
            guiPositions = GameController.sceneGUIController.joystickSettings.guiPositions;
        }
        // SetBounds must run before GetCenterForCamera because it fills touchArea and stickCenter;
        // with null guiPositions it logs an error, and started is never set.
        SetBounds();
        

        if (guiPositions == null)
            yield break;

        #region CHECKS
        if (guiPositions != null)
        {
            if (guiPositions.disable && joyGraphics != null)
            {
                ToggleGraphics(false);
            }
        }
        #endregion

        if(handleGraphicsPosition)
        {
            // Each object is placed 1 unit along its own camera's ray through the rest point:
            // centerObj for guiCam, the graphics for the 3D GUI camera.
            Vector3 tmpR = GetCenterForCamera(guiCam);
            Vector3 tmp_holder = GetCenterForCamera(GameController.sceneGUIController.gui3DCamera);
            joyGraphics.transform.position = tmp_holder;
            centerObj.position = tmpR;
        }

        // Update does nothing but reset stick ownership until this is true.
        started = true;

        // On platforms other than touch, both axes become passive, so the stick only shows values
        // read from the channels.
        if (MainController.inputController && MainController.inputController.inputType != InputPlatformType.Touch)
        {
            updateInput = false;
            passiveInputX = true;
            passiveInputY = true;
        }

       
    }

    

    private void InputSetup()
    {
        if (MainController.inputController != null)
        {
            inputX = MainController.inputController.GetInput(inputIdX);
            inputY = MainController.inputController.GetInput(inputIdY);

            // The double-tap channel is only fetched when double tap is enabled; the tap handlers
            // check doubleTapFire before using it.
            if (doubleTapFire)
            {
                doubleTapInput = MainController.inputController.GetInput(doubleTapInputId);
            }
        }
    }

    public void SetControlMode(FJoystickConfiguration config)
    {
        // A null config is ignored and the current settings stay.
        if (config == null)
            return;

        currentControlMode = config;
        inputIdX = config.xInputId;
        inputIdY = config.yInputId;
        invertXInput = config.invertX;
        invertYInput = config.invertY;
        invertGraphicsX = config.invertX_graphics;
        invertGraphicsY = config.invertY_graphics;
        y_gravity = config.y_gravity;
        y_centered = config.y_centered;
        hasThrottle = config.hasThrottle;

        InputSetup();

        // Applies the global throttle mode again, so a throttle stick's y flags follow that mode
        // rather than the config; this also recomputes the bounds.
        ThrottleModeChange(GameController.actualThrottleMode);
    }

	private void ThrottleModeChange(FThrottleMode id)
	{
        // Only throttle sticks take the mode. Bounds are always recomputed because y_centered
        // moves stickCenter. For example, FullRange rests y at the center and keeps it on release.
        if (hasThrottle == true)
        {
		    actualThrottleMode = id;
	
		    switch (id) 
		    {
                case FThrottleMode.Regular01:
                    y_gravity = false;
                    y_centered = false;
                    break;
                case FThrottleMode.FullRangeWithGravity:
                    y_centered = true;
                    y_gravity = true;
                    break;
                case FThrottleMode.FullRange:
                    y_centered = true;
                    y_gravity = false;
                    break;
            }
        }
        SetBounds();
    }
    


    /// <summary>
    /// When true, the height percentage is taken of Screen.width, so width and height percentages
    /// use the same pixel unit.
    /// </summary>
    public bool useScreenWidthOnlyForTouchAreas = true;
    /// <summary>	
    /// Sets the position of the stick and joystick control area
    /// </summary>
    private void SetBounds() 
    {
        // Example: screen 1920x1080, not manual, right side, percentages x 0.05, y 0.1, w 0.25, h
        // 0.25. This gives offset (96,108), size 480x480 (0.25*1920 height), area x 1920-480-96 =
        // 1344, y 108, and with y_centered false stickCenter (1584,108).
        if (guiPositions != null)
        {
            
            touchAreaPercentages = guiPositions.GetRectForAspectRatio(MainController.deviceAspectRatioId);

            wantedGraphicsScale = guiPositions.GetScaleForAspectRatio(MainController.deviceAspectRatioId);

            wPs = guiPositions.GetPositionForAspectRatio(MainController.deviceAspectRatioId, 0);
        }
        else
        {
            Debug.LogError("TouchJoystickArea   SetBounds guiPositions is null");
            return;
        }


        // Needs guiCam and centerObj; the rect keeps its size and is re-centered in viewport
        // fractions on centerObj.
        if(getPosition)
        {
            Rect a = touchAreaPercentages;

            Vector3 cO = guiCam.WorldToViewportPoint(centerObj.position);

            a.x = cO.x - touchAreaPercentages.width / 2;
            a.y = cO.y - touchAreaPercentages.height / 2;

            Debug.Log(this.gameObject.name + " cO =" + cO + " touchAreaPercentages_a = " + a);

            touchAreaPercentages = a;
        }

        // Both the anchor object and the graphics take the per-aspect-ratio scale.
        if (centerObj != null && resizeObj)
        {
            centerObj.localScale = wantedGraphicsScale;
            joyGraphics.transform.localScale = wantedGraphicsScale;
        }

        actualRes.x = Screen.width;
		actualRes.y = Screen.height;

        Vector2 tmpScreen = Vector2.zero;
        tmpScreen.x = Screen.width;
        tmpScreen.y = Screen.height;


        if (manualPosition)
        {
            if(centeredPos)
            {
                // wPs is the center here, so half the area is subtracted; the y half uses screen
                // height even when the area height is later taken from the width.
                aPositionOffset.x = wPs.x * tmpScreen.x - tmpScreen.x * (touchAreaPercentages.width / 2);
                aPositionOffset.y = wPs.y * tmpScreen.y - tmpScreen.y * (touchAreaPercentages.height / 2);
            }
            else
            {
                aPositionOffset.x = wPs.x * tmpScreen.x;
                aPositionOffset.y = wPs.y * tmpScreen.y;
            }
        }
        else
        {
            aPositionOffset.x = tmpScreen.x * touchAreaPercentages.x;
            aPositionOffset.y = tmpScreen.y * touchAreaPercentages.y;
        }

        if (useScreenWidthOnlyForTouchAreas)
        {
            tmpScreen.y = Screen.width;   
        }
        else
        {
            tmpScreen.y = Screen.height;
        }
        
        touchArea.width = tmpScreen.x * touchAreaPercentages.width;
        touchArea.height = tmpScreen.y * touchAreaPercentages.height;

        if (is_left)
        {
            touchArea.x = aPositionOffset.x;
            touchArea.y = aPositionOffset.y;
        }
        else
        {
            // A right-side area is measured inward from the right screen edge by the same offset.
            touchArea.x = Screen.width - touchArea.width - aPositionOffset.x;
            touchArea.y = aPositionOffset.y;
        }
                
        if (y_centered)
        {
            stickBounds = touchArea;
            // Centered mode rests at the middle of the area; the other branch rests at the bottom
            // edge so that y grows from 0.
            stickCenter = new Vector2(touchArea.width * 0.5f + touchArea.x, touchArea.height * 0.5f + touchArea.y);
        }
        else
        {
            stickBounds = touchArea;
            stickCenter = new Vector2(touchArea.width * 0.5f + touchArea.x, touchArea.y);
        }


        // These halves set full deflection: an x offset of half the width gives 1 before
        // sensitivity.
        stickBounds_divided = new Vector2(stickBounds.width / 2, stickBounds.height / 2);
    }

    private Vector3 GetCenterForCamera(Camera guiCamera)
    {

        if (y_centered)
        {
            ray = guiCamera.ScreenPointToRay(new Vector3(stickCenter.x, stickCenter.y, 0));
        }
        else
        {
            // When not centered, the point is raised by half the height so the graphics sit in the
            // middle of the area, not at its bottom edge.
            ray = guiCamera.ScreenPointToRay(new Vector3(stickCenter.x, stickCenter.y + (touchArea.height * 0.5f), 0));
        }
        
        return ray.GetPoint(1);
    }
    /// <summary>	
    /// Tells is a position is inside a rect
    /// </summary>
    private bool IsThumbInsideBounds(Vector2 touchPosition, Rect analogBounds) 
    {
        // Rect.Contains tests the pixel position against the bounds, which share the screen-pixel
        // origin of Touch.position.
        return analogBounds.Contains(touchPosition);
    }
    #region Touch Handlers
	/// <summary>	
	/// Stick touch begun
	/// </summary>
	private void TouchBegun(Touch touch) {

        // Only a free stick can be claimed, by the first new touch inside stickBounds. A second
        // touch-down within doubleTap_gap of the stored time fires the channel; that time is not
        // updated when a double tap fires. With a gap of 0.3, taps at 1.0 and 1.2 fire at 1.2.
        if (!stickDown)
        {
            stickDown = IsThumbInsideBounds(touch.position, stickBounds);

            if (stickDown)
            {

                if (doubleTapFire && tapLock == false && doubleTapDown == false)
                {
                    if (Time.time - lastTouchTime < doubleTap_gap)
                    {
                        doubleTapInput.SetValue(true);
                        doubleTapDown = true;
                    }
                    else
                    {
                        lastTouchTime = Time.time;
                    }
                }


                // Claiming the stick stops any running return, so LerpBack does not overwrite the
                // new finger's values.
                lerpBackActive = false;

                stickTouchId = touch.fingerId;
            }
        }
    }

	/// <summary>	
	/// Stick touch stationary
	/// </summary>
	private void TouchStationary( Touch touch ) 
    {
        // Update calls this only for the finger that owns the stick.
        if (doubleTapFire && doubleTapDown && continuous_doubleTap && tapLock == false)
        {

        }
    }

	/// <summary>	
	/// Stick touch moved
	/// </summary>
	private Vector2 lDiff;
    private Vector3 lDiff3;
    private float lsC = 0f;

    private void TouchMoved(Touch touch) 
    {
        // Touches from any other finger are ignored while the stick is held.
        if ( stickDown && ( stickTouchId == touch.fingerId ) ) 
        {
            if (doubleTapFire && doubleTapDown && continuous_doubleTap && !tapLock)
            {

            }

            // Get position relative to the stick center
            lDiff = ( touch.position - stickCenter );


            // Screen y is stored in z for the clamping and axis math below.
            lDiff3 = new Vector3(lDiff.x, 0, lDiff.y);

            // Clamps vertical travel to ±half height when centered, or to 0..height when anchored
            // at the bottom.
            if (y_centered && lDiff3.z > stickBounds_divided.y)
            {
                lDiff3.z = stickBounds_divided.y;
            }
            else if (y_centered && lDiff3.z < -stickBounds_divided.y)
            {
                lDiff3.z = -stickBounds_divided.y;
            }
            else if (y_centered == false && lDiff3.z > stickBounds.height)
            {
                lDiff3.z = stickBounds.height;
            }
            else if (y_centered == false && lDiff3.z < 0)
            {
                lDiff3.z = 0;
            }

            if (lDiff3.x > stickBounds_divided.x)
            {
                lDiff3.x = stickBounds_divided.x;
            }
            else if (lDiff3.x < -stickBounds_divided.x)
            {
                lDiff3.x = -stickBounds_divided.x;
            }


            // Dead zone with rescaling. With width 480 (half 240) and low_sens_area.x 0.2, lsC =
            // 48; an offset of 144 gives (144-48)/(240-48) = 0.5, then x_sens is applied.
            if (lDiff3.x > low_sens_area.x * (touchArea.width * 0.5f) || lDiff3.x < -low_sens_area.x * (touchArea.width * 0.5f))
            {
                lsC = low_sens_area.x * (touchArea.width * 0.5f);
                x_input = (Mathf.Abs(lDiff3.x) - lsC) / (stickBounds_divided.x - lsC );

                x_input *= x_sens;
                if (invertXInput)
                {
                    x_input *= -1;
                }

                // The sign is applied after inversion, so inversion flips the direction relative
                // to the finger.
                x_input *= Mathf.Sign(lDiff3.x);
            }
            else
            {
                x_input = 0;
            }

            x_input_orig = lDiff3.x / stickBounds_divided.x;

			if (invertXInput) 
			{
				x_input_orig *= -1;
			}
			
            if (y_centered)
            {

                if (lDiff3.z > low_sens_area.y * (touchArea.height * 0.5f) || lDiff3.z < -low_sens_area.y * (touchArea.height * 0.5f))
                {
                    lsC = low_sens_area.y * (touchArea.height * 0.5f);

                    // Same rescaling as x; here inversion is applied afterwards to both y values.
                    y_input = (Mathf.Abs(lDiff3.z) - lsC) / (stickBounds_divided.y - lsC);

                    y_input *= y_sens;
                    y_input *= Mathf.Sign(lDiff3.z);
                }
                else
                {
                    y_input = 0;
                }


                y_input_orig = lDiff3.z / stickBounds_divided.y;

				if( invertYInput )
				{
					y_input *= -1;

					y_input_orig *= -1;
				}
            }
            else
            {
                // Bottom-anchored y compares pixels. With height 480, low_sens_area.y 30, y_sens 1
                // and y_low_sens 2, a 24 px offset gives 24/480*0.5 = 0.025, and 240 px gives 0.5.
                if (lDiff3.z > low_sens_area.y || lDiff3.z < -low_sens_area.y)
                {
                    y_input = (lDiff3.z / stickBounds.height) * y_sens;
                }
                else
                {
                    y_input = (lDiff3.z / stickBounds.height) * (y_sens / y_low_sens);
                }


                y_input_orig = lDiff3.z / stickBounds.height;

				if( invertYInput )
				{
					y_input *= -1;
					
					y_input_orig *= -1;
				}
            }
        }
    }




	/// <summary>	
	/// Stick touch ended
	/// </summary>
	private void TouchEnded(Touch touch) 
    {
        // Update also sends Canceled touches here. Only the owning finger releases the stick, and
        // it also releases a held double tap.
        if ( stickDown && ( stickTouchId == touch.fingerId ) ) 
        {

            stickTouchId = -1;

            stickDown = false;

            if (doubleTapDown)
            {
                doubleTapInput.SetValue(false);
                doubleTapDown = false;
            }

            // Stores the release values as the start point for LerpBack.
            if (lerpBack)
            {
                lerpBackStartTime = Time.time;
                lerpBackActive = true;
                l_s_x = x_input;
                l_s_y = y_input;
            }
            else
            {
                // Without gravity only x snaps back, so a throttle-style y stays where it was
                // left.
                if (y_gravity == false)
                {
                    x_input_orig = 0;
                    x_input = 0;
                }
                else
                {
                    y_input_orig = 0;
                    x_input_orig = 0;
                    x_input = 0;
                    y_input = 0;
                }
            }            
        }
    }
    #endregion

    /// <summary>
    /// State for the timed return to rest, used by TouchEnded and LerpBack.
    /// </summary>
    public bool lerpBack = false;
    public float lerpBackStartTime = 0.0f;
    float actualLerpTime = 0.0f;
    public float lerpBackTime;
    private float l_s_x;
    private float l_s_y;
    private float l_rot_x;
    private float l_rot_y;
    private float lerpBackDelta;

    public float lastTouchTime2 = 0f;
    private Touch actualTouch;
    private bool started = false;
    private int i = 0;
    private bool hold = false;
    public bool invertGraphicsX = false;
    public bool invertGraphicsY = false;
    private float graphicsX;
    private float graphicsY;
    private float tmpYInput;

    
	/// <summary>
	/// Order per frame: gate, passive reads, touch dispatch, lerp-back, clamp, locks, channel
	/// writes, graphics.
	/// </summary>
	private void Update() 
    {
        if(MainController.inputController == null)
        {
            return;
        }

        // Drops ownership while locked. lerpBackStartTime is not refreshed here, so once unlocked,
        // a release older than lerpBackTime makes LerpBack zero x (and y with gravity) at once.
        if (started == false || MainController.inputController.playerInputLock || MainController.inputController.inputLock)
        {
            stickDown = false;
            lerpBackActive = true;
            stickTouchId = -1;

            return;
        }

        if(drawArea)
        {
            DrawArea();
        }

        if (passiveInputX)
        {
            // A non-additive channel gives raw_value; an additive one gives fValue.
            if(inputX.joyAdditiveAxis == false)
            {
                x_input = inputX.raw_value;
            }
            else
            {
                x_input = inputX.fValue;
            }
        }

        if (passiveInputY)
        {
            if (inputY.joyAdditiveAxis == false)
            {
                y_input = inputY.raw_value;
            }
            else
            {
                // Maps an additive 0..1 value to -1..1; for example, 0.75 becomes 0.5.
                y_input = inputY.fValue*2-1;
            }
        }

        if (MainController.hasTouchInput)
        {
            // A non-continuous double tap stays true for only one frame; it is cleared before the
            // next frame's touches are read.
            if (doubleTapFire && doubleTapDown && continuous_doubleTap == false)
            {
                doubleTapInput.SetValue(false);
                doubleTapDown = false;
            }

            // Handle finger movements based on touch phase.
            for ( i = 0; i < Input.touchCount; ++i )
            {
                // Get current touch and pass it to the appropriate handler.
                actualTouch = Input.GetTouch( i );

                switch (actualTouch.phase)
                {
                    case TouchPhase.Began:
                        TouchBegun(actualTouch);
                        break;
                    case TouchPhase.Moved:
                        TouchMoved(actualTouch);
                        break;
                    case TouchPhase.Stationary:

                        if(stickDown && (stickTouchId == actualTouch.fingerId))
                        {
                            TouchStationary(actualTouch);
                        }
                        break;
                    case TouchPhase.Ended:
                        TouchEnded(actualTouch);
                        break;
                    case TouchPhase.Canceled:
                        TouchEnded(actualTouch);
                        break;
                    default:
                        break;
                }
            }
            // Runs after the touches, so a stick claimed this frame has already cleared
            // lerpBackActive.
            if (lerpBackActive)
            {
                LerpBack();
            }
        }


        x_input = Mathf.Clamp(x_input, -1.0f, 1.0f);
        y_input = Mathf.Clamp(y_input, -1.0f, 1.0f);


        if (x_input == Mathf.Infinity)
            x_input = 0;


        if (y_input == Mathf.Infinity)
            y_input = 0;


        // Locks come after the clamp and before the writes, so a locked axis writes 0 to its
        // channel.
        if (lockX)
        {
            x_input = 0;
        }

        if (lockY)
        {
            y_input = 0;
        }

        // Passive axes are never written, so their channels remain the source of the value.
        if (passiveInputX == false)
        {
            inputX.fValue = x_input;
        }

        if (passiveInputY == false)
        {
            inputY.fValue = y_input;
        }
        
        if (joyGraphics != null)
        {
            if (invertGraphicsX)
            {
                graphicsX = x_input * -1;
            }
            else
            {
                graphicsX = x_input;
            }

            if (invertGraphicsY)
            {
                graphicsY = y_input * -1;
            }
            else
            {
                graphicsY = y_input;
            }


            if (y_centered)
            {
                joyGraphics.CUpdate(graphicsX, graphicsY);
            }
            else
            {
                if(updateInput)
                {
                    // Bottom-anchored y runs 0..1; the graphics expect -1..1, so 0.25 becomes
                    // -0.5.
                    tmpYInput = (graphicsY * 2) - 1;
                }
                else
                {
                    tmpYInput = graphicsY;
                }

                joyGraphics.CUpdate(graphicsX, tmpYInput);
            }
        }
    }

    #endregion

    #region Misc
    /// <summary>	
    /// Lerps the stick input back to its rest position
    /// </summary>
    private void LerpBack() 
    {
        

        // Does nothing while a finger holds the stick.
        if (stickDown)
            return;

        doubleTapDown = false;


        actualLerpTime = Time.time - lerpBackStartTime;
      
        if(actualLerpTime > lerpBackTime)
        { 
            lerpBackActive = false;     
            x_input = 0;

            if (y_gravity)
            {
                y_input = 0;
            }

        }
        else
        {
            // Fraction of lerpBackTime elapsed, which moves the release value toward 0. For
            // example, 0.25 s of 0.5 s gives 0.5.
            lerpBackDelta = actualLerpTime / lerpBackTime;

            // Without gravity only x returns; y keeps its value, as in the immediate reset in
            // TouchEnded.
            if (y_gravity == false)
            {
                x_input_orig = 0;
                x_input = MathS.Lerp(l_s_x,0, lerpBackDelta);
            }
            else
            {
                y_input_orig = 0;
                x_input_orig = 0;
                x_input = MathS.Lerp(l_s_x, 0, lerpBackDelta);
                y_input = MathS.Lerp(l_s_y, 0, lerpBackDelta);
            }


        }


    }

    /// <summary>
    /// Shows the X label with the given title, or with the channel's type name when the title is
    /// empty, and moves it to holderX.
    /// </summary>
    public void ToggleXAxisInfoDisplay(bool st, string title = null)
    {
        if(xAxisInfoDisplay != null && xAxisInfoDisplay.control != null)
        {
            if(st)
            {
                if(string.IsNullOrEmpty(title))
                {
                    xAxisInfoDisplay.title.Text = inputX.type.ToString();
                }
                else
                {
                    xAxisInfoDisplay.title.Text = title;
                }

                
                xAxisInfoDisplay.control.IsVisible = true;
                xAxisInfoDisplay.control.transform.position = holderX.position;
            }
            else
            {
                xAxisInfoDisplay.control.IsVisible = false;
            }
        }
    }

    /// <summary>
    /// Same as the X version, using inputY for the default title and holderY for the position.
    /// </summary>
    public void ToggleYAxisInfoDisplay(bool st, string title = null)
    {
        if(yAxisInfoDisplay != null && yAxisInfoDisplay.control != null)
        {
            if(st)
            {
                if (string.IsNullOrEmpty(title))
                {
                    yAxisInfoDisplay.title.Text = inputY.type.ToString();
                }
                else
                {
                    yAxisInfoDisplay.title.Text = title;
                }
                yAxisInfoDisplay.control.IsVisible = true;
                yAxisInfoDisplay.control.transform.position = holderY.position;
            }
            else
            {
                yAxisInfoDisplay.control.IsVisible = false;
            }
        }
    }
#endregion

}

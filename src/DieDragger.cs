/*
 * Runs the dice table. Update handles mouse and touch input: dragging dice, clearing them when
 * dropped on chosen UI or near the bottom of the screen, rerolls from a shake or a key, and camera
 * tracking. FixedUpdate drives what happens after a roll once every active die has a final value.
 * The nested ClickyInterface turns each press into either a tap (a popup for a die, or a reroll of
 * everything) or a drag of one die or of every active die. Its Update runs before the outer code
 * reads its held, hasDragged, draggedObjects and justReleased fields. FixedUpdate does nothing
 * while dragging; otherwise it speaks and records the result, then orients, spins down or groups
 * the dice, in that priority.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class DieDragger : MonoBehaviour
{
	

	/// <summary>
	/// Read by DeviceShakeCheck; when false, shaking the device never triggers a reroll.
	/// </summary>
	public static bool deviceShakeRerolls = true;
	private static DieDragger _instance = null;
	public Collider dragPlane;
	public static bool dragging = false;
	public static Vector3 dragPos = Vector3.zero;
	public static bool pinDrag = false;
	/// <summary>
	/// True while dragged unpinned dice show the pre-clear material, so it is assigned once rather
	/// than every frame, and the cached materials are put back when the pointer leaves the clearing
	/// area.
	/// </summary>
	bool usingPreClearMaterials = false;

	public static DieDragger instance 
	{
		get 
		{
			// Found lazily on first access and cached; the scene search runs again only while the
			// cache is null.
			if(_instance == null)
			{
				_instance = GameObject.FindObjectOfType<DieDragger>().GetComponent<DieDragger>();
			}
			
			return _instance; 
		}
	}

	// Use this for initialization
	void Start () 
	{
		clicky.cam = this.transform;
		// Starts the low-pass filter from the current reading rather than from zero.
		lowPassAccelerationValue = Input.acceleration;
	}
	
	/// <summary>
	/// Counts consecutive fixed steps in which every active die had a final value; CheckAllDice
	/// resets it to 0 as soon as any die does not. Speaking, recording, orienting and grouping all
	/// wait until it exceeds 3.
	/// </summary>
	public static int framesAllSettled = 0;
	bool allSettled = false;
	bool forceDetailedSim = false;
	bool readResult = false;
	bool resultRecorded = false;
	bool doneGrouping = false;
	int framesWithoutShrinking = 0;
	Vector3 midPoint = Vector3.zero;

	/// <summary>
	/// Each die pops a reroll; dice that came from explosions or sub-expressions are destroyed
	/// rather than rerolled, so only top-level dice roll again.
	/// </summary>
	public static void RerollAll()
	{
		DiceExpression.ResetRandomFunctionSeed();
		for(var i = 0; i < DieCounter.activeDice.Count; i++)
		{
			DieCounter.activeDice[i].result.PopReroll(true);
			if(DieCounter.activeDice[i].result.isExplodedChild || DieCounter.activeDice[i].result.isSubExpressionChild)
			{
				DieCounter.activeDice[i].DestroySelf();
			}
		}
	}

	void CheckAllDice()
	{
		// Assumes settled until some die lacks a final value. That die also resets the grouping
		// measurements, so the shrink tracking starts fresh after the next settle.
		allSettled = true;
		forceDetailedSim = false;
		for(var i = 0; i < DieCounter.activeDice.Count; i++)
		{
			if(!DieCounter.activeDice[i].result.finalValue)
			{
				allSettled = false;
				framesAllSettled = 0;
				smallestArea = 9999;
				smallestAreaWidth = 9999;
				smallestAreaHeight = 9999;
				framesWithoutShrinking = 0;
			}

			if(DieCounter.activeDice[i].dieShape.requiresDetailedSim)
			{
				forceDetailedSim = true;
			}
		}

		// On mobile, the physics detail is chosen each step by whether any active die shape needs
		// the detailed simulation.
		if(GlobalStuff.IsMobile())
        {
			OptionsScript.UpdatePhysicsSim(forceDetailedSim);
        }

		if(allSettled)
		{
			framesAllSettled++;
		}
	}

	void SpeakCheck()
	{
		// Clearing the latch while speech is off means enabling it later speaks the next settled
		// result.
		if(!DieSpeaker.speakResults)
		{
			readResult = false;
			return;
		}

		if(framesAllSettled == 0)
		{
			readResult = false;
		}

		// Latched: as framesAllSettled goes 1, 2, 3, 4, speech happens once at 4 and not again
		// until a die unsettles and the counter drops to 0.
		if(framesAllSettled > 3 && !readResult)
		{
			readResult = true;
			
			#pragma warning disable CS0252 // Possible unintended reference comparison; left hand side needs cast
			// An expression that is still evaluating speaks its own result; otherwise the plain
			// dice counter speaks.
			if(DiceExpression.mainInstance == null || !DiceExpression.mainInstance.evaluating)
			{
				DieCounter.SpeakResultNow();
			}
			else
			{
				DiceExpression.mainInstance.SpeakResultNow(1);
			}
			#pragma warning restore CS0252 // Possible unintended reference comparison; left hand side needs cast
		}
	}

	void ResultRecording()
	{
		if(framesAllSettled == 0)
		{
			resultRecorded = false;
		}

		// Same once-per-settle latch as SpeakCheck, so each settled roll is recorded once.
		if(framesAllSettled > 3 && !resultRecorded)
		{
			resultRecorded = true;
			RollHistory.instance.RecordRoll();
		}
	}

	
	/// <summary>
	/// Slides dice together on the horizontal plane after they settle. It stops once their bounding
	/// box has not meaningfully shrunk for 4 consecutive steps.
	/// </summary>
	void DoGrouping()
	{
		if(!DieObject.slideTogetherAfterRoll)
		{
			doneGrouping = false;
			framesWithoutShrinking = 0;
			return;
		}
		if(DieCounter.activeDice.Count <= 1)
		{
			return;
		}

		
		if(DiceVFX.VFXActive())
		{
			return;
		}

		if(UIStuff.showingDicePopup)
		{
			return;
		}
		midPoint = Vector3.zero;
		for(var i = 0; i < DieCounter.activeDice.Count; i++)
		{
			// Any unsettled die re-arms grouping for the next settle.
			if(!DieCounter.activeDice[i].result.finalValue)
			{
				doneGrouping = false;
			}
			
			midPoint += DieCounter.activeDice[i].transform.position;
		}
		
		// Safe from dividing by zero because counts of 1 or less returned earlier.
		midPoint /= DieCounter.activeDice.Count;

		// With the fixed camera, dice gather at the regroup point instead of their own centre. If
		// their horizontal centre drifts more than 0.2 from it, grouping restarts; for example, a
		// centre at x = 1 against a point at the origin gives 1 > 0.2.
		if(DieCam.GetCamMode() == "Fixed")
		{
			if(doneGrouping)
			{
				Vector3 p1 = midPoint;
				Vector3 p2 = DieCam.GetRegroupPoint();
				p1.y = 0;
				p2.y = 0;
				if(Vector3.Distance(p1,p2) > 0.2f)
				{
					doneGrouping = false;
				}
			}	
			midPoint = DieCam.GetRegroupPoint();
		}	
		

		if(framesAllSettled > 3)
		{
			if(!doneGrouping)
			{
				for(var i = 0; i < DieCounter.activeDice.Count; i++)
				{
					// Rotation and height are frozen so the dice only slide across the table.
					DieCounter.activeDice[i].rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;

						Vector3 direc = midPoint - DieCounter.activeDice[i].transform.position;
						// Moves 2 units per second toward the target. At a fixed step of 0.02 s,
						// that is 0.04 units per step.
						DieCounter.activeDice[i].rb.MovePosition(DieCounter.activeDice[i].transform.position + direc.normalized * 2f * Time.fixedDeltaTime);
				}
			}
			else
			{
				for(var i = 0; i < DieCounter.activeDice.Count; i++)
				{
					// Once grouped, velocity is zeroed every step to hold the dice in place.
					DieCounter.activeDice[i].rb.velocity = Vector3.zero;
				}
			}
		}

		if(!doneGrouping)
		{
			if(framesAllSettled > 3)
			{
				// Packs the horizontal bounds as x = min X, y = min Z, z = max X, w = max Z,
				// starting from sentinels that any real position replaces.
				Vector4 diceBounds = new Vector4(9999, 9999, -9999, -9999);


				for(var i = 0; i < DieCounter.activeDice.Count; i++)
				{
					if(DieCounter.activeDice[i] == null)
					{
						continue;
					}

					diceBounds.x = Mathf.Min(diceBounds.x, DieCounter.activeDice[i].transform.position.x);

					diceBounds.z = Mathf.Max(diceBounds.z, DieCounter.activeDice[i].transform.position.x);

					diceBounds.y = Mathf.Min(diceBounds.y, DieCounter.activeDice[i].transform.position.z);

					diceBounds.w = Mathf.Max(diceBounds.w, DieCounter.activeDice[i].transform.position.z);
				}

				// Area of the horizontal bounding box of the dice.
				float diceArea = (diceBounds.z - diceBounds.x) * (diceBounds.w - diceBounds.y);

				// The counter rises every step and is reset by a shrink of more than 0.001 in area
				// or more than 0.0025 in width or height.
				framesWithoutShrinking++;

				if(diceArea < smallestArea - 0.001f)
				{
					framesWithoutShrinking = 0;
					smallestArea = diceArea;
				}

				if((diceBounds.w - diceBounds.y) < smallestAreaHeight - 0.0025f)
				{
					framesWithoutShrinking = 0;
					smallestAreaHeight = (diceBounds.w - diceBounds.y);
				}

				if((diceBounds.z - diceBounds.x) < smallestAreaWidth - 0.0025f)
				{
					framesWithoutShrinking = 0;
					smallestAreaWidth = (diceBounds.z - diceBounds.x);
				}

				// For example, four steps in a row with no such shrink end grouping.
				if(framesWithoutShrinking >= 4)
				{
					doneGrouping = true;
				}
			}
		}
	}

	/// <summary>
	/// Reset to 9999 by CheckAllDice whenever a die is not final, so the first measured box always
	/// counts as a shrink.
	/// </summary>
	float smallestArea = 9999;
	float smallestAreaWidth = 9999;
	float smallestAreaHeight = 9999;


	

	/// <summary>
	/// Advances the spin-down of each die whose result is marked spun-down and is still spinning.
	/// Returning true keeps grouping from running this step.
	/// </summary>
	bool SpinningDown()
	{
		var anySpinningDown = false;
		for(var i = 0; i < DieCounter.activeDice.Count; i++)
		{
			if(DieCounter.activeDice[i].result.spundown)
			{
				if(DieCounter.activeDice[i].isSpinningDown())
				{
					anySpinningDown = true;
					DieCounter.activeDice[i].SpindownUpdate();
				}
			}
		}
		return anySpinningDown;
	}

	float orientingTime = 0;
	/// <summary>
	/// Turns each die about the vertical axis so its best face reads upright toward the camera.
	/// orientingTime rises by 2 times the fixed step, so this lasts half a second of fixed time (25
	/// steps at 0.02 s). Returning true makes FixedUpdate skip spin-down and grouping.
	/// </summary>
	bool DoRotateToRead()
	{
		if(!DieObject.rotateDiceToRead)
		{
			orientingTime = 0;
			return false;
		}

		if(UIStuff.showingDicePopup)
		{
			return false;
		}
		
		if(framesAllSettled > 3)
		{
			if(DieObject.rotateDiceToRead && orientingTime < 1f)
			{
				orientingTime += Time.fixedDeltaTime * 2f;

				for(var i = 0; i < DieCounter.activeDice.Count; i++)
				{
					Quaternion startingRot = DieCounter.activeDice[i].rb.rotation;
					
					Vector3 dir = DieCounter.activeDice[i].faces[DieCounter.activeDice[i].bestFaceIndex].transform.up;
					
					dir.y = 0;
					dir.Normalize();
					
					// Heading of the face's up direction on the table, plus spin offsets from the
					// die asset and from the face.
					float angle = Mathf.Atan2(dir.z, dir.x) * Mathf.Rad2Deg;
					angle += DieCounter.activeDice[i].dieSO.facesSpin;
					angle += DieCounter.activeDice[i].faces[DieCounter.activeDice[i].bestFaceIndex].faceData.faceSpin;
					
					dir = this.transform.forward;
					// A camera looking almost straight up or down has a forward vector with almost
					// no horizontal part, so its up vector gives the heading instead.
					if(dir.y < -0.9f || dir.y > 0.9f)
					{
						dir = this.transform.up;
					}
					
					dir.y = 0;
					dir.Normalize();
					
					// Subtracting the camera heading turns the face's heading into a yaw relative
					// to the view.
					angle -= Mathf.Atan2(dir.z, dir.x) * Mathf.Rad2Deg;
					DieCounter.activeDice[i].transform.Rotate(0,angle,0);
					
					
					// The full correction is applied, then slerped back so only 8 times the fixed
					// step of it is kept (0.16 at 0.02 s), easing the turn over several steps.
					DieCounter.activeDice[i].rb.rotation = Quaternion.Slerp(startingRot, DieCounter.activeDice[i].rb.rotation, Time.fixedDeltaTime * 8f);
				}


				return true;
			}
		}
		else
		{
			// Resetting while unsettled lets the next settle orient again.
			orientingTime = 0;
		}

		return false;
	}

	void FixedUpdate()
	{
		if(dragging)
		{
			return;
		}

		// Drops destroyed dice before the loops below dereference the list.
		DieCounter.ClearNullDice();
		
			CheckAllDice();
			SpeakCheck();
			ResultRecording();

			// With short-circuit evaluation, spin-down is not advanced while dice are still
			// orienting.
			if(DoRotateToRead() || SpinningDown())
			{
				return;
			}

			DoGrouping();
	}

	const float lowPassFilterFactor = 1.0f / 60.0f;
	const float shakeDetectionThreshold = 4f;
	Vector3 lowPassAccelerationValue;

	/// <summary>
	/// Compares the raw acceleration with a slow moving average (1/60 blend per frame). A squared
	/// deviation of at least 4, meaning a magnitude of 2, counts as a shake.
	/// </summary>
	bool DeviceShakeCheck()
	{
		if(!GlobalStuff.IsMobileRuntime())
		{
			return false;
		}

		if(!DieDragger.deviceShakeRerolls)
		{
			return false;
		}

		Vector3 acceleration = Input.acceleration;
		lowPassAccelerationValue = Vector3.Lerp(lowPassAccelerationValue, acceleration, lowPassFilterFactor);

		// compare the acceleration with the low-pass filtered one
		if (Vector3.SqrMagnitude(acceleration - lowPassAccelerationValue) >= shakeDetectionThreshold)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Debounces rerolls to one per 0.5 s and times how long the screen is kept awake after one.
	/// </summary>
	float timeSinceShake = 0;

	bool neutralCam = false;

	bool wokenScreen = false;

	// Update is called once per frame
	void Update ()
	{
		if(Sinput.GetButtonDown("Clear Dice") && UIStuff.CanUseKeyboardShortcut())
		{
			DieSpawner.ClearDice();
		}

		timeSinceShake += Time.deltaTime;

		// Keeps the screen awake for about a second after a shake reroll, then hands sleep back to
		// the system setting.
		if(GlobalStuff.IsMobileRuntime() && wokenScreen && timeSinceShake > 1f)
        {
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
			wokenScreen = false;
		}

		// && binds tighter than ||, so a shake alone triggers this, while the Re-roll button also
		// needs keyboard shortcuts to be allowed.
		if(DeviceShakeCheck() || Sinput.GetButtonDown("Re-roll") && UIStuff.CanUseKeyboardShortcut())
		{
			if(timeSinceShake > 0.5f)
			{
				timeSinceShake = 0;
				RerollAll();
				if(GlobalStuff.IsMobileRuntime())
				{
					Screen.sleepTimeout = SleepTimeout.NeverSleep;
					wokenScreen = true;
				}
				
			}
		}

		// Must run before the checks below read the click state.
		clicky.Update();

		
		// A press that is not over UI and not during editing starts a drag only if the ray hits
		// the drag plane within 100 units.
		if(Input.GetKeyDown("mouse 0"))
		{
			var mouseOverUIObject = PointerIsOverUIObject();
			if(!dragging && !mouseOverUIObject && !DieEdit.isEditing)
			{
				Ray r = DownResify.MousePosRay();
				RaycastHit hit = new RaycastHit();
				if(dragPlane.Raycast(r, out hit, 100f))
				{
					dragging = true;
					usingPreClearMaterials = false;
					dragPos = hit.point;
				}
			}
		}

		// pinDrag is true only when exactly one pinned die is dragged; camera tracking stays on in
		// that case.
		pinDrag = false;
		if(clicky.held && clicky.hasDragged)
		{
			if(clicky.draggedObjects.Count == 1)
			{
				if(clicky.draggedObjects[0].result.pinned)
				{
					pinDrag = true;
				}
			}

			if(!pinDrag)
			{
				DieCam.SetTracking(false);
			}
		}

		if(clicky.justReleased)
		{
			// Consumed here so tracking is restored once per release.
			clicky.justReleased = false;
			DieCam.SetTracking(true);
		}

		if(dragging)
		{
			// While over a clearing area, unpinned dragged dice preview the pre-clear material.
			// Leaving the area restores the cached material on all dragged dice.
			if(MouseOverClearingUIorOutOfWindow())
			{
				if(!usingPreClearMaterials)
				{
					for(var i = 0; i < clicky.draggedObjects.Count; i++)
					{
						if(!clicky.draggedObjects[i].result.pinned)
						{
							usingPreClearMaterials = true;
							clicky.draggedObjects[i].dieRenderer.material = dice_preClearMaterial;
						}
					}
				}
			}
			else
			{
				if(usingPreClearMaterials)
				{
					for(var i = 0; i < clicky.draggedObjects.Count; i++)
					{
						clicky.draggedObjects[i].dieRenderer.material = clicky.draggedObjects[i].dieSO.cachedMaterial;
					}
					usingPreClearMaterials = false;
				}
				
			}
		}

		if(Input.GetKeyUp("mouse 0") && dragging)
		{
			dragging = false;
			dragPos = Vector3.zero;

			// Dropping over a clearing area destroys the unpinned dragged dice; i-- keeps the
			// index on the next element after RemoveAt.
			if(MouseOverClearingUIorOutOfWindow())
			{
				for(var i = 0; i < clicky.draggedObjects.Count; i++)
				{
					if(clicky.draggedObjects[i].result.pinned)
					{
						continue;
					}

					clicky.draggedObjects[i].DestroySelf();
					clicky.draggedObjects.RemoveAt(i);
					i--;
				}
			}
		}

		if(dragging)
		{
			Ray r = DownResify.MousePosRay();
			RaycastHit hit = new RaycastHit();
			if(dragPlane.Raycast(r, out hit, 100f))
			{
				dragPos = hit.point;
			}
		}

		if(!dragging)
		{
			// With no dice, tracking is turned off; neutralCam remembers to turn it back on when
			// dice appear.
			if(DieCounter.activeDice.Count == 0)
			{
				neutralCam = true;
				DieCam.SetTracking(false);
			}

			if(neutralCam && DieCounter.activeDice.Count > 0)
			{
				neutralCam = false;
				DieCam.SetTracking(true);
			}
		}
	}

	/// <summary>
	/// True when the pointer is over any listed GameObject hit by the canvas raycast, or at most 2
	/// pixels from the bottom edge, or below the safe area. It is also true below the top of the
	/// button panel while the hotbar is hidden.
	/// </summary>
	bool MouseOverClearingUIorOutOfWindow()
    {
		PointerEventData pointerData = new PointerEventData(canvasEventSystem);
		pointerData.position = Input.mousePosition;
		List<RaycastResult> results = new List<RaycastResult>();
		canvasGraphicRaycaster.Raycast(pointerData, results);

		foreach (var raycastResult in results)
		{
			for(var i = 0; i < clearDiceWhenDroppedOnThese.Length; i++)
            {
				if(clearDiceWhenDroppedOnThese[i] == raycastResult.gameObject)
                {
					return true;
                }
            }
		}

		if(Input.mousePosition.y <= 2)
        {
			return true;
        }

		var size = Vector2.Scale(safeAreaRT.rect.size, safeAreaRT.lossyScale);
		// Treats the transform position as the centre of the rect, scaled into screen units.
		Rect safeArea = new Rect((Vector2)safeAreaRT.position - size * 0.5f, size);

		if(Input.mousePosition.y <= safeArea.yMin)
        {
			return true;
        }

		if(!UIStuff.instance.HotbarIsVisible())
		{
			size = Vector2.Scale(UIStuff.instance.buttonPanel.rect.size, UIStuff.instance.buttonPanel.lossyScale);
			Rect hotbarArea = new Rect((Vector2)UIStuff.instance.buttonPanel.position - size * 0.5f, size);
			if(Input.mousePosition.y <= hotbarArea.yMax)
			{
				return true;
			}
		}
		
		return false;
        
    }

	/// <summary>
	/// Checks the mouse pointer first, then each active touch by its finger id.
	/// </summary>
	public static bool PointerIsOverUIObject() 
	{
	    if(EventSystem.current.IsPointerOverGameObject())
		{
			return true;
		}
	 
		for(var i = 0; i < Input.touches.Length; i++)
		{
			if(EventSystem.current.IsPointerOverGameObject(Input.touches[i].fingerId))
			{
				return true;
			}
		}
	    
	    return false;
	}

	/// <summary>
	/// Releases any current click, then sets up a held die drag on the new die. clickedOnADie is
	/// set so BeginDrag moves only that die rather than every die on the table.
	/// </summary>
	public void SpawnAndHold(Die dieSO)
	{
		DieObject newDie = DieSpawner.SpawnDie(dieSO, true);
		clicky.Release();
		clicky.draggedObjects = new List<DieObject>();
		clicky.draggedObjects.Add(newDie);
		clicky.held = true;
		clicky.clickedOnADie = true;
		clicky.BeginDrag();
		dragging = true;
		usingPreClearMaterials = false;
		newDie.SetToSpawnInHand();
	}

	public int GetDraggingCount()
	{
		return clicky.draggedObjects.Count;
	}

	
	private class ClickyInterface
	{
		public bool held;
		public bool justReleased;
	    public bool hasDragged;
	    public DieObject selectedObject;
		Collider selectedObjectCollider;
	    public List<DieObject> draggedObjects = new List<DieObject>();
	    public float holdTime;
	    public bool clickedOnADie = false;
	    
	    public Transform cam;
	    
	    const float timeTillDrag = 0.2f;

	    /// <summary>
	    /// Releasing when the button is up or editing is active is harmless when not held, because
	    /// Release returns early.
	    /// </summary>
	    public void Update()
	    {
	        if(!Input.GetKey("mouse 0") || DieEdit.isEditing)
	        {
	            Release();
	            return;
	        }

			if(!held)
			{
				if(Input.GetKeyDown("mouse 0"))
		        {
					if(!DieDragger.PointerIsOverUIObject())
					{
						held = true;
						holdTime = 0;
						clickedOnADie = false;

						hasDragged = false;
						draggedObjects = new List<DieObject>();
						selectedObject = null;

						Ray r = DownResify.MousePosRay();
						// Mask 1 limits the raycast to the Default layer.
						int defaultLayerMask = 1;
						RaycastHit[] hit = Physics.RaycastAll(r, 999f, defaultLayerMask);
						float closestDistance = 999999f;
						for(var i = 0; i < hit.Length; i++)
						{
					
							// Only the closest hit counts: each closer hit clears the list, so a
							// closer non-die surface leaves it empty.
							if(hit[i].distance < closestDistance)
							{
								draggedObjects = new List<DieObject>();
								closestDistance = hit[i].distance;
								if(AddDieObject(hit[i].collider.transform))
								{
									selectedObject = draggedObjects[draggedObjects.Count-1];
									selectedObjectCollider = hit[i].collider;
								}
							}
						}

						

						if(draggedObjects.Count > 0)
						{
							clickedOnADie = true;
						}
					}
		        }
			}

	        if(held)
	        {
	            holdTime += Time.deltaTime;
				
	            // A press on a die becomes a drag as soon as the pointer leaves that die's
	            // collider, or after holding longer than 0.2 s.
	            if(!hasDragged && clickedOnADie)
		        {
					Ray r = DownResify.MousePosRay();
					RaycastHit hit = new RaycastHit();
					if(!selectedObjectCollider.Raycast(r, out hit, 999f))
					{
		            	BeginDrag();
					}
		        }

	            if(holdTime > timeTillDrag)
				{
					if(!hasDragged)
					{
						BeginDrag();
					}
	            }
	        }
	    }

		public void BeginDrag()
		{
			hasDragged = true;

			// Pressing empty table drags every top-level die and destroys explosion and
			// sub-expression children, as RerollAll does.
			if(!clickedOnADie)
            {
				DiceExpression.ResetRandomFunctionSeed();
				for(var i = 0; i < DieCounter.activeDice.Count; i++)
				{
					if(DieCounter.activeDice[i].result.isExplodedChild || DieCounter.activeDice[i].result.isSubExpressionChild)
					{
						DieCounter.activeDice[i].DestroySelf();
					}
					else
					{
						draggedObjects.Add(DieCounter.activeDice[i]);
					}
				}
			}

			for(var i = 0; i < draggedObjects.Count; i++)
			{
				// Unpinned dice get shuffled faces, a random orientation and a fresh roll. Pinned
				// dice move only when pressed directly.
				if(!draggedObjects[i].result.pinned)
				{
					draggedObjects[i].ShuffleFaces();
					
					draggedObjects[i].transform.rotation = Random.rotationUniform;


					draggedObjects[i].result.PrepareForNewRoll(true);
					draggedObjects[i].beingDragged = true;
				}
				else
				{
					if(clickedOnADie)
                    {
						draggedObjects[i].beingDragged = true;
                    }
				}
			}
		}
	    
	    public void Release()
	    {
			if(!held)
			{
				return;
			}

	        held = false;
			justReleased = true;

			// A tap without dragging opens the popup for the pressed die, or rerolls everything
			// when empty table was pressed.
			if(!hasDragged)
			{
				if(clickedOnADie)
				{
					UIStuff.instance.ShowDicePopup(selectedObject);
				}
				else
				{
					DieDragger.RerollAll();
				}
			}
			else
			{
				for(var i = 0; i < draggedObjects.Count; i++)
				{
					draggedObjects[i].beingDragged = false;
				}
				if(!clickedOnADie)
				{
					DiceExpression.ResetRandomFunctionSeed();
				}
			}
	    }
	    
	    /// <summary>
	    /// Walks up the parents until it finds a DieObject. Returns false if none exists or that
	    /// die is already in the list.
	    /// </summary>
	    bool AddDieObject(Transform t)
	    {
	        if(t.GetComponent<DieObject>())
	        {
	            if(!draggedObjects.Contains(t.GetComponent<DieObject>()))
	            {
	                draggedObjects.Add(t.GetComponent<DieObject>());
	                return true;
	            }
	            else
	            {
	                return false;
	            }
	        }
	        else
	        {
	            if(t.parent != null)
	            {
	                return AddDieObject(t.parent);
	            }
	        }
	        
	        return false;
	    }
	}
	private ClickyInterface clicky = new ClickyInterface();

	public GraphicRaycaster canvasGraphicRaycaster;
	public EventSystem canvasEventSystem;
	public GameObject[] clearDiceWhenDroppedOnThese;
	public Material dice_preClearMaterial;
	public RectTransform safeAreaRT;
}

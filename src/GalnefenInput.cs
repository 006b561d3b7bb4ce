/*
 * Tracks input for one persistent instance. Each action named in the inspector navigation schemes
 * gets a watcher, which turns Input System performed and canceled callbacks into a queue of
 * per-frame states. Query methods then read those states by action or scheme name. Both processors
 * start on the first Update, and each frame the watchers advance before pointer processing, so the
 * drag action's down and up frames are current when pointers are read. Mouse, pen and touch are
 * merged into GenericPointer snapshots, skipping any whose start position is over a canvas.
 * Per-pointer trackers turn finished drags into flick callbacks, and the click actions raise click
 * callbacks at the last known pointer position.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Linq;
using System.Collections.Generic;
using System;
using Galnefen.AssetManagement;

namespace Galnefen
{
	public class GalnefenInput
		: AddressableMonoBehaviour
	{
		/// <summary>
		/// Set by the first instance's Awake; any later instance destroys itself.
		/// </summary>
		public static GalnefenInput I;
		
		[Header("Debug")]
		public	bool					logDebug					= true;

		private	bool					firstFrame					= true;

		
		public	string					exitAction;

		public	NavigationScheme[]		navigationSchemes;

		/// <summary>
		/// A counter rather than a flag, so independent callers can each disable input, and input
		/// returns only after every request is removed; all navigation queries return false while
		/// it is above zero.
		/// </summary>
		private	int						disableRequests				= 0;
		public	bool					isDisabled					=> disableRequests > 0;
	
		/// <summary>
		/// Keyed by InputAction, so schemes that share an action share one watcher; null until the
		/// first Update.
		/// </summary>
		private	Dictionary<InputAction, ActionWatcher> watchers;
	
		[Header("Repeat Processing")]
		// defaults of 0.35s and 10 times / second seems like a decent default
		public		float					defaultRepeatDelay			= 0.350f;
		/// <summary>
		/// Repeats per second; ActionWatcher stores the reciprocal, so 10 becomes a period of 0.1
		/// s.
		/// </summary>
		public		float					defaultRepeatRate			= 10f;

		public		Action<Flick>			onFlick;
		public		Action<Vector2>			onClick;
		public 		Action<Vector2>			onRightClick;

		[Header("Touch Processing")]
		public		string					clickAction					= "Click";
		public		string 					rightClickAction 			= "RightClick";
		public		string					dragAction					= "Drag";
		public		string					pointAction					= "Point";

		/// <summary>
		/// Set only for mouse and pen, on the frame the drag action goes down; touches carry their
		/// own start data.
		/// </summary>
		private		double					pointerStartTime;
		private		Vector2					pointerStartDragPosition;
		
		/// <summary>
		/// Kept on frames with no available pointer, so click callbacks still receive the last
		/// valid position.
		/// </summary>
		private		Vector2					lastKnownPointerPosition;
	
	
		[Serializable]
		public struct NavigationScheme
		{
			public 	string					name;

			public 	string					confirm;
			public 	string					cancel;

			public bool isAxisNavigation => navigationType == NavigationType.Axis;
			public bool isButtonNavigation => navigationType == NavigationType.Buttons;


			public NavigationType navigationType;
			[ShowIfEnum("navigationType", "Axis")] public	string navigateAxis;
			[ShowIfEnum("navigationType", "Buttons")] public	string navigateLeft;
			[ShowIfEnum("navigationType", "Buttons")] public	string navigateRight;
			[ShowIfEnum("navigationType", "Buttons")] public	string navigateUp;
			[ShowIfEnum("navigationType", "Buttons")] public	string navigateDown;


			public enum NavigationType
			{
				Axis,
				Buttons,
			}
		}


		/// <summary>
		/// Queues state changes from Input System callbacks and applies at most one per Update, so
		/// Down, Repeat and Up are each visible for one whole frame even when press and release
		/// arrive between two updates.
		/// </summary>
		private class ActionWatcher
		{
			public	InputAction				action					{ get; private set; }
			public	float					repeatDelay             { get; private set; }
			public	float					repeatPeriod            { get; private set; }
			
			public  enum ActionState
			{
				Off,
				Down,
				On,
				Repeat,
				Up
			}
			
			/// <summary>
			/// Input System timestamp taken from the performed callback.
			/// </summary>
			public	double					startTime               { get; private set; }
			
			/// <summary>
			/// Seconds since the repeat delay ended, so it is negative during the delay; it is
			/// updated only while the action is on and keeps its last value after release.
			/// </summary>
			public	double					lifeTime                { get; private set; }
			
			/// <summary>
			/// Number of Repeat states already queued for the current press.
			/// </summary>
			public	int						queuedRepeats           { get; private set; }
			
			public	ActionState				actionState				{ get; private set; }
			
			public	bool					isDown					=> actionState == ActionState.Down;
			public 	bool					isOn					=> actionState == ActionState.Down || actionState == ActionState.Repeat || actionState == ActionState.On;
			public	bool					isRepeating				=> actionState == ActionState.Repeat || actionState == ActionState.Down;
			public	bool					isUp					=> actionState == ActionState.Up;



			/// <summary>
			/// FIFO queue: the head becomes actionState on the next Update.
			/// </summary>
			private List<ActionState>		pendingStates			= new List<ActionState>();


			public ActionWatcher(InputAction action, float repeatDelay, float repeatRate)
			{
				this.action = action;
				this.repeatDelay = repeatDelay;
				// Stored as seconds between repeats.
				this.repeatPeriod = 1f / repeatRate;
				
				action.performed += OnPerformed;
				action.canceled += OnCanceled;
			}

			public void Destroy()
			{
				action.performed -= OnPerformed;
				action.canceled -= OnCanceled;
			}
			
			
			private void OnPerformed(InputAction.CallbackContext context)
			{
				// Performed/Started can come in multiple events, ignore the 2nd and 3rd ones, also
				// when they arrive before the Down they follow has been applied
				ActionState lastState = pendingStates.Count > 0 ? pendingStates[pendingStates.Count - 1] : actionState;
				if (lastState == ActionState.Down || lastState == ActionState.Repeat || lastState == ActionState.On) return;
								
				// A press that arrives while an Up is still queued is accepted, so a quick release
				// and re-press yields Down after the Up instead of being dropped.
				pendingStates.Add(ActionState.Down);
				
				// Resetting the repeat bookkeeping here makes repeats count from this press.
				startTime = context.time;
				lifeTime = 0;
				queuedRepeats = 0;
			}
			
			private void OnCanceled(InputAction.CallbackContext context)
			{
				pendingStates.Add(ActionState.Up);
			}


			/// <summary>
			/// Called once per frame by UpdateActionProcessor. Trace with a 0.35 s delay and a 0.1
			/// s period: the Down frame queues On, and On holds until 0.45 s after the press. At
			/// that point repeatCount reaches 1 and a Repeat is queued, and the frame after that
			/// Repeat queues On again. An Up from OnCanceled is applied, then Off is queued for the
			/// next frame when no new Down waits behind it.
			/// </summary>
			public void Update()
			{
				if (pendingStates.Count > 0)
				{
					actionState = pendingStates[0];
					pendingStates.RemoveAt(0);
				}

				if (isOn)
				{
					lifeTime = Time.realtimeSinceStartup - (startTime + repeatDelay);
					// Floor of the time past the delay divided by the period, clamped at 0; e.g.
					// 0.28 s past the delay with a 0.1 s period gives 2, which queues two Repeats
					// that play out over two frames.
					int repeatCount = (int)Mathf.Max(Mathf.Floor((float)(lifeTime / repeatPeriod)), 0f);

					if (repeatCount > queuedRepeats)
					{
						for (int i = queuedRepeats; i < repeatCount; i++)
						{
							pendingStates.Add(ActionState.Repeat);
						}

						queuedRepeats = repeatCount;
					}
					else if (pendingStates.Count == 0 && actionState != ActionState.On)
					{
						// Only queued when nothing else is pending, so On never jumps ahead of a
						// queued Repeat or Up.
						pendingStates.Add(ActionState.On);
					}
				}
				else if (actionState == ActionState.Up && pendingStates.Count == 0)
				{
					// Up lasts one frame; Off follows on the next Update unless a new press is
					// already queued.
					pendingStates.Add(ActionState.Off);
				}
			}
		}

		
		
		/// <summary>
		/// Payload for onFlick: the direction, pixel length and start point of the final straight
		/// stroke.
		/// </summary>
		public class Flick
		{
			public		Vector2					normalizedDir;
			public		float					magnitude;
			public		Vector2					startPosition;
		}

		/// <summary>
		/// Common snapshot for mouse, pen and touch, built fresh by GetPointerData on every read;
		/// mouse and pen use id -1.
		/// </summary>
		public class GenericPointer
		{
			public		int						id;
			public bool isFirstFrame => phase == TouchPhase.Began;
			public 		Vector2					screenPosition;
			public		Vector2					startScreenPosition;
			public		Vector2					delta;
			public		bool					isClick;
			public		bool					isRightClick;
			public 		bool					isDragging;
			public 		bool					isLastFrame				=> phase == TouchPhase.Ended;
			public 		bool					hasMoved				=> screenPosition != startScreenPosition;
			public 		double					lifetime;
			public 		TouchPhase				phase;
		}
		

		/// <summary>
		/// Per-pointer flick state kept across frames in trackers, keyed by pointer id.
		/// </summary>
		private class PointerTracker
		{
			public 		int						id;
			/// <summary>
			/// Cleared at the start of each UpdateTrackers pass; trackers still false afterwards
			/// are dropped.
			/// </summary>
			public 		bool					touchedThisFrame;
			public 		double					startFlickTime;
			/// <summary>
			/// Zero until the first nonzero move, then the direction that a reversal is measured
			/// against.
			/// </summary>
			public 		Vector2					dragDir					= Vector2.zero;
			public 		Vector2					startFlickPosition		= Vector2.zero;
		}

		private Dictionary<int, PointerTracker> trackers = new Dictionary<int, PointerTracker>();



		public	PlayerInput				playerInput			{ get; private set; }




		void Awake()
		{
			// Only the first instance survives. A duplicate never reaches Update, so its watchers
			// stay null and its OnDestroy skips the shutdown that would disable touch support for
			// the surviving instance.
			if (I != null)
			{
				Destroy(gameObject);
				return;
			}

			I = this;
			DontDestroyOnLoad(gameObject);
			
			playerInput = GetComponent<PlayerInput>();
		}
		
		void Update()
		{
			// StartActionProcessor must run first, because StartTouchProcessor adds the drag
			// watcher to the dictionary it creates.
			if (firstFrame)
			{
				firstFrame = false;
				
				StartActionProcessor();
				StartTouchProcessor();
			}
			
			// Watchers advance before touch processing, so IsActionDown and IsActionUp on the drag
			// action reflect this frame.
			UpdateActionProcessor();
			UpdateTouchProcessor();
		}

		void OnDestroy()
		{
			// Null when the processors never started, as for a destroyed duplicate.
			if (watchers == null) return;
			
			// Touch is stopped first, since StopProcessingAction still needs the dictionary that
			// StopActionProcessor sets to null.
			StopTouchProcessor();
			StopActionProcessor();
		}
		
		
		
		
		public void AddDisableRequest()
		{
			disableRequests				+= 1;
		}

		public void RemoveDisableRequest()
		{
			// Clamped so that an extra remove cannot push the counter below zero and cancel out a
			// later request.
			disableRequests				= Mathf.Max(disableRequests - 1, 0);
		}
		
		/// <summary>
		/// Enables the action on every lookup, so polling an action by name is enough to make it
		/// report input.
		/// </summary>
		public InputAction GetAction(string actionName)
		{
			playerInput.actions[actionName].Enable();
			return playerInput.actions[actionName];
		}

		public bool IsActionTriggered(string actionName)
		{
			return GetAction(actionName).triggered;
		}

		public Vector2 GetActionVector(string actionName)
		{
			return GetAction(actionName).ReadValue<Vector2>();
		}

		public float GetActionFloat(string actionName)
		{
			return GetAction(actionName).ReadValue<float>();
		}


		public NavigationScheme GetNavigation(string schemeName = "Default")
		{
			try
			{
				// Single throws when no scheme, or more than one, has that name; both cases land
				// in the catch and return a default scheme.
				return navigationSchemes.Single(ns => ns.name == schemeName);
			}
			catch
			{
				Debug.LogError($"GalnefenInput: No Navigation Scheme named '{schemeName}'");
				return new NavigationScheme();
			}
		}

		/// <summary>
		/// True on the press frame of confirm or of any direction; cancel is not included.
		/// </summary>
		public bool IsIntentButtonDown(string schemeName = "Default", int playerIndex = 0)
		{
			if (isDisabled) return false;
			
			return IsConfirmButtonDown(schemeName, playerIndex)
				|| IsLeftButtonDown(schemeName, playerIndex)
				|| IsRightButtonDown(schemeName, playerIndex)
				|| IsUpButtonDown(schemeName, playerIndex)
				|| IsDownButtonDown(schemeName, playerIndex);
		}

		public bool IsConfirmButtonDown(string schemeName = "Default", int playerIndex = 0)
		{
			if (isDisabled) return false;
			
			NavigationScheme navScheme = GetNavigation(schemeName);

			if (string.IsNullOrEmpty(navScheme.confirm)) return false;
			
			return IsActionDown(navScheme.confirm);
		}

		public bool IsCancelButtonDown(string schemeName = "Default", int playerIndex = 0)
		{
			if (isDisabled) return false;
			
			NavigationScheme navScheme = GetNavigation(schemeName);
			
			if (string.IsNullOrEmpty(navScheme.cancel)) return false;
			
			return IsActionDown(navScheme.cancel);
		}

		public bool IsLeftButtonDown(string schemeName = "Default", int playerIndex = 0)
		{
			if (isDisabled) return false;

			NavigationScheme navScheme = GetNavigation(schemeName);
			
			// Axis schemes use the press frame of the shared axis action plus the sign of its
			// current vector; a diagonal such as (-0.7, 0.7) makes both left and up true on that
			// frame.
			if (navScheme.isAxisNavigation)
			{
				return !string.IsNullOrEmpty(navScheme.navigateAxis) && IsActionDown(navScheme.navigateAxis) && GetActionVector(navScheme.navigateAxis).x < 0;
			}
			else
			{
				return !string.IsNullOrEmpty(navScheme.navigateLeft) && IsActionDown(navScheme.navigateLeft);
			}
		}

		public bool IsRightButtonDown(string schemeName = "Default", int playerIndex = 0)
		{
			if (isDisabled) return false;
			
			NavigationScheme navScheme = GetNavigation(schemeName);
			
			if (navScheme.isAxisNavigation)
			{
				return !string.IsNullOrEmpty(navScheme.navigateAxis) && IsActionDown(navScheme.navigateAxis) && GetActionVector(navScheme.navigateAxis).x > 0;
			}
			else
			{
				return !string.IsNullOrEmpty(navScheme.navigateRight) && IsActionDown(navScheme.navigateRight);
			}
		}

		public bool IsUpButtonDown(string schemeName = "Default", int playerIndex = 0)
		{
			if (isDisabled) return false;
			
			NavigationScheme navScheme = GetNavigation(schemeName);
			
			if (navScheme.isAxisNavigation)
			{
				return !string.IsNullOrEmpty(navScheme.navigateAxis) && IsActionDown(navScheme.navigateAxis) && GetActionVector(navScheme.navigateAxis).y > 0;
			}
			else
			{
				return !string.IsNullOrEmpty(navScheme.navigateUp) && IsActionDown(navScheme.navigateUp);
			}
		}

		public bool IsDownButtonDown(string schemeName = "Default", int playerIndex = 0)
		{
			if (isDisabled) return false;
			
			NavigationScheme navScheme = GetNavigation(schemeName);
			
			if (navScheme.isAxisNavigation)
			{
				return !string.IsNullOrEmpty(navScheme.navigateAxis) && IsActionDown(navScheme.navigateAxis) && GetActionVector(navScheme.navigateAxis).y < 0;
			}
			else
			{
				return !string.IsNullOrEmpty(navScheme.navigateDown) && IsActionDown(navScheme.navigateDown);
			}
		}

		// repeated means held outside of the repeat delay
		public bool IsLeftButtonRepeating(string schemeName = "Default", int playerIndex = 0)
		{
			if (isDisabled) return false;
			
			NavigationScheme navScheme = GetNavigation(schemeName);
			
			if (navScheme.isAxisNavigation)
			{
				// IsActionRepeating is also true on the press frame, so a caller polling this gets
				// one step on the press and then one step per Repeat frame.
				return !string.IsNullOrEmpty(navScheme.navigateAxis) && IsActionRepeating(navScheme.navigateAxis) && GetActionVector(navScheme.navigateAxis).x < 0;
			}
			else
			{
				return !string.IsNullOrEmpty(navScheme.navigateLeft) && IsActionRepeating(navScheme.navigateLeft);
			}
		}

		public bool IsRightButtonRepeating(string schemeName = "Default", int playerIndex = 0)
		{
			if (isDisabled) return false;
			
			NavigationScheme navScheme = GetNavigation(schemeName);
			
			if (navScheme.isAxisNavigation)
			{
				return !string.IsNullOrEmpty(navScheme.navigateAxis) && IsActionRepeating(navScheme.navigateAxis) && GetActionVector(navScheme.navigateAxis).x > 0;
			}
			else
			{
				return !string.IsNullOrEmpty(navScheme.navigateRight) && IsActionRepeating(navScheme.navigateRight);
			}
		}

		public bool IsUpButtonRepeating(string schemeName = "Default", int playerIndex = 0)
		{
			if (isDisabled) return false;
			
			NavigationScheme navScheme = GetNavigation(schemeName);
			
			if (navScheme.isAxisNavigation)
			{
				return !string.IsNullOrEmpty(navScheme.navigateAxis) && IsActionRepeating(navScheme.navigateAxis) && GetActionVector(navScheme.navigateAxis).y > 0;
			}
			else
			{
				return !string.IsNullOrEmpty(navScheme.navigateUp) && IsActionRepeating(navScheme.navigateUp);
			}
		}

		public bool IsDownButtonRepeating(string schemeName = "Default", int playerIndex = 0)
		{
			if (isDisabled) return false;
			
			NavigationScheme navScheme = GetNavigation(schemeName);
			
			if (navScheme.isAxisNavigation)
			{
				return !string.IsNullOrEmpty(navScheme.navigateAxis) && IsActionRepeating(navScheme.navigateAxis) && GetActionVector(navScheme.navigateAxis).y < 0;
			}
			else
			{
				return !string.IsNullOrEmpty(navScheme.navigateDown) && IsActionRepeating(navScheme.navigateDown);
			}
		}
		
		
		/// <summary>
		/// Registers a watcher for every action named by every scheme; empty names are skipped, and
		/// an action shared between schemes gets one watcher.
		/// </summary>
		private void StartActionProcessor()
		{
			watchers = new Dictionary<InputAction, ActionWatcher>();
			
			foreach (NavigationScheme navScheme in navigationSchemes)
			{
				StartProcessing(navScheme.confirm, navScheme.name);
				StartProcessing(navScheme.cancel, navScheme.name);
				
				if (navScheme.isAxisNavigation)
				{
					StartProcessing(navScheme.navigateAxis, navScheme.name);
				}
				else
				{
					StartProcessing(navScheme.navigateLeft, navScheme.name);
					StartProcessing(navScheme.navigateRight, navScheme.name);
					StartProcessing(navScheme.navigateUp, navScheme.name);
					StartProcessing(navScheme.navigateDown, navScheme.name);
				}
			}

			void StartProcessing(string actionId, string navSchemeName)
			{
				if (string.IsNullOrEmpty (actionId)) return;

				InputAction action = playerInput.actions[actionId];
				if (action == null)
				{
					Debug.LogError($"GalnefenInput: No action named '{actionId}' from navigation scheme '{navSchemeName}' to process.");
				}
				
				StartProcessingAction(action);
			}
		}
		
		private void StopActionProcessor()
		{
			foreach (ActionWatcher watcher in watchers.Values)
			{
				watcher.Destroy();
			}
			watchers = null;
		}

		private void UpdateActionProcessor()
		{
			foreach (ActionWatcher watcher in watchers.Values)
			{
				watcher.Update();
			}
		}
		
		/// <summary>
		/// A value of -1 selects the class defaults. If the action is already watched, the existing
		/// watcher keeps its original timing.
		/// </summary>
		public void StartProcessingAction(InputAction action, float repeatDelay = -1, float repeatRate = -1)
		{
			if (repeatDelay == -1) repeatDelay = defaultRepeatDelay;
			if (repeatRate == -1) repeatRate = defaultRepeatRate;
			
			if (!watchers.ContainsKey(action))
			{
				watchers[action] = new ActionWatcher(action, repeatDelay, repeatRate);
			}
		}
		
		/// <summary>
		/// Unsubscribes the watcher's callbacks before dropping it; actions with no watcher are
		/// ignored.
		/// </summary>
		public void StopProcessingAction(InputAction action)
		{
			if (watchers.ContainsKey(action))
			{
				watchers[action].Destroy();
				watchers.Remove(action);
			}
		}
		
		/// More nuanced key state checking.
		/// <summary>
		/// IsActionDown() is true for the frame the key is initially
		/// pressed down.
		/// </summary>
		public bool IsActionDown(string actionName)
		{
			return IsActionDown(GetAction(actionName));
		}
		
		public bool IsActionDown(InputAction action)
		{
			if (!watchers.ContainsKey(action))
			{
				Debug.LogError("Checking if action is down, but we never started processing it!");
			}
			
			return watchers[action].isDown;
		}
		
		/// More nuanced key state checking.
		/// <summary>
		/// IsActionOn() is true for all frames that the action has been
		/// down, including the frame that the action was first pressed down.
		/// </summary>
		public bool IsActionOn(string actionName)
		{
			return IsActionOn(GetAction(actionName));
		}
		
		public bool IsActionOn(InputAction action)
		{
			if (!watchers.ContainsKey(action))
			{
				Debug.LogError("Checking if action is on, but we never started processing it!");
			}
			
			return watchers[action].isOn;
		}
		
		public bool IsActionRepeating(string actionName)
		{
			return IsActionRepeating(GetAction(actionName));
		}

		/// More nuanced key state checking.
		/// <summary>
		/// IsActionRepeating() is true for either the first frame that an
		/// action is down or for any repeat frames.
		/// </summary>
		public bool IsActionRepeating(InputAction action)
		{
			if (!watchers.ContainsKey(action))
			{
				Debug.LogError("Checking if action is repeating, but we never started processing it!");
			}
			
			return watchers[action].isRepeating;
		}
		
		/// More nuanced key state checking.
		/// <summary>
		/// IsActionUp() is true for the frame the key is initially
		/// released.
		/// </summary>
		public bool IsActionUp(string actionName)
		{
			return IsActionUp(GetAction(actionName));
		}
		
		public bool IsActionUp(InputAction action)
		{
			if (!watchers.ContainsKey(action))
			{
				Debug.LogError("Checking if action is up, but we never started processing it!");
			}
			
			return watchers[action].isUp;
		}
		
		public float GetActionLifetime(string actionName)
		{
			return GetActionLifetime(GetAction(actionName));
		}
		
		/// <summary>
		/// Returns the watcher's lifeTime, which counts from the end of the repeat delay. At
		/// default settings it is negative for the first 0.35 s of a press, and it holds its last
		/// value after release.
		/// </summary>
		public float GetActionLifetime(InputAction action)
		{
			if (!watchers.ContainsKey(action))
			{
				Debug.LogError("Trying to get action lifetime, but we never started processing it!");
			}
			
			return (float)(watchers[action].lifeTime);
		}
		

		
		public	bool			isDragging			=> IsActionOn(dragAction);
		public 	bool			hasActivePointer	=> currentPointer != null;

		/// <summary>
		/// Picks one pointer: the mouse when PlatformState reports mouse, otherwise the pen,
		/// otherwise the first active touch. Returns null when none applies or when the chosen
		/// pointer's start position is over a canvas.
		/// </summary>
		public	GenericPointer	currentPointer
		{
			get
			{
				if (PlatformState.isUsingMouse) return GetPointerData(Mouse.current);
				if (PlatformState.isUsingPen) return GetPointerData(Pen.current);
				if (UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches.Count > 0) return GetPointerData(UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches[0]);

				return null;
			}
		}
		
		/// <summary>
		/// The mouse or the pen, never both, followed by every active touch, leaving out any whose
		/// snapshot is null; a new list is built on each read.
		/// </summary>
		public List<GenericPointer> allPointers
		{
			get { 
				List<GenericPointer> pointers	= new List<GenericPointer>();

				// Get our mouse/pen data if we're using it
				if (PlatformState.isUsingMouse)
				{
					GenericPointer mousePointerData	= GetPointerData(Mouse.current);
					if (mousePointerData != null) pointers.Add(mousePointerData);
				}
				else if (PlatformState.isUsingPen)
				{
					GenericPointer penPointerData	= GetPointerData(Pen.current);
					if (penPointerData != null) pointers.Add(penPointerData);
				}

				// And then our touches
				foreach (UnityEngine.InputSystem.EnhancedTouch.Touch touch in UnityEngine.InputSystem.EnhancedTouch.Touch.activeTouches)
				{
					GenericPointer touchPointerData	= GetPointerData(touch);
					if (touchPointerData != null) pointers.Add(touchPointerData);
				}
				
				return pointers;
			}
		}

		public void StartTouchProcessor()
		{
			// EnhancedTouch must be enabled for Touch.activeTouches to report touches; the drag
			// watcher supplies the down and up frames used for mouse and pen phases.
			UnityEngine.InputSystem.EnhancedTouch.EnhancedTouchSupport.Enable();

			StartProcessingAction(GetAction(dragAction));
		}
		
		public void StopTouchProcessor()
		{
			UnityEngine.InputSystem.EnhancedTouch.EnhancedTouchSupport.Disable();
			
			StopProcessingAction(GetAction(dragAction));
		}

		public void UpdateTouchProcessor()
		{
			// Start data for mouse and pen is captured on the drag action's down frame, before
			// currentPointer is read below, so the Began snapshot already uses it.
			if (PlatformState.isUsingMouse && IsActionDown(dragAction))
			{
				pointerStartTime					= Time.realtimeSinceStartup;
				pointerStartDragPosition			= Mouse.current.position.ReadValue();
			}
			else if (PlatformState.isUsingPen && IsActionDown(dragAction))
			{
				pointerStartTime					= Time.realtimeSinceStartup;
				pointerStartDragPosition			= Pen.current.position.ReadValue();
			}

			GenericPointer currentPointer = this.currentPointer;
			if (currentPointer != null)
			{
				lastKnownPointerPosition			= currentPointer.screenPosition;
			}

			
			UpdateTrackers();
			
			
			// With the mouse, clicks are reported only while currentPointer is non-null, so a
			// click over a canvas is not reported; with touch or pen the condition passes
			// regardless.
			if (PlatformState.isUsingTouch || PlatformState.isUsingPen || currentPointer != null)
			{
				if (GetAction(clickAction).triggered) onClick?.Invoke(lastKnownPointerPosition);
				if (GetAction(rightClickAction).triggered) onRightClick?.Invoke(lastKnownPointerPosition);
			}
		}
		
		/// <summary>
		/// Flick detection, run once per frame. Each dragging pointer gets one tracker, and the
		/// flick start resets whenever the movement reverses. The flick check runs on the Ended
		/// frame, and trackers for pointers no longer reported are removed.
		/// </summary>
		private void UpdateTrackers()
		{
			// Mark each one as not touched
			foreach (PointerTracker tracker in trackers.Values)
			{
				tracker.touchedThisFrame			= false;
			}

			// Trackers collected here are removed at the end
			List<PointerTracker> removals           = new();
			
			// Let's find out what touches are still on the screen
			foreach (GenericPointer pointer in allPointers)
			{
				if (pointer.isDragging)
				{
					// A pointer first seen on its Ended frame only gets a tracker here, so it is
					// never checked for a flick.
					if (!trackers.ContainsKey(pointer.id))
					{
						// It's new
						PointerTracker newTracker			= new PointerTracker
						{
							id = pointer.id,
							startFlickPosition = pointer.startScreenPosition,
							startFlickTime = Time.realtimeSinceStartup,
							touchedThisFrame = true
						};

						trackers[pointer.id]				= newTracker;
					}
					else
					{
						// Mark touched and see if you have to strike your dir
						PointerTracker tracker				= trackers[pointer.id];
						tracker.touchedThisFrame			= true;
						
						if (tracker.dragDir == Vector2.zero && pointer.delta != Vector2.zero)
						{
							tracker.dragDir					= pointer.delta.normalized;
						}
						else if (tracker.dragDir != Vector2.zero && Vector2.Dot(pointer.delta, tracker.dragDir) < 0)
						{
							// A delta against the stored direction (negative dot product) restarts
							// the stroke at the current position, so the flick measures only the
							// movement after the last reversal; e.g. right 200 px then left 150 px
							// measures only the 150 px leg.
							tracker.dragDir					= Vector2.zero;
							tracker.startFlickPosition		= pointer.screenPosition;
							tracker.startFlickTime			= Time.realtimeSinceStartup;
						}
						
						if (pointer.phase == TouchPhase.Ended)
						{
							// Upgrade all ended one to removed
							removals.Add(tracker);
							
							
							
							if (DoesPassFlickThreshold(pointer, tracker))
							{
								// Measured from the possibly reset flick start, not from where the
								// pointer first went down.
								Vector2 directionVector				= (pointer.screenPosition - tracker.startFlickPosition);
								
								Flick flick							= new Flick
								{
									normalizedDir					= directionVector.normalized,
									magnitude						= Mathf.Abs(directionVector.magnitude),
									startPosition					= tracker.startFlickPosition,
								};
								
								onFlick?.Invoke(flick);
							}
						}
					}
				}
			}

			
			// All trackers that aren't pointers get removed
			foreach (PointerTracker tracker in trackers.Values)
			{
				// Catches pointers that vanished without an Ended frame, and pointers whose
				// snapshot became null.
				if (!tracker.touchedThisFrame)
				{
					removals.Add (tracker);
				}
			}
			
			
			// And perform the removal
			foreach (PointerTracker tracker in removals)
			{
				// Removal happens after the loops because a dictionary cannot change while it is
				// being enumerated.
				trackers.Remove(tracker.id);
			}
		}
		
		/// <summary>
		/// Distances are divided by the screen's longer side, so the thresholds are fractions of
		/// the screen, and longer strokes need proportionally higher speed. Example on 1920x1080: a
		/// 384 px stroke in 0.2 s gives magnitude 0.2 and speed 1.0. The required speed is 0.2 *
		/// 1.739 + 0.1 = 0.448, so it passes. The 0.02 minimum is about 38 px there.
		/// </summary>
		private bool DoesPassFlickThreshold(GenericPointer pointer, PointerTracker tracker)
		{
			if (pointer.screenPosition == tracker.startFlickPosition) return false;

			float longSideInPixels			= Mathf.Max(Screen.width, Screen.height);
			double elapsedTime				= Time.realtimeSinceStartup - tracker.startFlickTime;
			Vector2 normalizedChange		= (pointer.screenPosition - tracker.startFlickPosition) / longSideInPixels;
			
			float magnitude					= normalizedChange.magnitude;
			float speed						= magnitude / (float)elapsedTime;

			// Experimentally determined thresholds
			float minMagnitude				= 0.02f;
			float speedPerMagnitude			= 1.739f;
			float requiredSpeed				= (magnitude * speedPerMagnitude) + 0.1f;

			
			return magnitude >= minMagnitude && speed >= requiredSpeed;
		}
		
		/// <summary>
		/// Touches are filtered by where they started, so a touch that began on a canvas stays
		/// excluded even after it moves off.
		/// </summary>
		private GenericPointer GetPointerData(UnityEngine.InputSystem.EnhancedTouch.Touch touch)
		{
			if (IsOverlappingCanvas(touch.startScreenPosition)) return null;
			
			// isDragging includes the Ended frame so that UpdateTrackers can run its flick check
			// on release.
			return new GenericPointer
			{
				id = touch.touchId,
				screenPosition = touch.screenPosition,
				startScreenPosition = touch.startScreenPosition,
				lifetime = Time.realtimeSinceStartup - touch.startTime,
				delta = touch.delta,
				phase = touch.phase,
				isClick = touch.isTap,
				isRightClick = false,
				isDragging = touch.isInProgress || touch.phase == TouchPhase.Ended,
			};
		}
		
		/// <summary>
		/// Builds a touch-like snapshot for mouse or pen from the drag action's watcher state.
		/// </summary>
		private GenericPointer GetPointerData(Pointer pointer)
		{
			GenericPointer pointerData			= new GenericPointer {id = -1};
			
			
			
			pointerData.screenPosition			= pointer.position.ReadValue();
			pointerData.delta					= pointer.delta.ReadValue();

			// Order matters: Began and Ended come from the drag action's press and release frames,
			// and a pointer at rest is Stationary whether or not the button is held. Only a moving
			// pointer without the drag held is None.
			if (IsActionDown(dragAction)) pointerData.phase = TouchPhase.Began;
			else if (IsActionUp(dragAction)) pointerData.phase = TouchPhase.Ended;
			else if (pointerData.delta == Vector2.zero) pointerData.phase = TouchPhase.Stationary;
			else if (!isDragging) pointerData.phase = TouchPhase.None;
			else pointerData.phase = TouchPhase.Moved;
			
			
			// The Ended frame counts as dragging so the flick check sees it, matching the touch
			// snapshot.
			pointerData.isDragging				= isDragging || pointerData.phase == TouchPhase.Ended;
			if (pointerData.isDragging)
			{
				pointerData.lifetime			= Time.realtimeSinceStartup - pointerStartTime;
				pointerData.startScreenPosition	= pointerStartDragPosition;
			}
			else
			{
				pointerData.lifetime			= 0;
				pointerData.startScreenPosition	= pointerData.screenPosition ;
			}
			
			
			pointerData.isClick					= GetAction(clickAction).triggered;
			pointerData.isRightClick			= GetAction(rightClickAction).triggered;


			// While dragging, the canvas check uses the drag start position; otherwise it uses the
			// current position.
			if (IsOverlappingCanvas(pointerData.startScreenPosition)) return null;
			
			return pointerData;
		}
		
		
		
		
		/// <summary>
		/// Uses Camera.main when no camera is given.
		/// </summary>
		public static Vector3 ScreenPos(Vector3 pos, Camera cam = null)
		{
			if (cam == null) cam = Camera.main;

			return cam.WorldToScreenPoint (pos);
		}

		public static Vector3 WorldPos(Vector3 pos, Camera cam = null)
		{
			if (cam == null) cam = Camera.main;
			
			// Adding forward sets z to 1, which ScreenToWorldPoint reads as one unit in front of
			// the camera when pos.z is 0.
			return cam.ScreenToWorldPoint (pos + Vector3.forward);
		}

		public static Vector3 WorldScale(Vector3 pos, Camera cam = null)
		{
			if (cam == null) cam = Camera.main;
			
			// Subtracts the world point of the screen origin at the same depth, turning a
			// screen-space size into a world-space offset; e.g. (100, 0, 0) gives the world vector
			// spanned by 100 pixels at one unit of depth.
			return WorldPos(pos, cam) - cam.ScreenToWorldPoint(Vector3.forward);
		}

		/// <summary>
		/// Projects a screen point onto any world plane by intersecting the camera ray through that
		/// point with the plane.
		/// </summary>
		public static Vector3 WorldPos(Vector3 pos, Vector3 planeNormal, Vector3 planeOrigin, Camera cam = null)
		{
			if (cam == null) cam = Camera.main;

			Ray ray			= cam.ScreenPointToRay(pos);
			Plane plane		= new Plane(planeNormal, planeOrigin);

			plane.Raycast(ray, out float enter);
			
			return ray.GetPoint(enter);
		}

		/// <summary>
		/// Every pointer snapshot passes its position through this check to skip input that lands
		/// on UI.
		/// </summary>
		public static bool IsOverlappingCanvas(Vector3 pos)
		{
			return GalnefenCanvas.RaycastScreenPos (pos);
		}

		public static bool IsOnScreen(Vector3 pos)
		{
			// Bounds are inclusive, so a point exactly at Screen.width or Screen.height counts as
			// on screen.
			if (pos.x < 0 || pos.y < 0) return false;
			if (pos.x > Screen.width || pos.y > Screen.height) return false;
		
			return true;
		}
	}
}

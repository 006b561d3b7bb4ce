/*
 * Moves a keyboard or gamepad selection through the toggles of one group and passes focus between
 * groups. Focus is tracked per navScheme in static tables, so every instance with the same scheme
 * shares one focused group, one minimum priority and one priority-keyed table of pending groups.
 * Each frame, the focused group reads the input object and changes selectedIndex. In Horizontal
 * and Vertical mode it steps through sortedToggles, which is sorted by screen position; in Grid
 * mode it follows gridMap neighbours. It hands focus to another group at an edge, through explicit
 * toggle navigation or on a cross-axis press. An unfocused group only takes focus through
 * autoFocus, or on an intent press while it is the top pending group and nothing else in its
 * scheme is focused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Galnefen
{
	public class ToggleButtonGroup : ToggleGroup
	{
		/// <summary>
		/// Key into the static focus, priority and pending tables; groups with different schemes
		/// keep separate focus at the same time.
		/// </summary>
		public string navScheme = "Default";
		/// <summary>
		/// Horizontal and Vertical step through sortedToggles by index; Grid moves through the
		/// nearest-neighbour links in gridMap.
		/// </summary>
		public enum Axis
		{
			Horizontal,
			Vertical,
			Grid
		}
        [Header("Input")]
		public Axis axis;
		/// <summary>
		/// When set, stepping past either end of sortedToggles lands on the other end, unless a
		/// neighbour group in groupNavigation takes the input first.
		/// </summary>
		public bool wrapSelection = true;
		/// <summary>
		/// Target groups per direction; a null field means input in that direction never leaves
		/// this group.
		/// </summary>
		public ToggleButtonGroupNavigation groupNavigation;

		/// <summary>
		/// Only gates the cancel press; confirm and code calls can still release focus.
		/// </summary>
		public bool canManuallyLoseFocus = true;
		public bool onConfirmLoseFocus = true;
		public bool onLoseFocusTurnOffAll = true;
		public bool onLoseFocusResetIndex = true;
		
		public System.Action onGainFocus;
		public System.Action onLoseFocus;
		 
		public System.Action onChangeToggle; 
		public System.Action onConfirm; 
		public System.Action onCancel;
		
		/// <summary>
		/// Focus sets this back to true, so the press that handed focus to this group is not read
		/// again by it on the same frame.
		/// </summary>
		private bool firstFrame = true;
		
		public enum ToggleBehavior
		{
			ToggleOnConfirm, ToggleOnSelect
		}
		
        [Header("Behavior")]
        [Tooltip("ToggleOnConfirm: Toggles change state when they are clicked.\nToggleOnSelect: Toggles change state when they are navigated to.")]
		public ToggleBehavior toggleBehavior = ToggleBehavior.ToggleOnConfirm;

		public bool onGainFocusTurnOffAll;
		/// <summary>
		/// Fires at most once per enable, because OnEnable clears hasAutoFocused.
		/// </summary>
		public bool autoFocus = false;

		private bool hasStarted = false;
		private bool hasAutoFocused = false;

		/// <summary>
		/// Nearest neighbour of one toggle in each direction; index matches the toggle's position
		/// in sortedToggles.
		/// </summary>
		public class NavigationMap
		{
			public int index;
            
			/// <summary>
			/// An index of -1 means no neighbour in that direction. dist is the distance along the
			/// direction and delta is the offset across it.
			/// </summary>
			public class DirData
			{
				public int index = -1;
				public float dist = float.MaxValue;
				public float delta = float.MaxValue;

				public void Clear()
				{
					index = -1;
					dist = float.MaxValue;
					delta = float.MaxValue;
				}

				/// <summary>
				/// Smaller perpendicular offset wins first, and distance only breaks ties. For
				/// example, a candidate with delta 0 and dist 300 beats one with delta 40 and dist
				/// 50, so a button in the same row is preferred.
				/// </summary>
				public bool IsCloser(float dist, float delta)
				{
					if (delta < this.delta && !Mathf.Approximately(delta, this.delta)) return true;
					// Offsets that differ only by float noise count as equal, so the distance
					// decides between them.
					if (!Mathf.Approximately(delta, this.delta))
						return false;
					
					if(dist < this.dist) return true;
					return false;
				}
			}

			public DirData left = new DirData();
			public DirData right = new DirData();
			public DirData up = new DirData();
			public DirData down = new DirData();
		}

		/// <summary>
		/// One entry per sortedToggles entry, rebuilt by BuildGridMap. HandleGridInput logs an
		/// error when the two counts differ.
		/// </summary>
		public List<NavigationMap> gridMap = new List<NavigationMap>();

		/// <summary>
		/// Created on first use. ClearFocusedGroup stores null rather than removing the key, and
		/// GetFocusedGroup returns null either way.
		/// </summary>
		private static Dictionary<string, ToggleButtonGroup> focusedGroup { get; set; }
		private static Dictionary<string, int> minimumFocusPriority { get; set; }
		/// <summary>
		/// Scheme to priority to group, so each priority holds one group per scheme.
		/// </summary>
		private static Dictionary<string, Dictionary<int, ToggleButtonGroup>> pendingFocusGroups { get; set; }
		
		public int selectedIndex { get; private set; } = 0;
		public bool isFocused => GetFocusedGroup(navScheme) == this;
		public List<Toggle> sortedToggles { get; private set; }
		/// <summary>
		/// Indexes sortedToggles, so the list must be built before a focused group reads this. It
		/// returns null while unfocused, and BuildSortedToggleList relies on that to leave
		/// selectedIndex alone.
		/// </summary>
		public Toggle selectedToggle => isFocused ? sortedToggles[selectedIndex] : null;
		/// <summary>
		/// False both when the list is not built yet and when no toggle is active and selectable.
		/// </summary>
		public bool anyOptionsAvailable => sortedToggles?.Any(IsValidToggle) == true;

		protected override void Awake()
		{
			base.Awake();
			sortedToggles = null;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			hasAutoFocused = false;
			// Clearing the list makes the next Focus rebuild it from current positions; resetting
			// hasAutoFocused lets autoFocus fire again after re-enabling.
			sortedToggles = null;
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// OnDisable also runs outside play mode, and this check keeps the static focus tables
			// untouched there.
			if (Application.isPlaying)
			{
				LoseFocus();
			}
		}
		
		void Update()
		{
			// Required to prevent grabbing inputs on the first frame of being updated
			if (firstFrame)
			{
				firstFrame = false;
				return;
			}

            if (!isFocused)
            {
	            if (autoFocus && !hasAutoFocused)
	            {
		            Focus();
		            hasAutoFocused = true;
		            return;
	            }
	            // Only the highest-priority pending group at or above the minimum priority
	            // qualifies, and only when no group in the scheme is focused.
	            if (GetPendingFocusGroup(navScheme) == this && !IsAnythingFocused(navScheme) && 
	                GalnefenInput.I.IsIntentButtonDown(navScheme))
	            {
		            Focus();
	            }
	            
				return;
			}

			bool handledByNavigation = false;
			// With explicit navigation the toggle's own links are followed. A target whose group
			// has no usable toggle is skipped by following that target's link in the same
			// direction.
			if (selectedToggle.navigation.mode == Navigation.Mode.Explicit)
			{
				// Handle special navigation through toggle button group
				Selectable nextSelectable = GetNavigationSelectableFromInput(selectedToggle);
				
				// Check sub toggles as well, recursively
				while (nextSelectable != null)
				{
					if (nextSelectable is Toggle nextToggle)
					{
						if (nextToggle.group is ToggleButtonGroup nextGroup)
						{
							// Building the list first lets a group that was never focused report
							// its options.
							if(nextGroup.anyOptionsAvailable == false) nextGroup.BuildSortedToggleList();
							if (nextGroup.anyOptionsAvailable)
							{
								LoseFocus();
								nextGroup.Focus(nextToggle);
								handledByNavigation = true;
								break;
							}
							else
							{
								nextSelectable = GetNavigationSelectableFromInput(nextToggle);
							}
						}
						else
						{
							// A target outside any ToggleButtonGroup ends the chain, and the axis
							// handling below runs instead.
							break;
						}
					}
					else
					{
						UnityEngine.Debug.LogError("Navigation target on " + selectedToggle.name + " is not a Toggle!", selectedToggle);
						break;
					}
				}
			}

			if (!handledByNavigation)
			{
				// Set when a cross-axis press has already handed focus to another group, so repeat
				// signals along the axis are ignored for this frame.
				bool navUsed = false;

				if (axis == Axis.Grid)
				{
					HandleGridInput();
				}
				else if (axis == Axis.Horizontal || axis == Axis.Vertical)
				{
					bool selectNext = false;
					bool selectNextRepeating = false;
					bool selectPrev = false;
					bool selectPrevRepeating = false;

					if (axis == Axis.Horizontal)
					{
						// In a row, right and left step through the toggles, while up and down
						// hand focus to the neighbour group.
						selectNext = GalnefenInput.I.IsRightButtonDown(navScheme);
						selectNextRepeating = GalnefenInput.I.IsRightButtonRepeating(navScheme);
						
						selectPrev = GalnefenInput.I.IsLeftButtonDown(navScheme);
						selectPrevRepeating = GalnefenInput.I.IsLeftButtonRepeating(navScheme);
						
						if ((GalnefenInput.I.IsUpButtonDown(navScheme) || 
						    GalnefenInput.I.IsUpButtonRepeating(navScheme)) && groupNavigation.selectOnUp != null)
						{
							NavigateToGroup(groupNavigation.selectOnUp);
							navUsed = true;
						}
						else if((GalnefenInput.I.IsDownButtonDown(navScheme) || 
						        GalnefenInput.I.IsDownButtonRepeating(navScheme)) && groupNavigation.selectOnDown != null)
						{
							NavigateToGroup(groupNavigation.selectOnDown);
							navUsed = true;
						}
					}
					else
					{
						// In a column the roles swap: down and up step, left and right hand off.
						selectNext = GalnefenInput.I.IsDownButtonDown(navScheme);
						selectNextRepeating = GalnefenInput.I.IsDownButtonRepeating(navScheme);
						
						selectPrev = GalnefenInput.I.IsUpButtonDown(navScheme);
						selectPrevRepeating = GalnefenInput.I.IsUpButtonRepeating(navScheme);
						
						if ((GalnefenInput.I.IsLeftButtonDown(navScheme) || 
						    GalnefenInput.I.IsLeftButtonRepeating(navScheme)) && groupNavigation.selectOnLeft != null)
						{
							NavigateToGroup(groupNavigation.selectOnLeft);
							navUsed = true;
						}
						else if((GalnefenInput.I.IsRightButtonDown(navScheme) || 
						        GalnefenInput.I.IsRightButtonRepeating(navScheme)) && groupNavigation.selectOnRight != null)
						{
							NavigateToGroup(groupNavigation.selectOnRight);
							navUsed = true;
						}
					}

					if (selectNext || (selectNextRepeating && !navUsed))
					{
						// selectNext is passed as allowWrap, so only a fresh press wraps. With
						// four toggles and wrapping on, a held right stays at index 3, while a new
						// press goes to 0.
						int newIndex = GetNextToggleIndex(1, selectNext);
                    
						// See if we are trying to select a toggle that is out bounds
						// If so, go through group navigation instead
						if (!HandleGroupNavigationInput(1) && newIndex != selectedIndex)
							SelectToggle(newIndex);
					}
					else if (selectPrev || (selectPrevRepeating && !navUsed))
					{
						int newIndex = GetNextToggleIndex(-1, selectPrev);
                    
						// See if we are trying to select a toggle that is out bounds
						// If so, go through group navigation instead
						if (!HandleGroupNavigationInput(-1) && newIndex != selectedIndex)
							SelectToggle(newIndex);
					}
				}
			}

			if (GalnefenInput.I.IsConfirmButtonDown(navScheme))
			{
				// Confirm
				if (toggleBehavior == ToggleBehavior.ToggleOnConfirm)
				{
					// A toggle selectable only through allowSelectWhenNonInteractable can be
					// confirmed but is not switched on.
					if (selectedToggle.interactable)
					{
						selectedToggle.isOn = true;
					}
				}

				// Fires whether or not the toggle was switched on, and before focus is released.
				onConfirm?.Invoke();

				if (onConfirmLoseFocus)
				{
					LoseFocus();
				}
			}
			else if (canManuallyLoseFocus && GalnefenInput.I.IsCancelButtonDown(navScheme))
			{
				// Cancel
				LoseFocus();
				// Runs after LoseFocus, so handlers already see isFocused as false.
				onCancel?.Invoke();
			}
		}

		/// <summary>
		/// Checks the navigation selectables (if any) that would handle a given navigation input for a given toggle.
		/// </summary>
		private Selectable GetNavigationSelectableFromInput(Toggle toggle)
		{
			// When several directions are held, the first in this order wins: right, left, up,
			// down.
			if(GalnefenInput.I.IsRightButtonRepeating(navScheme)) return toggle.navigation.selectOnRight;
			if(GalnefenInput.I.IsLeftButtonRepeating(navScheme)) return toggle.navigation.selectOnLeft;
			if(GalnefenInput.I.IsUpButtonRepeating(navScheme)) return toggle.navigation.selectOnUp;
			if(GalnefenInput.I.IsDownButtonRepeating(navScheme)) return toggle.navigation.selectOnDown;
			return null;
		}

		/// <summary>
		/// Builds a list of toggles sorted based on their on screen positions.
		/// Since this requires sorting, it should only be called if the relative positions of the toggles are changed during runtime.
		/// </summary>
		/// <param name="forceRebuildOnTransform">If you are toggling off/on multiple toggles in the same frame as you call this function,
		/// LayoutGroups will not have correctly calculated their positions. Provide a transform back up the hierarchy tree that you are modifying to force the layout to rebuild correctly.</param>
		public void BuildSortedToggleList(RectTransform forceRebuildOnTransform = null)
		{
			if (firstFrame && forceRebuildOnTransform == null)
			{
				UnityEngine.Debug.LogWarning("ToggleButtonGroup: Trying to build toggle list on " + name +" before the first frame! This is dangerous.", this);
			}
			// Force a layout rebuild if requested
			if (forceRebuildOnTransform)
			{
				// Brings positions up to date so the sort below uses this frame's layout.
				UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(forceRebuildOnTransform); 
			}
			
			// Captured before the list is replaced so the same toggle stays selected after
			// reordering.
			Toggle oldSelection = selectedToggle;
            
			// Reorder toggles
			sortedToggles = new List<Toggle>(m_Toggles);
			switch (axis)
			{
				case Axis.Horizontal:
					// Horizontal sorts left to right by world x; Vertical and Grid sort top to
					// bottom by descending world y.
					sortedToggles.Sort((Toggle a, Toggle b) => 
						a.transform.position.x.CompareTo(b.transform.position.x));
					break;
				case Axis.Vertical:
					sortedToggles.Sort((Toggle a, Toggle b) => 
						b.transform.position.y.CompareTo(a.transform.position.y));
					break;
				case Axis.Grid:
					sortedToggles.Sort((Toggle a, Toggle b) => 
						b.transform.position.y.CompareTo(a.transform.position.y));
					// In Grid mode the sort only fixes index numbering; movement uses the
					// neighbours that BuildGridMap finds.
					BuildGridMap();
					break;
				default:
					break;
			}
            
			if (oldSelection != null)
			{
				selectedIndex = sortedToggles.IndexOf(oldSelection);
			}
		}

		public void Focus(Toggle onToggle = null)
		{
			// Logs when another group in the scheme holds focus, but focus is taken anyway below.
			if (!isFocused && GetFocusedGroup(navScheme) != null)
			{
				UnityEngine.Debug.LogError(string.Format("ToggleButtonGroup: Trying to focus on {0}, but {1} is already selected", name, GetFocusedGroup(navScheme)), this);
			}
			
			if(this.sortedToggles == null) BuildSortedToggleList();
			
			if (!anyOptionsAvailable)
			{
				UnityEngine.Debug.LogError("ToggleButtonGroup: " + name + " has no valid options!", this);
			}

			if (!isFocused)
			{
				SetFocusedGroup(this);
				
				firstFrame = true;
				onGainFocus?.Invoke();
				Log("ToggleButtonGroup: " + name + " Gains Focus");
				
				if(onGainFocusTurnOffAll) SetAllTogglesOff();
				
				if (onToggle == null)
				{
					// Stepping back one and then forward one lands on the first valid toggle at or
					// after the stored index. With selectedIndex 2 and toggle 2 inactive, the
					// result is 3.
					selectedIndex--;
					selectedIndex = GetNextToggleIndex(1);
					SelectToggle(selectedIndex);
				}
				else
				{
					SelectToggle(onToggle);
				}
			}
			else
			{
				// An already focused group only moves its selection when a toggle is given.
				if (onToggle != null)
				{
					SelectToggle(onToggle);
				}
			}
		}

		public void LoseFocus(bool forceRaiseLoseFocus = true)
		{
			// The early return keeps onLoseFocus from firing twice for one loss.
			if(!isFocused) return;
			
			if (EventSystem.current != null)
			{
				EventSystem eventSystem = EventSystem.current.GetComponent<EventSystem>();
				if (eventSystem.currentSelectedGameObject != null)
				{
					// Clears the event system selection only if it belongs to this group, leaving
					// selections elsewhere alone.
					if (sortedToggles.Contains(eventSystem.currentSelectedGameObject.GetComponent<Selectable>() as Toggle))
					{
						eventSystem.SetSelectedGameObject(null);
					}
				}
			}

			// Cleared before onLoseFocus, so handlers may focus another group without a conflict
			// being logged.
			ClearFocusedGroup(navScheme);
			onLoseFocus?.Invoke();
			Log("ToggleButtonGroup: " + name + " Lost Focus");

			if (onLoseFocusTurnOffAll)
			{
				SetAllTogglesOff();
			}
			if (onLoseFocusResetIndex)
			{
				// The next Focus then starts from the first valid toggle.
				selectedIndex = 0;
			}
		}

		public static void LoseFocusAll(string navScheme = "Default")
		{
			ToggleButtonGroup group = GetFocusedGroup(navScheme);
			if (group != null)
			{
				group.LoseFocus();
			}
		}

		protected void NavigateToGroup(ToggleButtonGroup toggleButtonGroup)
		{
			// Build options if the options are not already available
			if (toggleButtonGroup.anyOptionsAvailable == false)
			{
				toggleButtonGroup.BuildSortedToggleList();
				
				// We couldn't build the options, so ignore this nav selection
				if (toggleButtonGroup.anyOptionsAvailable == false)
				{
					return;
				}
				// Fall through
			}
			// Releasing first keeps the target's Focus from seeing a conflicting focused group.
			LoseFocus();
			toggleButtonGroup.Focus();
		}

		private bool HandleGroupNavigationInput(int dir)
		{
			// Is the target next index outside our index space?
			if (selectedIndex + dir < 0 || selectedIndex + dir >= sortedToggles.Count)
			{
				ToggleButtonGroup nextGroup = null;
				if (dir == -1)
				{
					nextGroup = axis == Axis.Horizontal ? groupNavigation.selectOnLeft : groupNavigation.selectOnUp;
				}
				else if (dir == 1)
				{
					nextGroup = axis == Axis.Horizontal ? groupNavigation.selectOnRight : groupNavigation.selectOnDown;
				}

				if (nextGroup != null)
				{
					NavigateToGroup(nextGroup);
					return true;
				}
			}

			return false;
		}

		// Offset starts at 0 - it can be negative too, but can't be 0
		private int GetNextToggleIndex(int dir, bool allowWrap = true)
		{
			if (dir == 0)
			{
				UnityEngine.Debug.LogError("ToggleButtonGroup: Next Button Index Direction cannot be Zero", this);
			}

			int newIndex = selectedIndex + dir;
			if (newIndex < 0)
			{
				if (wrapSelection && allowWrap)
					newIndex = sortedToggles.Count - 1;
				else
					return selectedIndex;
			}
			else if (newIndex >= sortedToggles.Count)
			{
				if (wrapSelection && allowWrap)
					newIndex = 0;
				else
					return selectedIndex;
			}

			while (!IsValidToggle(sortedToggles[newIndex]))
			{
				newIndex += dir;
				if (dir < 0 && newIndex < 0)
				{
					if(!wrapSelection || !allowWrap) return selectedIndex;
					return sortedToggles.Count - 1;
				}
				else if (dir > 0 && newIndex >= sortedToggles.Count)
				{
					if(!wrapSelection || !allowWrap) return selectedIndex;
					return 0;
				}
			}

			return newIndex;
		}

		private bool IsValidToggle(Toggle toggle)
		{
			// A toggle counts as valid when it is active in the hierarchy and either interactable
			// or a ToggleButton that allows selection while non-interactable.
			bool hasAllowedNonInteractable = (toggle is ToggleButton button && button.allowSelectWhenNonInteractable);
			return (toggle.interactable || hasAllowedNonInteractable) && toggle.gameObject.activeInHierarchy;
		}

		private void SelectToggle(Toggle toggle)
		{
			// Maps the toggle to its position in the sorted list and then selects by index.
			int toggleIndex = sortedToggles.IndexOf(toggle);
			
			if(toggleIndex == -1) UnityEngine.Debug.LogError("ToggleButtonGroup: Trying to select a toggle that is not in " + name);
			
			SelectToggle(toggleIndex);
		}
		
		private void SelectToggle(int index)
		{
			// Select moves the event system highlight to match. onChangeToggle fires on every
			// call, even if the index did not change.
			selectedIndex = index;
			// Manually update the event system
			selectedToggle.Select();
			
			// Fire toggle behavior (this was added with navigation mode explicit so that navigating to toggles triggers their events)
			if (toggleBehavior == ToggleBehavior.ToggleOnSelect)
			{
				selectedToggle.isOn = true;
			}

			onChangeToggle?.Invoke();
		}

		void Log(string text)
		{
			// Messages appear only when the input object's debug flag is on.
			if (!GalnefenInput.I.logDebug) return;
			UnityEngine.Debug.Log(text, this);
		}

		static StringBuilder logStringBuilder = new StringBuilder();

		public static bool IsAnythingFocused(string navScheme = "Default")
		{
			return GetFocusedGroup(navScheme) != null;
		}

		public static bool IsAnythingPendingFocus(string navScheme = "Default")
		{
			return GetPendingFocusGroup(navScheme) != null;
		}

		public static bool IsAnythingFocusedOrPending(string navScheme = "Default")
		{
			return IsAnythingFocused(navScheme) || IsAnythingPendingFocus(navScheme);
		}
		
		static void ClearFocusedGroup(string navScheme)
		{
			// Stores null instead of removing the key; lookups treat both the same.
			if (focusedGroup == null) focusedGroup = new Dictionary<string, ToggleButtonGroup>();
			focusedGroup[navScheme] = null;
		}

		static void SetFocusedGroup(ToggleButtonGroup group)
		{
			if(focusedGroup == null) focusedGroup = new Dictionary<string, ToggleButtonGroup>();
			focusedGroup[group.navScheme] = group;
		}

		public static ToggleButtonGroup GetFocusedGroup(string navScheme = "Default")
		{
			if (focusedGroup == null) focusedGroup = new Dictionary<string, ToggleButtonGroup>();
			if(!focusedGroup.ContainsKey(navScheme)) return null;
			return focusedGroup[navScheme];
		}

		public static void SetMinimumFocusPriority(int priority, string navScheme = "Default")
		{
			// Added to allow for exclusive UI during moments where we want the priority
			// to be silent or identical for all selectables, but we want to prevent
			// the player from focusing on some buttons
			if (minimumFocusPriority == null)
				minimumFocusPriority = new Dictionary<string, int>();
			minimumFocusPriority[navScheme] = priority;
		}
		
		public static int GetMinimumFocusPriority(string navScheme = "Default")
		{
			if (minimumFocusPriority == null)
				minimumFocusPriority = new Dictionary<string, int>();
			// A missing entry defaults to Int32.MinValue, so every pending priority passes.
			if (!minimumFocusPriority.ContainsKey(navScheme))
				minimumFocusPriority[navScheme] = Int32.MinValue;
			return minimumFocusPriority[navScheme];
		}

		public static void RegisterPendingFocus(ToggleButtonGroup group, int priority = 0)
		{
			Dictionary<int, ToggleButtonGroup> pendingFocus = GetPendingFocusDictionary(group.navScheme);
			
			// A clash is logged, and the new group still replaces the old one at that priority.
			if (pendingFocus.ContainsKey(priority) && pendingFocus[priority] != null)
			{
				ToggleButtonGroup otherGroup = pendingFocusGroups[group.navScheme][priority];
				UnityEngine.Debug.LogError(string.Format("RegisterPendingFocus: Trying to register {0} with priority {1}, but it conflicts with {2}!",
					group.name, priority, otherGroup.name), otherGroup);
			}

			pendingFocus[priority] = group;
		}

		public static void UnregisterPendingFocus(ToggleButtonGroup group)
		{
			try
			{
				Dictionary<int, ToggleButtonGroup> pendingFocus = GetPendingFocusDictionary(group.navScheme);
                // Single throws when the group is not registered or sits under more than one
                // priority, and the catch turns both cases into no change.
                pendingFocus.Remove(pendingFocus.Single(e => e.Value == group).Key);
			}
			catch
			{
				// Do nothing if we can't remove this for some reason, this shouldn't error!
			}
		}

		public static bool IsRegisteredPendingFocus(ToggleButtonGroup group)
		{
			return GetPendingFocusDictionary(group.navScheme).Any(x => x.Value == group);
		}

		public static ToggleButtonGroup GetPendingFocusGroup(string navScheme = "Default")
		{
			Dictionary<int, ToggleButtonGroup> pendingFocus = GetPendingFocusDictionary(navScheme);

			if (pendingFocus.Count == 0)
				return null;
			
			// Picks the entry with the highest priority key. A destroyed group compares equal to
			// null under Unity's equality, so its entry is dropped and the search repeats.
			KeyValuePair<int, ToggleButtonGroup> pair = pendingFocus.Aggregate((e1, e2) => e1.Key > e2.Key ? e1 : e2);
			ToggleButtonGroup group = pair.Value;
			int priority = pair.Key;

			if (group == null)
			{
				pendingFocus.Remove(pair.Key);
				return GetPendingFocusGroup(navScheme);
			}

			// Only the top entry is checked: with the top pending group at 5 and a minimum of 10,
			// no group is returned.
			if (priority < GetMinimumFocusPriority(navScheme))
			{
				return null;
			}
			
			return group;
		}

		private static Dictionary<int, ToggleButtonGroup> GetPendingFocusDictionary(string navScheme)
		{
			if (pendingFocusGroups == null) pendingFocusGroups = new Dictionary<string, Dictionary<int, ToggleButtonGroup>>();
			// Creates the inner table for a scheme on first use, so callers never get null.
			if (!pendingFocusGroups.ContainsKey(navScheme) || pendingFocusGroups[navScheme] == null)
				pendingFocusGroups[navScheme] = new Dictionary<int, ToggleButtonGroup>();
			return pendingFocusGroups[navScheme];
		}
        
        // Generates a static grid map
		// Any time the toggles move relative to each other, this will become invalid, and we will have to rebuild it
		public void BuildGridMap()
		{
			// Averages the four world corners, so the rect's pivot does not shift the centre;
			// transform position is the fallback.
			Vector2 GetCenter(Toggle toggle)
			{
				RectTransform rt = toggle.GetComponent<RectTransform>();
				if (rt != null)
				{
					Vector3[] corners = new Vector3[4];
					rt.GetWorldCorners(corners);
					Vector3 center = Vector3.zero;
					foreach (var corner in corners)
					{
						center += corner;
					}
					center /= 4f;
                    
					return center;
				}
				// fallback to position
				return toggle.transform.position;
			}

			if (firstFrame)
			{
				UnityEngine.Debug.LogError("ToggleButtonGroup: Trying to build grid map on " + name +" on the first frame! That is not supported yet.", this);
			}
			if(this.sortedToggles == null) BuildSortedToggleList();
			
			// Every entry starts with index -1 in all directions, so inactive toggles get no
			// neighbours and are never chosen as one.
			gridMap = new List<NavigationMap>();
			
			for (int i = 0; i < sortedToggles.Count; i++)
			{
				NavigationMap navigationMap = new NavigationMap();
				navigationMap.index = i;
				gridMap.Add(navigationMap);
			}

			for (int i = 0; i < sortedToggles.Count; i++)
			{
				if(!sortedToggles[i].gameObject.activeInHierarchy) continue;
				
				NavigationMap map = gridMap[i];
				Vector2 toggleCenter = GetCenter(sortedToggles[i]);
                
				for (int j = 0; j < sortedToggles.Count; j++)
				{
					if(i == j) continue;
					if(!sortedToggles[j].gameObject.activeInHierarchy) continue;
					
					Vector2 otherCenter = GetCenter(sortedToggles[j]);
                    
					// In the horizontal pass dist is the signed x difference and delta is the y
					// offset; the left side stores -dist so distances stay positive. From (0,0), a
					// toggle at (100,0) becomes the right neighbour over one at (50,40).
					float dist = otherCenter.x - toggleCenter.x;
					float delta = Mathf.Abs(otherCenter.y - toggleCenter.y);
					
					float absDist = Mathf.Abs(dist);
					
					// Overlapping centres are logged, and the strict comparisons below record
					// neither toggle as the other's neighbour.
					if (absDist == 0 && delta == 0)
					{
						UnityEngine.Debug.LogError("Trying to build grid with overlapping toggles: " + sortedToggles[i].name + " / " + sortedToggles[j].name);
					}
					
					if (otherCenter.x > toggleCenter.x)
					{
						if (map.right.IsCloser(dist, delta))
						{
							map.right.dist = dist;
							map.right.delta = delta;
							map.right.index = j;
						}
					}
					else if (otherCenter.x < toggleCenter.x)
					{
						if (map.left.IsCloser(-dist, delta))
						{
                            
							map.left.dist = -dist;
							map.left.delta = delta;
							map.left.index = j;
						}
					}

					// The vertical pass swaps the axes, so one toggle can be both the right and
					// the up neighbour of another.
					dist = otherCenter.y - toggleCenter.y;
					delta = Mathf.Abs(otherCenter.x - toggleCenter.x);
					
					if (otherCenter.y > toggleCenter.y)
					{
						if (map.up.IsCloser(dist, delta))
						{
							map.up.dist = dist;
							map.up.delta = delta;
							map.up.index = j;
						}
					}
					else if (otherCenter.y < toggleCenter.y)
					{
						if (map.down.IsCloser(-dist, delta))
						{
							map.down.dist = -dist;
							map.down.delta = delta;
							map.down.index = j;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// The horizontal and vertical checks are separate, so a diagonal input can move the
		/// selection twice in one frame.
		/// </summary>
		private void HandleGridInput()
		{
			// Follows the chain in one direction past invalid toggles and returns -1 when no valid
			// toggle remains. If the right neighbour of 0 is 1, which is non-interactable, and the
			// right neighbour of 1 is 2, it returns 2.
			int GetValidIndex(Func<int, int> nextIndex)
			{
				int index = nextIndex(selectedIndex);
				while(index != -1 && nextIndex(index) != -1 && !IsValidToggle(sortedToggles[index]))
				{
					index = nextIndex(index);
				}

				return index != -1 && !IsValidToggle(sortedToggles[index]) ? -1 : index;
			}
            
			if(sortedToggles.Count != gridMap.Count) UnityEngine.Debug.LogError("Grid Map was not rebuilt when button list changed!");
			
			if (GalnefenInput.I.IsRightButtonRepeating(navScheme))
			{
				int newIndex = GetValidIndex((i) => gridMap[i].right.index);
                
				// With no valid neighbour, focus goes to the neighbour group when one is set;
				// otherwise the selection stays where it is.
				if (newIndex != -1)
				{
					SelectToggle(newIndex);
				}
				else
				{
					if (groupNavigation.selectOnRight != null)
					{
						NavigateToGroup(groupNavigation.selectOnRight);
					}
				}
			}
			else if (GalnefenInput.I.IsLeftButtonRepeating(navScheme))
			{
				int newIndex = GetValidIndex((i) => gridMap[i].left.index);
                
				if (newIndex != -1)
				{
					SelectToggle(newIndex);
				}
				else
				{
					if (groupNavigation.selectOnLeft != null)
					{
						NavigateToGroup(groupNavigation.selectOnLeft);
					}
				}
			}

			if (GalnefenInput.I.IsUpButtonRepeating(navScheme))
			{
				int newIndex = GetValidIndex((i) => gridMap[i].up.index);
                
				if (newIndex != -1)
				{
					SelectToggle(newIndex);
				}
				else
				{
					if (groupNavigation.selectOnUp != null)
					{
						NavigateToGroup(groupNavigation.selectOnUp);
					}
				}
			}
			else if (GalnefenInput.I.IsDownButtonRepeating(navScheme))
			{
				int newIndex = GetValidIndex((i) => gridMap[i].down.index);
                
				if (newIndex != -1)
				{
					SelectToggle(newIndex);
				}
				else
				{
					if (groupNavigation.selectOnDown != null)
					{
						NavigateToGroup(groupNavigation.selectOnDown);
					}
				}
			}
		}
	}
}

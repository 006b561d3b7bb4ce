/*
 * A Unity Toggle that raises onConfirm and onToggle(true) when turned on and onToggle(false) when
 * turned off, skipping both in the frame the component was enabled. In Button mode it switches
 * itself straight back off after confirming, so each press confirms once. With the animation
 * transition, it mirrors isOn into an animator bool. Selection and deselection are kept in
 * isSelected and reported through onSelect and onDeselect.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.EventSystems;


namespace Galnefen
{
  public class ToggleButton : Toggle
  {
    public Action onConfirm;
    public Action onSelect;
    public Action onDeselect;
    public Action<bool> onToggle;    // if set, notify when the toggle has changed, otherwise use onConfirm

    public enum Behavior {Toggle, Button }
    public Behavior behavior = Behavior.Toggle;

    public string animatorBool = "ToggleOn";
    public bool allowSelectWhenNonInteractable;

    public Animator animator { get; private set; }
    public bool useAnimator => transition == Transition.Animation;
    public bool isSelected { get; private set; }

    /// <summary>
    /// Frame of the last enable; state changes in that frame update only the animator and send no
    /// events.
    /// </summary>
    private int enabledFrame;


    protected override void OnEnable() 
    {
      base.OnEnable();

      if(Application.isPlaying)
      {
        enabledFrame = Time.frameCount;         // track this so we can tell if we were enabled as a result of a new choice being selected
        onValueChanged.AddListener(OnToggleChanged);


        if(useAnimator)
        {
          animator = GetComponent<Animator>();

          if(animator == null)
          {
            Debug.LogError( name + " is set to use an animator, but none is present!", this);
          }
          else
          {
            // Sets the starting animator state to match isOn at enable.
            animator.SetBool(animatorBool, isOn);
          }
        }
      }
    }


    protected override void OnDisable() 
    {
      base.OnDisable();

      if(Application.isPlaying)
      {
        onValueChanged.RemoveListener(OnToggleChanged);
      }
    }


    private void OnToggleChanged(bool toggleOn)
    {
      if(Application.isPlaying == false)  // we can't send events in the editor
      {
        return;
      }

      if(useAnimator && animator != null)
      {
        animator.SetBool(animatorBool, toggleOn);
      }

      if(toggleOn)          
      {
        if(Time.frameCount != enabledFrame)
        {
          onConfirm?.Invoke();
          onToggle?.Invoke(true);

          if(behavior == Behavior.Button)
          {
            // Button mode has to switch itself off, which a group that forbids all-off would
            // block, so it logs and leaves the toggle on.
            if(group != null && group.allowSwitchOff == false)
            {
              Debug.LogError( name + " has behavior of type Button but is a assigned to a ToggleGroup with allowSwitchOff set to false", this);
              return;
            }

            // This assignment re-enters OnToggleChanged with false, which raises onToggle(false)
            // and resets the animator.
            isOn = false;
          }
        }
      }
      else
      {
        if(useAnimator && animator != null)
        {
          // Firing the normal trigger returns the animation to its resting state when the toggle
          // turns off.
          animator.SetTrigger(animationTriggers.normalTrigger);
        }

        if(Time.frameCount != enabledFrame)
        {
          onToggle?.Invoke(false);
        }
      }
    }


    public override void OnSelect(BaseEventData eventData)
    {
      base.OnSelect(eventData);
      isSelected = true;
      onSelect?.Invoke();
    }


    public override void OnDeselect(BaseEventData eventData)
    {
      base.OnDeselect(eventData);
      isSelected = false;
      onDeselect?.Invoke();
    }

   
  }
}

/*
 * A toggle that, while on, steps a Unity slider with left/right or up/down input and shows its
 * value in a label as a decimal, a whole number or one of a list of strings. For decimals the
 * slider holds integers scaled by 10 to the power of decimalPlaces, and value converts between the
 * two. Every property setter and every user change runs UpdateSlider, which rewrites the slider
 * range, value and label with events muted, then resizes the handle area. A user change then
 * raises onNewValue with the converted value.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Galnefen
{
  public class SliderToggleButton : ToggleButton
  {
    public Action<float> onNewValue;

    public enum Axis { Horizontal, Vertical }
    public enum SliderBehavior { Floats, Ints, Strings }

    public string navScheme = "Default";

    public Slider slider;
    public TMP_Text labelField;
    public RectTransform handleSizeRect;
    public RectTransform handleContainer;
    public Axis axis;

    [SerializeField] private SliderBehavior _sliderBehavior;
    [SerializeField, ShowIfEnum("_sliderBehavior", "Floats")] private int _decimalPlaces = 2;
    [SerializeField, HideIfEnum("_sliderBehavior", "Strings")] private float _minValue;
    [SerializeField, HideIfEnum("_sliderBehavior", "Strings")] private float _maxValue;
    [SerializeField] private string[] _options;

    private bool suppressEvents = false;    // allow us to not fire events when we programatically set the slider values
    /// <summary>
    /// Step size for each repeat, in raw slider units; a fresh press resets it to 1, and each
    /// repeat adds 1 up to maxVelocity.
    /// </summary>
    private int velocity = 1;

    /// <summary>
    /// A tenth of the raw range, at least 1; for example, a Floats range of 0 to 1 with 2 decimals
    /// gives a raw range of 100 and a cap of 10, while a range of 5 gives 0, raised to 1.
    /// </summary>
    private int maxVelocity => Mathf.Max(1, (int)Mathf.Abs(slider.maxValue - slider.minValue) / 10);


    public SliderBehavior sliderBehavior
    {
      get => _sliderBehavior;
      set { _sliderBehavior = value; UpdateSlider(); }
    }

    public float minValue
    {
      get => _minValue;
      set { _minValue = value; UpdateSlider(); }
    }

    public float maxValue
    {
      get => _maxValue;
      set { _maxValue = value; UpdateSlider(); }
    }

    public int decimalPlaces
    {
      get { return _decimalPlaces; }
      set { _decimalPlaces = value; UpdateSlider(); }
    }

    public string[] options
    {
      get => _options;
      set { _options = value; UpdateSlider(); }
    }

    /// <summary>
    /// In Floats mode, value divides the raw integer by the scale factor: raw 157 with 2 decimals
    /// reads as 1.57, and setting 1.579 stores 157 because the cast truncates.
    /// </summary>
    public float value
    {
      get {
        float sliderValue = slider.value;

        if(sliderBehavior == SliderBehavior.Floats)
        {
          sliderValue = GetRoundedFloatValue((int)sliderValue);
        }
  
        return sliderValue;
      }

      set {
        float sliderValue = value;
        
        if(sliderBehavior == SliderBehavior.Floats)
        {
          sliderValue = GetSliderIntValue(sliderValue);
        }
        
        slider.value = sliderValue;
        UpdateSlider();
      }
    }
 

    protected override void OnEnable()
    {
      base.OnEnable();
      UpdateSlider();

      if(Application.isPlaying)
      {
        slider.onValueChanged.AddListener(OnNewSliderValue);
      }
    }


    protected override void OnDisable()
    {
      base.OnDisable();

      if(Application.isPlaying)
      {
        slider.onValueChanged.RemoveListener(OnNewSliderValue);
      }
    }


    private void Update()
    {
      // Input moves the slider only while the toggle is on.
      if(isOn == false)
      {
        return;
      }

      bool isRightButtonDown;
      bool isRightButtonRepeating;
      bool isLeftButtonDown;
      bool isLeftButtonRepeating;
      
      if(axis == Axis.Horizontal)
      {
        isRightButtonDown = GalnefenInput.I.IsRightButtonDown(navScheme);
        isRightButtonRepeating = GalnefenInput.I.IsRightButtonRepeating(navScheme);
        isLeftButtonDown = GalnefenInput.I.IsLeftButtonDown(navScheme);
        isLeftButtonRepeating = GalnefenInput.I.IsLeftButtonRepeating(navScheme);
      }
      else
      {
        // On the vertical axis, down increases the value and up decreases it.
        isRightButtonDown = GalnefenInput.I.IsDownButtonDown(navScheme);
        isRightButtonRepeating = GalnefenInput.I.IsDownButtonRepeating(navScheme);
        isLeftButtonDown = GalnefenInput.I.IsUpButtonDown(navScheme);
        isLeftButtonRepeating = GalnefenInput.I.IsUpButtonRepeating(navScheme);
      }


      // A fresh press makes the first step exactly 1, so held input speeds up only after it starts
      // repeating.
      if(isRightButtonDown || isLeftButtonDown)
      {
        velocity = 1;
      }
      
      // Decrease is checked first, so if both directions repeat in one frame, the value goes down;
      // holding gives steps of 1, 2, 3 and so on up to maxVelocity.
      if(isLeftButtonRepeating)
      {
        slider.value -= velocity;
        velocity = Mathf.Min(velocity + 1, maxVelocity);
      }
      else if(isRightButtonRepeating)
      {
        slider.value += velocity;
        velocity = Mathf.Min(velocity + 1, maxVelocity);
      }
    }


    private void UpdateSlider()
    {
      // Every slider assignment below would otherwise reach OnNewSliderValue and raise onNewValue
      // for values set by code.
      suppressEvents = true;

      switch(sliderBehavior)
      {
        case SliderBehavior.Floats:
          float factor = Mathf.Pow(10f, decimalPlaces);
          // For example, a minimum of 0, a maximum of 1 and 2 decimal places give a whole-number
          // slider from 0 to 100.
          slider.minValue = minValue * factor;
          slider.maxValue = maxValue * factor;
          slider.wholeNumbers = true;
          slider.value = value * factor;
          labelField.text = VoHelp.ShowDecimals(value, decimalPlaces);
          break;

        case SliderBehavior.Ints:
          slider.minValue = minValue;
          slider.maxValue = maxValue;
          slider.wholeNumbers = true;
          slider.value = value;
          labelField.text = ((int)value).ToString();
          break;

        case SliderBehavior.Strings:
          slider.minValue = 0f;
          slider.maxValue = options.Length - 1;
          slider.wholeNumbers = true;
          slider.value = value;
          // The slider position indexes options directly, so slider values run from 0 to
          // options.Length - 1.
          labelField.text = options[(int)value];
          break;

        default:
        break;
      }



      suppressEvents = false;


      // The rebuild is forced so the width read below matches the layout for the new label text.
      LayoutRebuilder.ForceRebuildLayoutImmediate(handleSizeRect);

      float handleSize = handleSizeRect.sizeDelta.x;
      // Insets the container by half the handle width on each side; a 40-unit handle gives 20 on
      // each side, so the handle stays inside the track at both ends.
      handleContainer.offsetMin = new Vector2(handleSize*0.5f, handleContainer.offsetMin.y);
      handleContainer.offsetMax = new Vector2(-handleSize*0.5f, handleContainer.offsetMax.y);
    }


    // convert a "raw" slider value to a value based on the configured decimal places
    private float GetRoundedFloatValue(int sliderValue)
    {
      float scale = Mathf.Pow(10f, decimalPlaces);
      return sliderValue / scale;
    }


    // convert a value (based on decimal places) to a "raw" slider value
    private int GetSliderIntValue(float floatValue)
    {
      float scale = Mathf.Pow(10f, decimalPlaces);
      // Through decimal, so 0.29 gives 29 and not the 28 that float error would truncate to.
      return (int)((decimal)floatValue * (decimal)scale);
    }


    private void OnNewSliderValue(float sliderValue)
    {
      if(suppressEvents)
      {
        return;
      }

      // Refreshes the label and re-snaps the value before listeners read value.
      UpdateSlider();

      onNewValue?.Invoke(value);
    }
  }
}

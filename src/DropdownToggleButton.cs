/*
 * Shows a button whose label holds the current pick from a list of strings. Confirming the button
 * opens the choice view with that list, and the view's confirm or cancel hides it, turns the
 * button off and reports the chosen index or a dismissal. SetChoices must run before the list can
 * open; until then the label shows a notice. Handlers are attached in OnEnable and removed in
 * OnDisable, and only while playing.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

namespace Galnefen
{
  public class DropdownToggleButton : ToggleButton
  {
    public Action<int> onChoice;
    public Action onDismissed;

    public DropdownToggleButtonChoices choiceView;
    public TMP_Text textField;      // The field for the current selection


    public string[] choiceList { get; private set; }
    public int currentIndex { get; private set; }


    protected override void OnEnable()
    {
      base.OnEnable();

      if (Application.isPlaying)
      {
        if (choiceList == null)
        {
          textField.text = "SetChoices() not called";
        }

        // Pairing each subscription here with a removal in OnDisable keeps one handler per enable,
        // so a re-enabled button doesn't call Show twice per press.
        onConfirm += OnConfirm;
        choiceView.onConfirmChoice += OnChoiceConfirmed;
        choiceView.onCancel += OnCanceled;
      }
    }


    protected override void OnDisable()
    {
      base.OnDisable();

      if (Application.isPlaying)
      {
        onConfirm -= OnConfirm;
        choiceView.onConfirmChoice -= OnChoiceConfirmed;
        choiceView.onCancel -= OnCanceled;
      }
    }


    /// <summary>
    /// The list is copied, and selectedIndex must be a valid index into it, or the label lookup
    /// throws; for example, {"Low","High"} with index 1 shows "High".
    /// </summary>
    public void SetChoices(List<string> choices, int selectedIndex = 0)
    {
      choiceList = choices.ToArray();
      currentIndex = selectedIndex;
      textField.text = choices[currentIndex];
    }


    private void OnConfirm()
    {
      if (choiceList != null && choiceList.Length > 0)
      {
        choiceView.Show(choiceList, currentIndex);
      }
      else
      {
        Debug.LogWarning("DropdownToggleButton: No choices to show", this);
      }
    }


    private void OnChoiceConfirmed(int index)
    {
      choiceView.Hide();
      // Turning the button off lets the next press turn it on again and fire onConfirm, which
      // reopens the list.
      isOn = false;
      currentIndex = index;
      // The label and currentIndex are updated before onChoice runs, so listeners read the new
      // selection.
      textField.text = choiceList[currentIndex];
      onChoice?.Invoke(index);
    }


    private void OnCanceled()
    {
      choiceView.Hide();
      isOn = false;
      onDismissed?.Invoke();
    }

  }
}

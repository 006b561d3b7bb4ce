/*
 * Fills a list with pooled toggle buttons, one per choice, each wired to report its own index. It
 * then takes focus from other groups on the same nav scheme, focuses the selected entry and
 * scrolls to it. Hide returns the buttons to the pool and refocuses the last group that Show
 * unfocused. The cancel button and this group losing focus both raise onCancel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;


namespace Galnefen
{
  public class DropdownToggleButtonChoices : MonoBehaviour
  {
    public Action<int> onConfirmChoice;
    public Action onCancel;
    public ToggleButtonGroup buttonGroup;
    public PrefabPool buttonPool;
    public Button cancelButton;
    public ScrollToSelected scrollHelper;

    private List<ToggleButton> spawnedButtons = new List<ToggleButton>();
    /// <summary>
    /// Holds only the last group unfocused by Show, so Hide can give focus back to it.
    /// </summary>
    private ToggleButtonGroup savedGroup;


    private void OnEnable()
    {
      cancelButton.onClick.AddListener(OnClickCancel);
      buttonGroup.onLoseFocus += OnClickCancel;
    }
    

    private void OnDisable()
    {
      cancelButton.onClick.RemoveListener(OnClickCancel);
      buttonGroup.onLoseFocus -= OnClickCancel;
    }


    public void Show(string[] choices, int selectedIndex)
    {
      gameObject.SetActive(true);

      // Returns the buttons from any earlier Show before spawning new ones, so entries never pile
      // up.
      ClearChoices();

      for(int idx = 0; idx < choices.Length; ++idx)
      {
        int choiceIdx = idx;  // local copy for lambda below
        var btn = buttonPool.Spawn<ToggleButton>();
        btn.onConfirm = () => OnConfirmChoice(choiceIdx);
        btn.gameObject.GetComponentInChildren<TMP_Text>().text = choices[idx];
        spawnedButtons.Add( btn );
      }

      //--- Temporarily disable other button groups, if any are focused

      savedGroup = null;
      // The cap of 20 passes stops the loop if a group stays focused after LoseFocus; the error
      // below reports hitting that cap.
      int maxSafetyLoop = 20;
      while(ToggleButtonGroup.GetFocusedGroup(buttonGroup.navScheme) && maxSafetyLoop > 0)
      {
        savedGroup = ToggleButtonGroup.GetFocusedGroup(buttonGroup.navScheme);
        savedGroup.LoseFocus(true);
        maxSafetyLoop--;
      }

      if(maxSafetyLoop <= 0)
      {
        Debug.LogError("ToggleButtonGroup infinite loop!", this);
      }

      //---


      buttonGroup.BuildSortedToggleList(buttonPool.GetComponent<RectTransform>());
      // selectedIndex must be within the choices, since it indexes the freshly spawned buttons.
      buttonGroup.Focus(spawnedButtons[selectedIndex]);

      scrollHelper.SnapTo( spawnedButtons[selectedIndex].GetComponent<RectTransform>() );
    }


    public void Hide()
    {
      ClearChoices();
      gameObject.SetActive(false);

      if(savedGroup != null)
      {
        savedGroup.Focus(null);
      }
    }


    private void ClearChoices()
    {
      foreach(var btn in spawnedButtons)
      {
        // Clearing onConfirm before despawning keeps a pooled button that is reused later from
        // still reporting into this list.
        btn.onConfirm = null;
      }

      buttonPool.DespawnAll();
      spawnedButtons.Clear();
    }

    
    private void OnConfirmChoice(int index)
    {
      onConfirmChoice?.Invoke(index);
    }


    private void OnClickCancel()
    {
      onCancel?.Invoke();
    }
  }
}

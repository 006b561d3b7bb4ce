/*
 * Scrolls a vertical ScrollRect so that a direct child of its content comes into view, either on
 * request or, when autoScrollToSelected is set, whenever the EventSystem selection moves to a new
 * child. ScrollTo starts a coroutine that moves part of the way each frame through ScrollStep,
 * while SnapTo reaches the goal in one ScrollStep call. ScrollStep converts between the
 * ScrollRect's normalized position and an offset in content-local space, using the height
 * difference between the content and this object. A counter lets a newer animated scroll make an
 * older coroutine stop.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

[RequireComponent(typeof(ScrollRect))]
public class ScrollToSelected : MonoBehaviour
{
    ScrollRect scrollRect;
    RectTransform rectTransform;  // RectTransform of this component
    RectTransform contentRectTransform;  // RectTransform of inner content

    [Header("Required: Children must have a Y Pivot of 1!")]
    public float scrollSpeed = 10f;
    public bool autoScrollToSelected = false;

    /// <summary>
    /// The child last scrolled to; it is cleared when nothing or a non-child is selected, so
    /// selecting the same child again later scrolls again.
    /// </summary>
    GameObject wasSelected;
    /// <summary>
    /// Raised by every ScrollToCo; a running coroutine stops when the counter no longer matches the
    /// id it captured.
    /// </summary>
    int scrollId = 0;

    void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
        rectTransform = GetComponent<RectTransform>();
        contentRectTransform = scrollRect.content;
    }
    void OnDisable()
    {
        // A scroll cut off by deactivation hands dragging back to the ScrollRect.
        scrollRect.enabled = true;
    }
    void Update()
    {
        if (autoScrollToSelected == true)
        {
            UpdateScrollToSelected();
        }
    }

    void UpdateScrollToSelected()
    {
        //Keep track of the selected element on the graphics raycaster
        //So we only auto-center the graphic when the selected element changes
        GameObject currentSelected = EventSystem.current.currentSelectedGameObject;
        if (currentSelected == null)
        {
            wasSelected = null;
            return;
        }

        //Stop auto-centering if this element is not one of our children
        if (currentSelected.transform.parent != this.contentRectTransform.transform)
        {
            wasSelected = null;
            return;
        }

        // A scroll starts only when the selection changes, so holding one selection does not
        // restart the coroutine every frame.
        if (currentSelected != wasSelected)
        {
            this.ScrollTo(currentSelected.GetComponent<RectTransform>());

            wasSelected = currentSelected;
        }
    }

    public void SnapTo(RectTransform targetRectTransform)
    {
        // The error is only logged, and ScrollStep still runs; it then warns and returns 0 without
        // moving.
        if (targetRectTransform.parent != this.contentRectTransform.transform)
        {
            Debug.LogError("Trying to snap to object that isn't the child of the scroll content object!");
        }
        ScrollStep(targetRectTransform, true);
    }

    public void ScrollTo(RectTransform targetRectTransform)
    {
        StartCoroutine(ScrollToCo(targetRectTransform));
    }

    private IEnumerator ScrollToCo(RectTransform targetRectTransform)
    {
        scrollId++;

        int id = scrollId;
        // While disabled, the ScrollRect's own dragging and inertia do not change
        // verticalNormalizedPosition as the coroutine writes it.
        scrollRect.enabled = false;

        //Figure out how far we have to scroll, taking at least 0.25 seconds
        float distance = Mathf.Abs(ScrollStep(targetRectTransform, false));
        // The distance is in normalized units, and measuring it already applies one partial step.
        // For example, 0.5 left gives 0.5 / 0.33 ≈ 1.5 s, and 0.05 left gives about 0.15 s, which
        // rises to the 0.25 s minimum.
        float scrollTime = Mathf.Max(distance / 0.33f, 0.25f);

        float time = 0;

        // The loop runs for the whole scrollTime even after the target is in view; later steps
        // then change nothing because ScrollStep finds the target inside the window.
        while (time < scrollTime)
        {
            time += Time.deltaTime;
            ScrollStep(targetRectTransform);
            yield return null;

            //If id doesn't match, someone else started scrolling this scrollrect (cancel this)
            if (id != scrollId) yield break;
        }

        // This is reached only when the loop completes; a cancelled coroutine leaves re-enabling
        // to the newer one, or to OnDisable.
        scrollRect.enabled = true;
    }

    /// <summary>
    /// Compares the target's top and bottom with the visible window in content-local space, where y
    /// falls below 0 downward. Then it lerps the normalized position toward a goal: by a
    /// scrollSpeed * deltaTime fraction (speed 10 at 0.016 s moves 16%), or with t 10000, which
    /// Lerp clamps to 1 so a snap lands at once. It returns the normalized distance still left.
    /// </summary>
    private float ScrollStep(RectTransform targetRectTransform, bool snapToGoal = false)
    {
        if (targetRectTransform.parent != this.contentRectTransform.transform)
        {
            Debug.LogWarning("Can't scroll. Target has to be child of the ScrollRect content");
            return 0;
        }

        float contentHeightDifference = GetContentHeightDifference();

        //Get our view position on content (in local space)
        float distanceFromTop = targetRectTransform.anchoredPosition.y;
        // Treating anchoredPosition.y as the top edge relies on the child pivot of Y 1 named in
        // the header.
        float distanceFromBottom = distanceFromTop - targetRectTransform.rect.height;

        // The top of the visible window. With a height difference of 500 and a viewport of 300, a
        // normalized position of 1 gives a window from 0 down to -300.
        float upperMargin = NormalizedToPosition(scrollRect.verticalNormalizedPosition, contentHeightDifference);
        float lowerMargin = upperMargin - scrollRect.viewport.rect.height;

        //Check if we're outside the bounds, and adjust accordingly
        bool shouldUpdate = false;
        float toPos = 0f;
        float deltaPos = 0f;
        if (distanceFromTop > upperMargin)
        {
            toPos = distanceFromTop;
            shouldUpdate = true;
        }
        else if (distanceFromBottom < lowerMargin && !Mathf.Approximately(distanceFromTop, upperMargin))
        {
            // A target at y -350 with height 100 has its bottom at -450, so deltaMargin is -150
            // and the goal top is -150, which lines the bottoms up. The Approximately check stops
            // a target taller than the viewport, with its top already aligned, from being pushed
            // down to its bottom.
            float deltaMargin = distanceFromBottom - lowerMargin;
            toPos = upperMargin + deltaMargin;
            shouldUpdate = true;
        }

        //If we're outside of bounds, do the visual shift
        if (shouldUpdate == true)
        {
            //Normalize between 0 and 1
            float goalNormalizedPosition = PositionToNormalized(toPos, contentHeightDifference);

            //Apply change
            scrollRect.verticalNormalizedPosition = Mathf.Lerp(scrollRect.verticalNormalizedPosition, goalNormalizedPosition, snapToGoal ? 10000f : scrollSpeed * Time.deltaTime);

            //Figure out how far we moved this step
            deltaPos = goalNormalizedPosition - scrollRect.verticalNormalizedPosition;

        }

        if (scrollRect.verticalScrollbar != null) scrollRect.verticalScrollbar.value = scrollRect.verticalNormalizedPosition;

        // This stays 0 when the target is already in view or is rejected.
        return deltaPos;
    }

    private float GetContentHeightDifference()
    {
        // The scrollable range, measured against this object's height rather than the viewport's.
        return contentRectTransform.rect.height - rectTransform.rect.height;
    }

    private float NormalizedToPosition(float normPos, float contentHeightDifference)
    {
        // A normalized 1 maps to 0 (top) and 0 maps to -difference; 0.7 with a difference of 500
        // gives -150.
        return (normPos - 1) * contentHeightDifference;
    }

    private float PositionToNormalized(float pos, float contentHeightDifference)
    {
        // This is the inverse of NormalizedToPosition: -150 / 500 + 1 = 0.7.
        return (pos / contentHeightDifference) + 1;
    }
}

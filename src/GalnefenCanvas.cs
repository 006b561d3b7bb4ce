/*
 * Scales every enabled canvas that carries this component from the screen height, and keeps those
 * canvases in a static list for pointer hit tests. Enabling a canvas adds it to allCanvases,
 * subscribes UpdateScale to both the screen-size event and the static scale-factor event, and
 * applies the scale at once; disabling undoes all three. The final CanvasScaler factor is the
 * global scaleFactor times a value interpolated between minHeightScale and maxHeightScale by
 * screen height. RaycastScreenPos asks each listed canvas that has blockPointers set whether its
 * GraphicRaycaster hits a given point.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Galnefen
{
    // GalnefenCanvas holds the information to scale the canvas appropriately
    [RequireComponent(typeof(Canvas))]
    [RequireComponent(typeof(GraphicRaycaster))]
    [RequireComponent(typeof(CanvasScaler))]
    public class GalnefenCanvas : MonoBehaviour
    {
        /// <summary>
        /// Raised by the scaleFactor setter on every assignment, even when the value does not
        /// change; each enabled canvas listens with UpdateScale.
        /// </summary>
        public static System.Action onScaleFactorChange;

        // Should this canvas eat mouse pointer input if our mouse is over it?
        public bool blockPointers = true;
        /// <summary>
        /// When false, UpdateScale returns early and leaves the CanvasScaler factor as authored,
        /// ignoring the four height fields and the global scaleFactor.
        /// </summary>
        public bool scaleRelatively = true;
        [ShowIfBool("scaleRelatively")]
        public float maxHeight = 2160;
        [ShowIfBool("scaleRelatively")]
        public float minHeight = 720;
        [ShowIfBool("scaleRelatively")]
        public float maxHeightScale = 1.0f;
        [ShowIfBool("scaleRelatively")]
        public float minHeightScale = 0.5f;

        // Used to track all canvases globally, so we can check if they're hit by a raycast
        public static List<GalnefenCanvas> allCanvases = new List<GalnefenCanvas>();

        // convenience property that we can use to lookup and store a canvas's raycaster, updated lazily
        protected GraphicRaycaster raycaster
        {
            get
            {
                // Looked up once and then cached; Unity's overloaded null check also makes it look
                // up again if the cached component was destroyed.
                if (_raycaster == null)
                    _raycaster = GetComponent<GraphicRaycaster>();
                return _raycaster;
            }
        }
        private GraphicRaycaster _raycaster;

        // Stores the canvas scaler. Used on awake.
        public CanvasScaler canvasScaler { get; private set; }

        // base scale factor for this canvas. Useful for static screens, where the user might be stuck
        // in portrait mode, such as an error screen. Set overly global because we expect to change this
        // rarely.
        public static float scaleFactor
        {
            get { return _scaleFactor; }
            set
            {
                // Assigning a value rescales every enabled canvas right away through
                // onScaleFactorChange.
                _scaleFactor = value;
                onScaleFactorChange?.Invoke();
            }
        }
        private static float _scaleFactor = 1.0f;

        private void Awake()
        {
            canvasScaler = GetComponent<CanvasScaler>();
        }

        private void OnEnable()
        {
            // Paired with the Remove in OnDisable, so the list holds only enabled canvases.
            allCanvases.Add(this);

            PlatformState.onChangeScreenSize += UpdateScale;
            onScaleFactorChange += UpdateScale;
            // Runs at once so that a canvas enabled after the last screen-size or scale change
            // still starts at the right size; Awake has already stored canvasScaler by this point.
            UpdateScale();
        }

        private void OnDisable()
        {
            allCanvases.Remove(this);

            PlatformState.onChangeScreenSize -= UpdateScale;
            onScaleFactorChange -= UpdateScale;
        }

        private void UpdateScale()
        {
            if (!scaleRelatively) return;

            // The Delerp result is clamped to 0..1, so heights outside minHeight..maxHeight use
            // the end scales. For example, a ratio of 0.5 with the default scales gives Lerp(0.5,
            // 1.0, 0.5) = 0.75, which times the default global scaleFactor of 1.0 gives a scaler
            // factor of 0.75.
            var ratio = Mathf.Clamp01(VoHelp.Delerp(minHeight, maxHeight, Screen.height));
            canvasScaler.scaleFactor = scaleFactor * Mathf.Lerp(minHeightScale, maxHeightScale, ratio);
        }

        // Returns true if the supplied screen space position hits one of the canvases that is set to block pointers.
        // This is useful because components that want to not be selectable when covered up (i.e. popup list
        // items, tooltips, et. al.) can perform that check against this check. Unfortunately, Unity doesn't have
        // an intrinsic property for odering Graphic elements in the UI in actual Z space. The Z coordinate is
        // sometimes used for that purpose, but it's mostly meaningless.
        public static bool RaycastScreenPos(Vector2 screenPos)
        {
            // quick shortcut for when we don't have any canvases
            if (allCanvases.Count == 0) return false;

            // One pointer event is built for the current EventSystem and reused for every canvas
            // tested.
            var pointerData = new PointerEventData(EventSystem.current);
            pointerData.position = screenPos;
            foreach (var canvas in allCanvases)
            {
                // Canvases that let pointers through are skipped, so only blocking canvases count
                // as covering the point.
                if (!canvas.blockPointers) continue;
                var results = new List<RaycastResult>();
                canvas.raycaster.Raycast(pointerData, results);
                // Returns at the first blocking canvas with any hit; the order of the list does
                // not matter, because only a yes or no is needed.
                if (results.Count > 0) return true;
            }

            return false;
        }
    }
}

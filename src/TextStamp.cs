/*
 * A single pooled floating text popup. Spawn applies the style from TextStampInfo, places the
 * popup and starts Float. Over lifetime seconds, Float raises the popup by moveDist along
 * moveCurve, scales it by scaleCurve and fades it by alphaCurve, then hides it and clears isAlive
 * so that TextStampManager can reuse it. When uiCam is set, the world point is re-projected into
 * uiCam's space every frame.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Galnefen
{
    public class TextStamp : MonoBehaviour
    {
        /// <summary>
        /// TextStampManager reads this to find a free stamp. It stays true from Spawn until Float
        /// finishes.
        /// </summary>
        public bool isAlive;
        public Camera worldCam;
        public Camera uiCam;

        TextMeshPro _text;

        /// <summary>
        /// The component is looked up lazily, so access works even before Spawn, for example when
        /// the manager sets the string first.
        /// </summary>
        public TextMeshPro text
        {
            get
            {
                if (_text == null)
                {
                    _text = GetComponent<TextMeshPro>();
                }

                return _text;
            }
        }

        public void Spawn(Vector3 pos, Color color, TextStampInfo info)
        {
            isAlive = true;

            // The object is activated before StartCoroutine because a coroutine cannot start on an
            // inactive GameObject.
            gameObject.SetActive(true);
            transform.position = TranslatePos(pos);

            text.font = info.font;
            text.isOrthographic = info.orthographicMode;
            text.sortingOrder = info.sortOrder;
            text.sortingLayerID = SortingLayer.NameToID(info.sortingLayer);
            
            text.fontSize = info.fontSize;
            text.color = color;

            if (info.fontMaterial != null)
            {
                text.fontSharedMaterial = info.fontMaterial;
            }

            StartCoroutine(Float(pos, color, info));
        }

        IEnumerator Float(Vector3 pos, Color color, TextStampInfo info)
        {
            var t = 0.0f;

            while (t < info.lifetime)
            {
                // The start point is recomputed every frame so that the popup follows camera
                // movement. Example with the defaults: at t = 0.3125 the value of perc is 0.25,
                // moveCurve and scaleCurve reach 1, and alpha is still 1; at t = 1.25 alpha
                // reaches 0.
                var startPos = TranslatePos(pos);
                var endPos = startPos + Vector3.up * info.moveDist;
                // Unscaled time keeps the animation running while Time.timeScale is 0.
                t += info.useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                var perc = Mathf.Clamp01(t / info.lifetime);

                // Face camera
                if (uiCam != null)
                {
                    transform.forward = uiCam.transform.forward;
                }

                // Float
                transform.position = VoHelp.FreeLerp(startPos, endPos, info.moveCurve.Evaluate(perc));
                transform.localScale = Vector3.one * info.scaleCurve.Evaluate(perc);
                text.color = VoHelp.Alpha(color, info.alphaCurve.Evaluate(perc));

                yield return null;
            }

            isAlive = false;
            gameObject.SetActive(false);
        }

        /// <summary>
        /// With no uiCam the position is used as given. Otherwise worldCam must be set: the point
        /// goes to worldCam's screen space, then back to world space through uiCam at a depth one
        /// unit greater than its distance from worldCam.
        /// </summary>
        Vector3 TranslatePos(Vector3 pos)
        {
            if (uiCam == null)
            {
                return pos;
            }

            var screenPos = worldCam.WorldToScreenPoint(pos);

            return uiCam.ScreenToWorldPoint(screenPos + Vector3.forward);
        }
    }
}

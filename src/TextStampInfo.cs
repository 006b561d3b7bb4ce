/*
 * Style and animation settings for one stamp, read by TextStamp.Spawn and Float. The curves are
 * sampled over a normalized time from 0 to 1. With the defaults, the popup rises and grows to full
 * size within the first quarter, then holds while its alpha fades from 1 to 0.
 */
using System;
using TMPro;
using UnityEngine;

namespace Galnefen
{
    [Serializable]
    public class TextStampInfo
    {
        [Header("Style")]
        public TMP_FontAsset font;
        /// <summary>
        /// When left null, the stamp's current shared font material is kept.
        /// </summary>
        public Material fontMaterial;
        [SortingLayer] public string sortingLayer;
        public float fontSize = 36;
        public bool orthographicMode = true;
        public int sortOrder = 1000;
        public bool useUnscaledTime;

        [Header("Animation")]
        public float lifetime = 1.25f;
        public float moveDist = 100;
        public AnimationCurve moveCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.25f, 1f), new Keyframe(1f, 1f));
        public AnimationCurve scaleCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.25f, 1f), new Keyframe(1f, 1f));
        public AnimationCurve alphaCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.25f, 1f), new Keyframe(1f, 0f));
    }
}

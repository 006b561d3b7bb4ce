/*
 * A lazily created singleton that pools TextStamp objects as children of a "TextStamps" GameObject
 * that survives scene loads. Stamp takes the first stamp that is not alive, or creates a new one,
 * then sets its string and cameras and calls Spawn. The pool only grows; a stamp can be reused
 * once its Float coroutine has ended.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Galnefen
{
    public class TextStampManager : MonoBehaviour
    {
        static TextStampManager instance;
        public static TextStampManager I
        {
            get
            {
                if (instance == null)
                {
                    // AddComponent runs Awake immediately, so the stamps list exists before the
                    // first Stamp call.
                    instance = new GameObject("TextStamps").AddComponent<TextStampManager>();
                }

                return instance;
            }
        }

        List<TextStamp> stamps;

        void Awake()
        {
            // Keeps the pool and its child stamps alive across scene loads.
            DontDestroyOnLoad(gameObject);
            stamps = new List<TextStamp>();
        }

        public void Stamp(string text, Color color, Vector3 position, TextStampInfo info, Camera worldCam = null, Camera uiCam = null)
        {
            TextStamp stamp = GetNextStamp();
            stamp.text.text = text;
            stamp.worldCam = worldCam;
            stamp.uiCam = uiCam;
            stamp.Spawn(position, color, info);
        }

        TextStamp GetNextStamp()
        {
            TextStamp stamp;

            // The scan returns the first stamp whose isAlive is false, in creation order.
            foreach (var item in stamps)
            {
                if (!item.isAlive)
                {
                    return item;
                }
            }

            // TextMeshPro is added with TextStamp because the TextStamp.text property fetches it
            // with GetComponent.
            var stampObject = new GameObject("Stamp", typeof(TextStamp), typeof(TextMeshPro));
            stamp = stampObject.GetComponent(typeof(TextStamp)) as TextStamp;
            stamps.Add(stamp);

            stamp.text.alignment = TextAlignmentOptions.Center;
            stamp.text.enableWordWrapping = false;

            // Stamps are parented to the manager so they share its DontDestroyOnLoad lifetime.
            stampObject.transform.SetParent(transform);

            return stamp;
        }
    }
}

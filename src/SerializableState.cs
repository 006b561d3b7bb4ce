/*
 * Base class for state objects whose public fields are read and written by name through
 * reflection. Dotted keys such as "child.field" reach into a nested SerializableState field, but
 * only for reads. The typed Get/Set pairs wrap GetValue/SetValue and cast the result. Subclasses
 * are saved and loaded with JsonUtility, and the Type-based FromJson forwards to the generic one.
 * Each assignment to isDirty raises onDirty or onClean.
 */
using System;
using UnityEngine;

namespace Galnefen
{
    [Serializable]
    public class SerializableState
    {
        public Action onClean;
        public Action onDirty;

        bool _isDirty;

        /// <summary>
        /// The event fires on every assignment, even when the value does not change.
        /// </summary>
        public bool isDirty
        {
            get { return _isDirty; }
            set
            {
                _isDirty = value;

                if (isDirty)
                    onDirty?.Invoke();
                else
                    onClean?.Invoke();
            }
        }

        /// <summary>
        /// The whole key is looked up as one field name; dotted keys are not split here. A missing
        /// field or a value of the wrong type raises an exception inside the try block, and that
        /// exception is logged rather than thrown.
        /// </summary>
        public void SetValue(string key, object setValue)
        {
            Type type = GetType();
            try
            {
                type.GetField(key).SetValue(this, setValue);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// A key such as "a.b.c" splits at the first dot and recurses, so any depth of nested state
        /// can be reached.
        /// </summary>
        public object GetValue(string key)
        {
            SerializableState childState;
            string subKey;

            if (DoesKeyReferenceChildState(key, out childState, out subKey))
            {
                return childState.GetValue(subKey);
            }

            Type type = GetType();

            var field = type.GetField(key);

            if (field == null)
            {
                Debug.LogError("Cannot find key '" + key + "' in " + type.Name);
                return null;
            }

            return field.GetValue(this);
        }

        public void SetInt(string key, int setValue)
        {
            SetValue(key, setValue);
        }

        /// <summary>
        /// The cast unboxes, so the field's type must match exactly. For example, reading a float
        /// field with GetInt throws InvalidCastException.
        /// </summary>
        public int GetInt(string key)
        {
            return (int)GetValue(key);
        }

        public void SetBool(string key, bool setValue)
        {
            SetValue(key, setValue);
        }

        public bool GetBool(string key)
        {
            return (bool)GetValue(key);
        }

        public void SetString(string key, string setValue)
        {
            SetValue(key, setValue);
        }

        public string GetString(string key)
        {
            return (string)GetValue(key);
        }

        public void SetFloat(string key, float setValue)
        {
            SetValue(key, setValue);
        }

        public float GetFloat(string key)
        {
            return (float)GetValue(key);
        }

        public void SetState(string key, SerializableState setValue)
        {
            SetValue(key, setValue);
        }

        public SerializableState GetState(string key)
        {
            return (SerializableState)GetValue(key);
        }

        /// <summary>
        /// JsonUtility writes only public or [SerializeField] fields of the runtime type, so the
        /// private _isDirty is not saved.
        /// </summary>
        public string ToJson(bool prettyPrint = true)
        {
            return JsonUtility.ToJson(this, prettyPrint);
        }

        /// <summary>
        /// Only the generic FromJson&lt;T&gt; takes a single string, so that is the method found
        /// here. stateType must derive from SerializableState and have a parameterless constructor,
        /// or MakeGenericMethod throws.
        /// </summary>
        public static SerializableState FromJson(string jsonString, Type stateType)
        {
            Type type = typeof(SerializableState);

            var method = type.GetMethod("FromJson", new[] { typeof(string) });
            var genericFromJson = method.MakeGenericMethod(stateType);

            return genericFromJson.Invoke(null, new object[] { jsonString }) as SerializableState;
        }

        /// <summary>
        /// A null or empty string returns a new default instance. A parse failure is logged and
        /// returns null.
        /// </summary>
        public static T FromJson<T>(string json) where T : SerializableState, new()
        {
            if (string.IsNullOrEmpty(json))
            {
                return new T();
            }

            try
            {
                return JsonUtility.FromJson<T>(json);
            }
            catch (Exception e)
            {
                Debug.LogError(String.Format("Tried to deserialize SerializableState, but failed.\n{0}", e));
                return default(T);
            }
        }

        /// <summary>
        /// The key splits at its first dot: "stats.level" gives child "stats" and subKey "level".
        /// The child is fetched through GetState, so that field has to hold a SerializableState.
        /// </summary>
        bool DoesKeyReferenceChildState(string key, out SerializableState childState, out string subKey)
        {
            int index = key.IndexOf('.');

            if (index == -1)
            {
                childState = null;
                subKey = null;
                return false;
            }

            string childStateName = "";
            subKey = "";

            try
            {
                childStateName = key.Substring(0, index);
                subKey = key.Substring(index + 1);
            }
            catch
            {
                Debug.LogError("SerializableState: Cannot parse dictionary string '" + key + "'");
            }

            childState = GetState(childStateName);

            return true;
        }
    }
}

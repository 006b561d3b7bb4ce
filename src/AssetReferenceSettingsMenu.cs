/*
 * An Addressables reference that only accepts the SettingsMenuController prefab.
 */
using System;
using UnityEngine.AddressableAssets;

namespace Galnefen
{
    [Serializable]
    public class AssetReferenceSettingsMenu : AssetReferenceT<SettingsMenuController>
    {
        public AssetReferenceSettingsMenu(string guid) : base(guid) { }
    }
}

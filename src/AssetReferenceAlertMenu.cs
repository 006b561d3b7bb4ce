/*
 * An Addressables reference that only accepts the AlertMenuController prefab.
 */
using System;
using UnityEngine.AddressableAssets;

namespace Galnefen
{
    [Serializable]
    public class AssetReferenceAlertMenu : AssetReferenceT<AlertMenuController>
    {
        public AssetReferenceAlertMenu(string guid) : base(guid) { }
    }
}

/*
 * An Addressables reference that only accepts the PauseMenuController prefab.
 */
using System;
using UnityEngine.AddressableAssets;

namespace Galnefen
{
    [Serializable]
    public class AssetReferencePauseMenu : AssetReferenceT<PauseMenuController>
    {
        public AssetReferencePauseMenu(string guid) : base(guid) { }
    }
}

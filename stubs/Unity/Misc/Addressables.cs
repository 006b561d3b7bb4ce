// Stand-in of Unity (Addressables: AssetReference, AssetReferenceT, AsyncOperationHandle): not the real engine; only what src/ uses.
using System;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    // A reference to a loadable asset. Stand-in-only: the host puts the asset in `asset`
    // (a serialized field, so Instantiate copies it); loading gives that asset back.
    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID = "";

        // Stand-in-only: the asset that LoadAssetAsync returns.
        public Object asset;

        public AssetReference() { }
        public AssetReference(string guid) { m_AssetGUID = guid; }

        public string AssetGUID => m_AssetGUID;
    }

    [Serializable]
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid) { }

        // Completes at once with the asset set on the reference (a GameObject asset gives its TObject component).
        public virtual AsyncOperationHandle<TObject> LoadAssetAsync()
        {
            TObject result = asset as TObject;
            if (result == null && asset is GameObject go) result = go.GetComponent(typeof(TObject)) as TObject;
            if (result == null) Debug.LogError("AssetReference " + AssetGUID + " has no " + typeof(TObject).Name + " asset set");
            return new AsyncOperationHandle<TObject>(Task.FromResult(result));
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        public AsyncOperationHandle(Task<TObject> task) { Task = task; }

        public Task<TObject> Task { get; }
    }
}

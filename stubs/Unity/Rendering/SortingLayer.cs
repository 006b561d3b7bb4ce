// Stand-in of Unity (SortingLayer): not the real engine; only what src/ uses.
namespace UnityEngine
{
    public struct SortingLayer
    {
        // "Default" (or no name) is 0; any other name gets a stable id of its own.
        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name) || name == "Default") return 0;
            return Animator.StringToHash(name);
        }
    }
}

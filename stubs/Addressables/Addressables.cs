/*
 * Stand-in for Unity's Addressables package: a load by address completes at once and returns the
 * game stand-in's catalog asset for that address (stubs/RoR2/StandInCatalog.cs), or null.
 */
namespace UnityEngine.AddressableAssets
{
    public struct AsyncOperationHandle<T>
    {
        public T Result;

        public T WaitForCompletion()
        {
            return Result;
        }
    }

    public static class Addressables
    {
        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            return new AsyncOperationHandle<T> { Result = RoR2.StandInCatalog.Load(key as string) is T asset ? asset : default(T) };
        }
    }
}

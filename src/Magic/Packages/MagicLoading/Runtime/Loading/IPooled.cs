using System.Collections;

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    // A component told when its pooled object is made, taken from the pool and given back
    public interface IPooled
    {
        IEnumerator OnPrePool();
        void OnInstantiate();
        void OnRelease();
    }

    public interface IConditionnalPool
    {
        bool CanBePooled { get; }
    }
}

namespace Magic.Packages.MagicLoading.Runtime.Loading
{
    public static class MagicInstantiationManager
    {
        // What an instantiation hands back with the instance: the pooled object made for it
        public interface IInstantiationRequest
        {
        }
    }
}

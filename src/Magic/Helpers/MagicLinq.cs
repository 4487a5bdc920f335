using System.Collections.Generic;

namespace Magic.Helpers
{
    public static class MagicLinq
    {
        // Makes the destination hold the same elements as the source, without allocating when it exists
        public static void CopyToCustom<T>(List<T> source, ref List<T> destination)
        {
            if (destination == null)
            {
                destination = new List<T>();
            }
            destination.Clear();
            if (source != null)
            {
                destination.AddRange(source);
            }
        }
    }
}

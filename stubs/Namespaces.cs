// Namespaces of outside products that files import but take no type from; a namespace is only seen
// from another assembly through a type in it, hence the one internal marker in each.
namespace Cinemachine.PostFX
{
    internal static class NamespaceMarker
    {
    }
}

namespace DG.Tweening
{
    internal static class NamespaceMarker
    {
    }
}

namespace DamageNumbersPro
{
    internal static class NamespaceMarker
    {
    }
}

namespace Rewired.Data.Mapping
{
    internal static class NamespaceMarker
    {
    }
}

namespace Unity.Collections
{
    internal static class NamespaceMarker
    {
    }
}

namespace Utilities.IO
{
    internal static class NamespaceMarker
    {
    }
}

namespace Vexe.Runtime.Helpers.Pool
{
    internal static class NamespaceMarker
    {
    }
}

namespace Vexe.Runtime.Types
{
    internal static class NamespaceMarker
    {
    }
}

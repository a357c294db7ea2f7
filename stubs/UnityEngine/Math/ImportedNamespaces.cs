// Stand-in: namespaces the code imports and uses nothing of (each needs one type to exist in the stand-in assembly).
namespace UnityEngine.Rendering
{
    internal static class ImportedNamespace
    {
    }
}

namespace UnityEngine.Assertions
{
    internal static class ImportedNamespace
    {
    }
}

namespace Rewired
{
    internal static class ImportedNamespace
    {
    }
}

namespace Com.Ootii.Cameras
{
    internal static class ImportedNamespace
    {
    }
}

namespace UnityEngine.Serialization
{
    internal static class ImportedNamespace
    {
    }
}

namespace I2.Loc.SimpleJSON
{
    internal static class ImportedNamespace
    {
    }
}

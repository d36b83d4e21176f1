// ZipEngine.cs imports these namespaces; nothing in this build lives in them.
namespace Privilix.CopyEngine.Events
{
}

namespace Privilix.CopyEngine.Hashing
{
}

namespace Privilix.CopyEngine.Packing
{
}

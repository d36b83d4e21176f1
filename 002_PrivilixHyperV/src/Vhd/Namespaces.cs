// VhdFacts.cs imports this namespace; nothing in this build lives in it.
namespace Privilix.Core.Paths
{
}

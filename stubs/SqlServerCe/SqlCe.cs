// Stand-in for System.Data.SqlServerCe (placeholder until written)
namespace System.Data.SqlServerCe
{
    internal static class Namespace { }
}

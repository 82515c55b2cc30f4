// Stands in for SQL Server: entry point.
namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args) { return 0; }
    }
}

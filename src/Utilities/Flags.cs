/*
 * Two global switches that any code may read or set; both start off.
 */
namespace IxleDex.Utilities
{
    public static class Flags
    {
        public static bool ADMIN = false;
        public static bool DEBUG = false;
    }
}

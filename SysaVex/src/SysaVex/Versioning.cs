/*
 * Holds the program's version string as a compile-time constant.
 */
namespace SysaVex {

    public static class Versioning
    {
        public const string Version = "0.4.11.55";

    }

}

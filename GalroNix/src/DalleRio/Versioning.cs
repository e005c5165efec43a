/*
 * Holds the program's version number as a compile-time constant string.
 */
using System;

namespace DalleRio
{
    public static class Versioning
    {
        public const string Version = "0.4.11.55";
    }

}

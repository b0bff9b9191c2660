// Part of the stand-in for the Friendly libraries (see the other files here): the one error every
// member throws that would reach into another Windows process.
using System;

namespace Codeer.Friendly
{
    static class Unavailable
    {
        internal static PlatformNotSupportedException Remote(string what)
        {
            return new PlatformNotSupportedException(what + ": driving another Windows process is not possible here");
        }
    }
}

// Stand-in for the maker's Braroro.Elvovia.TC.Libs.Abstractions (served by no registry).
using System;

namespace Braroro.Elvovia.TC.Libs.Abstractions
{
    public static class Clock
    {
        public static DateTime Now => DateTime.UtcNow;
    }
}

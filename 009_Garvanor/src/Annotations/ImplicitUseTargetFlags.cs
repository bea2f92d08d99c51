/*
 * Bit flags for implicit-use targets. WithMembers is Itself|Members (0x0003), and Default is
 * Itself alone.
 */
using System;

namespace Garvanor.Annotations
{
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = Itself,
        Itself = 0x0001,
        Members = 0x0002,
        WithMembers = Itself | Members
    }
}

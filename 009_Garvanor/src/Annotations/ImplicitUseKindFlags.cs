/*
 * Bit flags for kinds of implicit use. Default combines Access, Assign and
 * InstantiatedWithFixedConstructorSignature into 0x0007.
 */
using System;

namespace Garvanor.Annotations
{
    [Flags]
    public enum ImplicitUseKindFlags
    {
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 0x0001,
        Assign = 0x0002,
        InstantiatedWithFixedConstructorSignature = 0x0004,
        InstantiatedNoFixedConstructorSignature = 0x0008
    }
}

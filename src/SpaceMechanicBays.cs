/*
 * Byte-sized bit flags, one bit per bay, so several bays can be combined.
 */
using System;


[Flags]
enum SpaceMechanicBays : byte
{
    Bay_0 = 1,
    Bay_1 = 2,
    Bay_2 = 4,
    Bay_3 = 8
}

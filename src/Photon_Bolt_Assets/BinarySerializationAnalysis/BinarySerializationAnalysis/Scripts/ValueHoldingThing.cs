/*
 * Lets implementers expose a read-write Value and ValueRefID, both typed only as object.
 */
using UnityEngine;

namespace BinarySerializationAnalysis
{
    internal interface ValueHoldingThing
    {
        object Value { get; set; }
        object ValueRefID { get; set; }
    }
}

// Stands in for SALSA's QueueProcessor component: a plain stand-in written from this program's
// callers, who only add it and hand it to Salsa and Eyes.
using UnityEngine;

namespace CrazyMinnow.SALSA
{
    public class QueueProcessor : MonoBehaviour
    {
    }
}

/*
 * Two selection states, valued 0 and 1 in declared order.
 */
using UnityEngine;

public enum SelectState
{
    Select,
    POPUP,
}

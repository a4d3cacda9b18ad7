using UnityEngine;

/// <summary>
/// None and Proccessing mean the store has not answered yet.
/// </summary>
public enum PurchaseResult
{
    None,
    Proccessing,
    Complete,
    Fail,
    UnknownError,
    SecurityError,
}

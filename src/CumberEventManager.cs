using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds the current level's obstacle events and runs their turn steps; the constructor makes the
/// newest instance the global one.
/// </summary>
public class CumberEventManager
{
    public static CumberEventManager Instance;

    private List<CumberEvent> events = new List<CumberEvent>();

    public CumberEventManager()
    {
        Instance = this;
    }

    public void InitComberEvent()
    {
        events.Clear();
    }

    /// <summary>
    /// Adds the event unless the level already has one of this type.
    /// </summary>
    public void AddCumberEvent(CumberEventType type)
    {
        if (GetCumberEvent(type) == null)
        {
            events.Add(CumberEvent.Create(type));
        }
    }

    public CumberEvent GetCumberEvent(CumberEventType type)
    {
        return events.Find(e => e.eventType == type);
    }

    /// <summary>
    /// Runs each event's turn step in the order the events were added, one after the other.
    /// </summary>
    public IEnumerator EventProcess()
    {
        foreach (CumberEvent cumberEvent in events.ToArray())
        {
            yield return GamePlay.Instance.StartCoroutine(cumberEvent.EventProcess());
        }
    }
}

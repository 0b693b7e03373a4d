using UnityEngine;
using System;

/// <summary>
/// Runs an action once after a number of seconds; time advances only through DoInputUpdate.
/// </summary>
public class DelayedAction
{
    System.Action _action;
    float _seconds;
    float _accumulatedTime;
    bool _executed;

    public DelayedAction(System.Action action, float seconds)
    {
        _action = action;
        _seconds = seconds;
    }

    bool Finished
    {
        get
        {
            return _accumulatedTime >= _seconds;
        }
    }

    public bool CanBeRemoved
    {
        get
        {
            return Finished && _executed;
        }
    }

    public void DoInputUpdate()
    {
        // The clock advances by the input tick, so a zero or negative delay fires on the first
        // call.
        _accumulatedTime += GameplayController.InputDeltaTime;
        if (Finished)
        {
            ExecuteAction();
        }
    }

    private void ExecuteAction()
    {
        if (!_executed)
        {
            // This flag is set before invoking, so a throwing action is logged once, never
            // retried, and still becomes removable.
            _executed = true;
            try
            {
                _action.InvokeSafe();
            }
            catch (Exception e)
            {
                Debug.LogError("ERROR DELAYEDACTION: "+e.Message+" TRACE: "+e.StackTrace);
            }
        }
    }
}

/*
 * Wraps Unity's Debug logging behind one static switch. Every Log, LogError and LogWarning
 * overload does nothing unless debug is true; otherwise it appends a newline and the current stack
 * trace to the message text and passes that, with any context object, to the matching Debug call.
 */
using System;
using UnityEngine;

internal class SelvezaLogger
{
    /// <summary>
    /// Static and false by default, so nothing is logged anywhere until a caller turns it on.
    /// </summary>
    public static bool debug;

    private static string hr = "\n";

    public static void Log(object message)
    {
        if (debug)
        {
            // ToString() runs only when debug is true, so with logging off a null message is
            // simply ignored.
            Debug.Log(message.ToString() + hr + StackTraceUtility.ExtractStackTrace());
        }
    }

    public static void Log(object message, UnityEngine.Object context)
    {
        if (debug)
        {
            Debug.Log(message.ToString() + hr + StackTraceUtility.ExtractStackTrace(), context);
        }
    }

    public static void LogError(object message)
    {
        if (debug)
        {
            Debug.LogError(message.ToString() + hr + StackTraceUtility.ExtractStackTrace());
        }
    }

    public static void LogError(object message, UnityEngine.Object context)
    {
        if (debug)
        {
            Debug.LogError(message.ToString() + hr + StackTraceUtility.ExtractStackTrace(), context);
        }
    }

    public static void LogWarning(object message)
    {
        if (debug)
        {
            Debug.LogWarning(message.ToString() + hr + StackTraceUtility.ExtractStackTrace());
        }
    }

    public static void LogWarning(object message, UnityEngine.Object context)
    {
        if (debug)
        {
            Debug.LogWarning(message.ToString() + hr + StackTraceUtility.ExtractStackTrace(), context);
        }
    }

    public static void LogException(Exception e)
    {
        if (debug)
        {
            // Unlike the other methods, no stack trace is appended here; the exception is passed
            // through unchanged.
            Debug.LogException(e);
        }
    }

    public static void Assert(bool condition)
    {
        if (debug)
        {
        }
    }
}

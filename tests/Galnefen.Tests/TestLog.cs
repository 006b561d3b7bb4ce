/*
 * Returns each Unity log message and its type raised during the action. The finally block
 * unsubscribes even if the action throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>Collects what the code logs while an action runs.</summary>
public static class TestLog
{
    public static List<(string message, LogType type)> Capture(Action action)
    {
        var logs = new List<(string message, LogType type)>();
        Application.LogCallback handler = (message, stack, type) => logs.Add((message, type));
        Application.logMessageReceived += handler;
        try { action(); }
        finally { Application.logMessageReceived -= handler; }
        return logs;
    }
}

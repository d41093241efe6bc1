/*
 * Log contract: Add records a message and returns a Log, and EntryAdded signals additions.
 */
using System;

namespace JalbeTor.Warraider
{
    public interface ILog
    {
        event EventHandler EntryAdded;
        Log Add(string message);
        string ToString();
    }
}

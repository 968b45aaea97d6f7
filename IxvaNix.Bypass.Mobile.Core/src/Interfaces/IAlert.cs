/*
 * Defines the alert contract with an id, a settable priority and a category, plus enums that
 * classify broadcasts and mark entering or exiting.
 */
using IxvaNix.Bypass.Mobile.Core.Models;

namespace IxvaNix.Bypass.Mobile.Core.Interfaces
{
    public interface IAlert
    {   
        string Id { get; }

        Priority Priority { get; set; }

        string AlertTypeCategory { get; }
    }

    public enum BroadcastClassification
    {   
        Unknown,
        Site,
        Alert
    }

    public enum IsEnterOrExit
    {
        Unknown = 0,
        /// <summary>
        /// None, IsEnter and IsExit share values with Unknown, Enter and Exit, so ToString may
        /// print either name.
        /// </summary>
        None = Unknown,
        Enter = 1,
        IsEnter = Enter,
        Exit = 2,
        IsExit = Exit
    }
}

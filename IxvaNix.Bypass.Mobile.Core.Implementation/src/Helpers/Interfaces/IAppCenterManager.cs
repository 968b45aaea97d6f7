/*
 * Contract for a shared string property map plus an Init that refreshes selected parts of it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Helpers.Interfaces
{
    public interface IAppCenterManager
    {
        Dictionary<string, string> Properties { get; }
        Task Init(bool refreshUser, bool refreshProvider, bool refreshDevice);
    }
}

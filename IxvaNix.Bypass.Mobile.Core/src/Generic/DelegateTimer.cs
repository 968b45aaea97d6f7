/*
 * Declares a callback that takes a state object and returns a Task, so each call's work can be
 * awaited.
 */
using System.Threading;
using System.Threading.Tasks;

namespace IxvaNix.Bypass.Mobile.Core.Generic
{
	public delegate Task TimerCallback(object state);
}

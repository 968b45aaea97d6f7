/*
 * Forwards app lifecycle transitions (start, foreground, background) to every IAppLifeCycle
 * implementation found in loaded IxvaNix assemblies, then raises the matching event. Start must
 * run first, because it records the implementation types. Each later transition resolves those
 * types from the FreshIOC container again and calls the matching method on each resolved object.
 * Before Start has run, a transition reaches no implementations but still raises its event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FreshMvvm;
using IxvaNix.Bypass.Mobile.Core.Interfaces;

namespace IxvaNix.Bypass.Mobile.Core.Implementation.Services
{
    public class AppLifecycleService: IAppLifeCycleService
    {
        /// <summary>
        /// Null until Start runs, and it holds implementation types rather than instances.
        /// </summary>
        private List<TypeInfo> _lifeCycleTypes;

        public event IAppLifeCycleService.LifecycleEvent OnStarted;
        public event IAppLifeCycleService.LifecycleEvent OnForegrounded;
        public event IAppLifeCycleService.LifecycleEvent OnBackgrounded;
        
        public void Start()
        {
            Type AppLifeCycleType = typeof(IAppLifeCycle);

            // Only loaded assemblies whose full name contains "IxvaNix" are scanned. The interface
            // itself is excluded so that only its implementations are collected.
            var appLifeCycleAssemblies = AppDomain.CurrentDomain.GetAssemblies()
                                            .Where(x => x.FullName.Contains("IxvaNix"))
                                            .SelectMany(a => a.DefinedTypes)
                                            .Where(t => AppLifeCycleType.GetTypeInfo().IsAssignableFrom(t) &&
                                                        AppLifeCycleType.GetTypeInfo() != t)
                                            .ToList();
            

            this._lifeCycleTypes = appLifeCycleAssemblies;
            // Implementations run before OnStarted fires, so subscribers see them already started.
            ExecuteForEach(t => t.Start());

            OnStarted?.Invoke();
        }

        public void OnBackground()
        {
            ExecuteForEach(t => t.OnBackground());
            OnBackgrounded?.Invoke();
        }

        public void OnForeground()
        {
            ExecuteForEach(t => t.OnForeground());
            OnForegrounded?.Invoke();
        }

        IEnumerable<IAppLifeCycle> GetAppLifeCycleTasks()
        {
            
            IList<IAppLifeCycle> applifeCycleTasks = new List<IAppLifeCycle>();

            if (_lifeCycleTypes != null)
            {
                foreach (var typeInfo in _lifeCycleTypes)
                {
                    // Resolution happens on every transition, and a result that is not an
                    // IAppLifeCycle is skipped instead of being added.
                    var applifeCycleTypes = FreshIOC.Container.Resolve(typeInfo.AsType()) as IAppLifeCycle;
                    if (applifeCycleTypes != null)
                        applifeCycleTasks.Add(applifeCycleTypes);
                }
            }
            
            return applifeCycleTasks;
        }
        
        /// <summary>
        /// Runs func once per resolved object, in the order of the scanned type list.
        /// </summary>
        void ExecuteForEach(Action<IAppLifeCycle> func)
        {
            foreach (var t in GetAppLifeCycleTasks())
            {
                func.Invoke(t);
            }
        }
        
    }
}

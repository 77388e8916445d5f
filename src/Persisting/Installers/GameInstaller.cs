/*
 * Registers the scene's manager components and scriptable-object managers with the Zenject
 * container. It builds one list of them ordered by EventExecutionOrder, binds that list and its
 * time-tracking subset, then injects each manager.
 */
using MelleVel.Persisting.Base;
using MelleVel.Settings;
using MelleVel.State;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace MelleVel.Persisting.Installers
{
    public class GameInstaller : MonoInstaller
    {
        public List<BaseScriptableObjectSubManager> ScriptableObjects;
        public List<IBaseManager> Managers { get; private set; }
        public override void InstallBindings()
        {
            // Only BasePersistingSubManager components on this installer's own GameObject are
            // collected, and each is bound under its concrete type.
            var SubManagers = transform.GetComponents<BasePersistingSubManager>();
            var SubManagerList = SubManagers.ToList();
            for (int i = 0; i < SubManagerList.Count; i++)
            {
                if (SubManagerList[i] != null)
                {
                    Container.Bind(new Type[]
                    {
                        SubManagerList[i].GetType(),
                    }).FromInstance(SubManagerList[i]);
                }
            }

            // Null slots from the inspector list are dropped, and the field itself is replaced by
            // the filtered list.
            ScriptableObjects = ScriptableObjects.Where(x => x != null).ToList();
            for (int i = 0; i < ScriptableObjects.Count; i++)
            {
                if (ScriptableObjects[i] != null)
                {
                    Container.Bind(new Type[]
                    {
                        ScriptableObjects[i].GetType(),
                    }).FromInstance(ScriptableObjects[i]);

                }
            }


            // Union drops duplicates, and OrderBy is stable. Managers with orders 5, 1, 5 come out
            // with the 1 first, then both 5s in their earlier order.
            this.Managers = SubManagerList.Cast<IBaseManager>().Union(ScriptableObjects.Cast<IBaseManager>()).OrderBy(x => x.EventExecutionOrder).ToList();

            Container.Bind<List<IBaseManager>>().FromInstance(this.Managers);
            Container.Bind<ITrackLocationIndependentTime[]>().FromInstance(this.Managers.Where(x => x is ITrackLocationIndependentTime).Cast<ITrackLocationIndependentTime>().ToArray());
            for (int i = 0; i < this.Managers.Count; i++)
            {
                Container.Inject(this.Managers[i]);
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using MelleVel.Extensions;
using UnityEngine;
using Zenject;

namespace MelleVel.Scenes.Game.Menu
{
    /// <summary>
    /// Keeps views in two lists, active and pooled; a view sits in only one of them at a time.
    /// </summary>
    public class PoolableCardList<T> where T : Behaviour
    {
        protected List<T> mActiveList;
        protected List<T> mPooledList;

        /// <summary>
        /// Created lazily so a new pool works without any setup.
        /// </summary>
        public List<T> ActiveList
        {
            get
            {
                if (mActiveList == null)
                {
                    mActiveList = new List<T>();
                }
                
                return mActiveList;
            }
        }
        
        public List<T> PooledList
        {
            get
            {
                if (mPooledList == null)
                {
                    mPooledList = new List<T>();
                }
                
                return mPooledList;
            }
        }
        
        /// <summary>
        /// Null, views not in the active list, and views already pooled are all ignored, so putting
        /// the same view twice does not add it to the pool twice.
        /// </summary>
        public void Put(T GeneratedCard)
        {
            if (GeneratedCard != null && ActiveList.Contains(GeneratedCard) && !PooledList.Contains(GeneratedCard))
            {
                // The view is deactivated before it moves to the pooled list, so pooled views are
                // always inactive.
                GeneratedCard.SetActiveOptimized(false);
                    
                PooledList.Add(GeneratedCard);
                ActiveList.Remove(GeneratedCard);
            }
        }

        /// <summary>
        /// Pools every active view.
        /// </summary>
        public void PutAll()
        {
            foreach (var GeneratedCard in ActiveList.ToArray())
            {
                Put(GeneratedCard);
            }
        }

        /// <summary>
        /// Reuses a pooled view of the type when there is one, moved last under Parent as a new one
        /// would be (another list may have pooled it), otherwise instantiates Preset under Parent.
        /// The view is left inactive for the caller to set up and show.
        /// </summary>
        public TCard Pull<TCard>(DiContainer Container, TCard Preset, RectTransform Parent) where TCard : T
        {
            var GeneratedCard = PooledList.OfType<TCard>().FirstOrDefault();
            if (GeneratedCard != null)
            {
                PooledList.Remove(GeneratedCard);
                GeneratedCard.transform.SetParent(Parent, false);
                GeneratedCard.transform.SetAsLastSibling();
            }
            else
            {
                GeneratedCard = Container.InstantiatePrefabForComponent<TCard>(Preset, Parent);
                GeneratedCard.SetActiveOptimized(false);
            }

            ActiveList.Add(GeneratedCard);
            return GeneratedCard;
        }
    }
}

/*
 * Groups disposables into numbered branches, each a UniRx CompositeDisposable created on first
 * use, and clears a branch together with every higher-numbered one. The AddTo extension adds a
 * disposable to a branch and returns it for chaining.
 */
using System.Collections.Generic;
using UniRx;

namespace MelleVel.Common
{
    public class CompositeDisposableTree
    {
        protected Dictionary<int, CompositeDisposable> SubDisposables = new Dictionary<int, CompositeDisposable>();

        public void Add<T>(T Disposable, int Branch) where T : System.IDisposable
        {
            if (!SubDisposables.ContainsKey(Branch))
            {
                SubDisposables[Branch] = new CompositeDisposable();
            }
            SubDisposables[Branch].Add(Disposable);  
        }

        public void Clear()
        {
            Clear(0);
        }
        
        /// <summary>
        /// Example: with branches 0, 1 and 2, Clear(1) disposes the contents of 1 and 2 and leaves
        /// 0. Clear() starts from 0, so negative branches survive it, and the branch objects stay
        /// in the dictionary for reuse.
        /// </summary>
        public void Clear(int Branch)
        {
            foreach (var Element in SubDisposables)
            {
                if (Element.Key >= Branch)
                {
                    Element.Value.Clear();
                }
            }
        }
    }
    
    public static class CompositeDisposableTreeExtensions
    {
        public static T AddTo<T>(this T disposable, CompositeDisposableTree container, int branch) where T : System.IDisposable
        {
            if (disposable == null) throw new System.ArgumentNullException("disposable");
            if (container == null) throw new System.ArgumentNullException("container");

            container.Add(disposable, branch);
            return disposable;
        }
    }
}

/*
 * List whose GetByIndex returns the default value, rather than throwing, for an index at or beyond
 * Count.
 */
using System.Collections.Generic;

namespace MelleVel.Collections
{
    public class BaseListCollection<TState> : List<TState> {
        public BaseListCollection(){
            
        }

        public virtual TState GetByIndex(int index) {
            if (Count > index) {
				return this[index];
			}

            return default(TState);
		}
    }
}

/*
 * Dictionary with virtual add and lookup hooks. GetByKey returns the default value for a missing
 * key instead of throwing. AddItems builds each value with the given function and adds it through
 * AddItem, so a duplicate key throws and stops the loop partway.
 */
using System;
using System.Collections.Generic;
using UniRx;

namespace MelleVel.Collections
{
    public class BaseDictionaryCollection<TKey, TValue> : Dictionary<TKey, TValue> {
        public BaseDictionaryCollection(){
            
        }

        public virtual TValue GetByKey(TKey index) {
			if (ContainsKey(index)) {
				return this[index];
			}

            return default(TValue);
		}

        public virtual void AddItem(TKey key, TValue data) {
            Add(key, data);
        }

        public virtual void AddItems(Func<TKey, TValue> Call, List<TKey> Keys) {
            Keys.ForEach(Key => {
                TValue item = Call(Key);
                AddItem(Key, item);
            });
        }
    }
}

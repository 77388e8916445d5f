/*
 * Picks items at random in proportion to integer weights. Each item gets a contiguous range of
 * integers sized by its Chance, laid end to end up to the total of all weights. A roll from 1 to
 * that total picks the item whose range holds it. The range table is built lazily and discarded by
 * every change to the list, so it is rebuilt on the next draw.
 */
namespace MelleVel.Settings.Helper
{
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;

    public class StackConfigurationItem
    {
        public int Index;
        /// <summary>
        /// Inclusive bounds of the rolls that select the item at Index. An item with Chance 0 gets
        /// a MinRange one above its MaxRange and can never be rolled.
        /// </summary>
        public int MinRange;
        public int MaxRange;
    }
    public class StackConfiguration
    {
        public int ItemCount;
        public StackConfigurationItem[] ChanceRanges;
        /// <summary>
        /// Total of all chances; rolls run from 1 up to this value.
        /// </summary>
        public int ChanceSum;
    }
    public class ChanceStackRequestItem<T>
    {
        public T Item;
        /// <summary>
        /// A relative weight, not a percentage; only its share of the total matters.
        /// </summary>
        public int Chance;
    }
    public class ChanceStackRequest<T>
    {
        protected List<ChanceStackRequestItem<T>> List
        {
            get
            {
                if (mList == null)
                {
                    mList = new List<ChanceStackRequestItem<T>>();
                }
                return mList;
            }
        }

        protected StackConfiguration StackConfiguration
        {
            get
            {
                if (mStackConfiguration == null)
                {
                    mStackConfiguration = GenerateStackConfiguration();
                }
                return mStackConfiguration;
            }
        }
        public int Count { get { return List.Count; } }
        public ChanceStackRequestItem<T> GetChanceItemByStack()
        {
            if (Count == 0)
            {
                return null;
            }
            // A single item is returned without rolling, whatever its chance.
            if (Count == 1)
            {
                return List[0];
            }
            int ChosenIndex = 0;
            // Random.Range with ints excludes its upper bound, hence the +1. With ranges 1–3, 4–4
            // and 5–10, a roll of 4 picks the second item.
            int Chance = UnityEngine.Random.Range(1, StackConfiguration.ChanceSum + 1);
            StackConfigurationItem RangeItem = StackConfiguration.ChanceRanges.FirstOrDefault(x => x.MinRange <= Chance && x.MaxRange >= Chance);
            // If no range holds the roll, the first item is returned.
            if (RangeItem != null)
            {
                ChosenIndex = RangeItem.Index;
            }

            return List[ChosenIndex];
        }

        /// <summary>
        /// Draws without repetition. Each picked item is removed from this request, so later draws
        /// and later calls can't return it again. Count is clamped to the items left. Example: 3
        /// items and a Count of 5 give all 3 in weighted random order and leave the request empty.
        /// </summary>
        public List<T> GetChanceItemsByStack(int Count)
        {
            List<ChanceStackRequestItem<T>> Copy = List;
            List<T> ReturnList = new List<T>();
            if (Copy.Count < Count)
            {
                Count = Copy.Count;
            }
            for (int i = 0; i < Count; i++)
            {
                ChanceStackRequestItem<T> Item = GetChanceItemByStack();
                ReturnList.Add(Item.Item);
                Remove(Item);
            }
            return ReturnList;
        }

        protected List<ChanceStackRequestItem<T>> mList;
        protected StackConfiguration mStackConfiguration;


        /// <summary>
        /// Example: chances 3, 1 and 6 give ranges 1–3, 4–4 and 5–10, with a ChanceSum of 10.
        /// </summary>
        protected StackConfiguration GenerateStackConfiguration()
        {
            List<ChanceStackRequestItem<T>> Copy = List;
            StackConfiguration P = new StackConfiguration();
            P.ItemCount = Copy.Count;
            P.ChanceSum = Copy.Select(x => x.Chance).Sum();
            P.ChanceRanges = new StackConfigurationItem[P.ItemCount];
            int CurrentChanceSum = 0;
            for (int i = 0; i < P.ItemCount; i++)
            {
                int Chance = Copy[i].Chance;
                int Total = CurrentChanceSum + Chance;
                P.ChanceRanges[i] = new StackConfigurationItem()
                {
                    Index = i,
                    MinRange = CurrentChanceSum + 1,
                    MaxRange = Total
                };
                CurrentChanceSum += Chance;
            }
            return P;
        }
        /// <summary>
        /// Called by every mutator so that draws never use ranges built for an older list.
        /// </summary>
        protected void RefreshStackConfiguration()
        {
            mStackConfiguration = null;
        }
        public void Clear()
        {
            List.Clear();
            RefreshStackConfiguration();
        }

        public void AddRange(IEnumerable<ChanceStackRequestItem<T>> Items)
        {
            List.AddRange(Items);
            RefreshStackConfiguration();
        }
        public void Add(ChanceStackRequestItem<T> Item)
        {
            List.Add(Item);
            RefreshStackConfiguration();
        }

        public void Remove(ChanceStackRequestItem<T> Item)
        {
            List.Remove(Item);
            RefreshStackConfiguration();
        }
    }
}

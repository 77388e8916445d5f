/*
 * Tracks one business's per-player state: which pieces are collected, the rarity tier that follows
 * from them, the multipliers that tier grants, and a list of friend ids. The collected flags sit
 * in one array laid out in tier blocks, in the order Common, Uncommon, Rare, Elite, Legendary,
 * with each block sized by the business setting looked up by Key. RecalculateRarityMultiplier
 * derives the tier and the next tier's piece indexes from that array and replaces
 * BusinessTreeState, which is otherwise built lazily on first read. SetPieceCollected marks one
 * piece, recalculates, and asks the location to refresh only when the tier changes. The injected
 * managers must be set before any of these members run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Achievement;
using MelleVel.DataTypes;
using MelleVel.State.Base;
using Newtonsoft.Json;
using MelleVel.Settings;
using MelleVel.Settings.Elements;
using MelleVel.Settings.Elements.Pieces;
using MelleVel.Dependency;
using Zenject;

namespace MelleVel.State.Elements
{
	public class BusinessState : BaseBonusCardsContainer
	{
		/// <summary>
		/// One flag per piece index across all tiers; GetPiecesCollected creates it or pads it to
		/// the current tree length before it is used.
		/// </summary>
		[JsonProperty("piecesCollected2")]
		public bool[] mPiecesCollected;
		
		[NonSerialized, Inject, JsonIgnore]
		protected GameSettingsManager GameSettingsManager;

		[NonSerialized, Inject, JsonIgnore]
		protected AchievementManager AchievementManager;

		[JsonProperty("friendsCount")]
		protected ReactiveInt mFriendsCount;

		[NonSerialized, Inject, JsonIgnore]
		protected DependencyManager DependencyManager;

		[JsonProperty("friendsList")]
		protected List<string> mFriendsFarming;
		
		[JsonProperty("key")]
		public string Key { get ; set ; }

		[JsonProperty("rarityProfitMultiplier")]
		protected float mRarityProfitMultiplier { get ; set ; }

		[JsonIgnore]
		public float RarityProfitMultiplier
		{
			get
			{
				// A stored 0, which is the float default when the JSON lacks the field, reads as
				// 1, so the multiplier never lowers profit.
				if (mRarityProfitMultiplier < 1f)
				{
					return 1f;
				}
				return mRarityProfitMultiplier;
			}
			set
			{
				mRarityProfitMultiplier = value;
			}
		}

		[JsonProperty("rarityDurationMultiplier")]
		protected float mRarityDurationMultiplier { get ; set ; }

		[JsonIgnore]
		public float RarityDurationMultiplier
		{
			get
			{
				// Same floor as the profit multiplier: any stored value below 1 reads as 1.
				if (mRarityDurationMultiplier < 1f)
				{
					return 1f;
				}
				return mRarityDurationMultiplier;
			}
			set
			{
				mRarityDurationMultiplier = value;
			}
		}
		
		[JsonProperty("businessTreeState")]
		protected BusinessTreeState mBusinessTreeState{ get ; set ; }
		[JsonIgnore]
		public BusinessTreeState BusinessTreeState
		{
			get
			{
				// The first read runs the full recalculation, which also resets both rarity
				// multipliers and reports the tier to the achievement processor.
				if(mBusinessTreeState == null)
				{
					RecalculateRarityMultiplier();
				}
				return mBusinessTreeState;
			}
		}

		[JsonIgnore]
		public ReactiveInt FriendsCount
		{
			get
			{
				// Created on demand, so a state loaded without this field still gets a counter
				// starting at 0.
				if(mFriendsCount == null)
				{
					mFriendsCount = new ReactiveInt(0);
				}
				return mFriendsCount;
			}
		}
		
		[JsonIgnore]
		public List<string> FriendsFarming
		{
			get
			{
				if(mFriendsFarming == null)
				{
					mFriendsFarming = new List<string>();
				}
				return mFriendsFarming;
			}
		}
		
		/// <summary>
		/// Appends only ids not already in FriendsFarming, then sets FriendsCount to the list size.
		/// Repeats inside ToArr itself are kept: existing [a] with input [a,b,b] removes a, appends
		/// [b,b], and gives a count of 3.
		/// </summary>
		public void AddFriends(string[] ToArr)
		{
			List<string> NewItems = ToArr.ToList();
			List<string> ExistsItem = FriendsFarming.Intersect(NewItems).ToList();
			NewItems.RemoveAll(x => ExistsItem.Contains(x));
			this.FriendsFarming.AddRange(NewItems);
			this.FriendsCount.Value = FriendsFarming.Count();
		}

		/// <summary>
		/// The base class gets the booster first; this class handles AddProductLevel only when the
		/// base reports false.
		/// </summary>
		public override bool ApplyBooster(Booster Boost)
		{
			bool result = base.ApplyBooster(Boost);
			if(result)
			{
				return true;
			}

			switch (Boost.BoosterType)
			{
				case BoosterTypes.AddProductLevel:
					this.PlaySound("OnAddToStackCardPurchase");
					float BoosterEffect = Boost.BoosterEffect;
					// Every unlocked, assigned plot in the current location that runs this
					// business gets the levels. Convert.ToInt32 rounds to the nearest integer with
					// ties to even, so 2.6 gives 3 and 2.5 gives 2.
					this.PlayerStateManager.CurrentLocationState.Plots.Where(plot => plot.IsUnlockedAndAssigned() && plot.PlotBusinessState.BusinessKey == this.Key).Select(plot => plot.PlotBusinessState).ToList().ForEach(delegate(PlotBusinessState plotBusinessState)
					{
						plotBusinessState.AddLevels(Convert.ToInt32(BoosterEffect));
					});
					return true;
				default:
					// At this point result is false, so unhandled booster types report false.
					return result;
			}
		}

		public void RecalculateRarityMultiplier()
		{
			bool[] Collected = this.GetPiecesCollected();
			// The tier blocks are consecutive slices of the flag array. With counts Common 3,
			// Uncommon 2, Rare 2, Elite 1 and Legendary 1, Common covers 0–2, Uncommon 3–4, Rare
			// 5–6, Elite 7 and Legendary 8.
			List<IndexedElement<int, bool>> CommonPieces = Collected.Select((bool e, int i) => new IndexedElement<int, bool>(i, e)).Take(BusinessSetting.Pieces.Common.Pieces).ToList();
			List<IndexedElement<int, bool>> UncommonPieces = Collected.Select((bool e, int i) => new IndexedElement<int, bool>(i, e)).Skip(BusinessSetting.Pieces.Common.Pieces).Take(BusinessSetting.Pieces.Uncommon.Pieces).ToList();
			List<IndexedElement<int, bool>> RarePieces = Collected.Select((bool e, int i) => new IndexedElement<int, bool>(i, e)).Skip(BusinessSetting.Pieces.Common.Pieces).Skip(BusinessSetting.Pieces.Uncommon.Pieces).Take(BusinessSetting.Pieces.Rare.Pieces).ToList();
			List<IndexedElement<int, bool>> ElitPieces = Collected.Select((bool e, int i) => new IndexedElement<int, bool>(i, e)).Skip(BusinessSetting.Pieces.Common.Pieces).Skip(BusinessSetting.Pieces.Uncommon.Pieces).Skip(BusinessSetting.Pieces.Rare.Pieces).Take(BusinessSetting.Pieces.Elite.Pieces).ToList();
			List<IndexedElement<int, bool>> LegendaryPieces = Collected.Select((bool e, int i) => new IndexedElement<int, bool>(i, e)).Skip(BusinessSetting.Pieces.Common.Pieces).Skip(BusinessSetting.Pieces.Uncommon.Pieces).Skip(BusinessSetting.Pieces.Rare.Pieces).Skip(BusinessSetting.Pieces.Elite.Pieces).Take(BusinessSetting.Pieces.Legendary.Pieces).ToList();

			int AllLegendaryCollectedCount = LegendaryPieces.Where(p => p.Element).Count();
			int AllElitCollectedCount = ElitPieces.Where(p => p.Element).Count();
			int AllRareCollectedCount = RarePieces.Where(p => p.Element).Count();
			int AllUncommonCollectedCount = UncommonPieces.Where(p => p.Element).Count();
			int AllCommonCollectedCount = CommonPieces.Where(p => p.Element).Count();

			List<int> LegendaryIndexes = LegendaryPieces.Select(e => e.Index).ToList();
			List<int> ElitIndexes = ElitPieces.Select(e => e.Index).ToList();
			List<int> RareIndexes = RarePieces.Select(e => e.Index).ToList();
			List<int> UncommonIndexes = UncommonPieces.Select(e => e.Index).ToList();
			List<int> CommonIndexes = CommonPieces.Select(e => e.Index).ToList();

			BusinessTreeTypes RarityType;
			List<int> NextLeToUnlockPiecesIndexes;
			// Tiers are tested from the top, and each test checks only its own block. A complete
			// Legendary block therefore wins even when lower blocks have gaps, and a tier
			// configured with 0 pieces matches at once because 0 == 0.
			if(LegendaryPieces.Count() == AllLegendaryCollectedCount)
			{
				RarityType = BusinessTreeTypes.Legendary;
				NextLeToUnlockPiecesIndexes = null;
			}
			else if(ElitPieces.Count() == AllElitCollectedCount)
			{
				RarityType = BusinessTreeTypes.Elite;
				NextLeToUnlockPiecesIndexes = LegendaryIndexes;
			}
			else if(RarePieces.Count() == AllRareCollectedCount)
			{
				RarityType = BusinessTreeTypes.Rare;
				NextLeToUnlockPiecesIndexes = ElitIndexes;
			}
			else if(UncommonPieces.Count() == AllUncommonCollectedCount)
			{
				RarityType = BusinessTreeTypes.Uncommon;
				NextLeToUnlockPiecesIndexes = RareIndexes;
			}
			else if(CommonPieces.Count() == AllCommonCollectedCount)
			{
				RarityType = BusinessTreeTypes.Common;
				NextLeToUnlockPiecesIndexes = UncommonIndexes;
			}
			else
			{
				RarityType = BusinessTreeTypes.Locked;
				NextLeToUnlockPiecesIndexes = CommonIndexes;
			}
				
			// When GetByTreeType returns null for the tier, both multipliers fall back to a
			// neutral 1.
			BusinessPiecesRaritySetting PiecesCollectionSetting = BusinessSetting.Pieces.GetByTreeType(RarityType);
			if (PiecesCollectionSetting != null)
			{
				RarityProfitMultiplier = PiecesCollectionSetting.GetProfitMultiplier();
				RarityDurationMultiplier = PiecesCollectionSetting.GetDurationMultiplier();
			}
			else
			{
				RarityProfitMultiplier = 1f;
				RarityDurationMultiplier = 1f;
			}

			// A new object replaces the old one on every call, so a reference taken before this
			// call keeps the old tier and indexes.
			BusinessTreeState NewTreeState = DependencyManager.Create<BusinessTreeState>();
			NewTreeState.BusinessKey = Key;
			NewTreeState.CurrentRarity = RarityType;
			NewTreeState.NextLevelPiecesIndexes = NextLeToUnlockPiecesIndexes;

			this.mBusinessTreeState = NewTreeState;
			
			// The tier is reported on every recalculation, including the lazy first read, not only
			// when it changes.
			AchievementManager.Processor.OnStrainUnlocked(this.mBusinessTreeState.CurrentRarity);
		}
		
		/// <summary>
		/// Returns the stored array itself, so a write into it, as SetPieceCollected does, changes
		/// state directly. Its length is at least the sum of the tier counts. A longer stored array
		/// is kept as it is, and when no setting is found the stored flags are replaced by an empty
		/// array.
		/// </summary>
		public bool[] GetPiecesCollected()
		{
			if(BusinessSetting != null)
			{
				int LengthOfThisTree = BusinessSetting.Pieces.Common.Pieces + 
										BusinessSetting.Pieces.Uncommon.Pieces +
										BusinessSetting.Pieces.Rare.Pieces +
										BusinessSetting.Pieces.Elite.Pieces +
										BusinessSetting.Pieces.Legendary.Pieces;
				
				if(this.mPiecesCollected == null)
				{
					this.mPiecesCollected = new bool[LengthOfThisTree];
				}
				int LengthOfCollection = this.mPiecesCollected.Length;
				if(LengthOfCollection < LengthOfThisTree)
				{
					// For example, 7 stored flags and a tree of 9 append two false entries,
					// keeping the existing positions.
					int DifferenceAmount = LengthOfThisTree - LengthOfCollection;
					List<bool> list = this.mPiecesCollected.ToList<bool>();
					for(int i = 0; i < DifferenceAmount; i++)
					{
						list.Add(false);
					}
					this.mPiecesCollected = list.ToArray();
				}
			}
			else
			{
				this.mPiecesCollected = new bool[0];
			}
			return this.mPiecesCollected;
		}

		public void SetPieceCollected(BusinessGachaPiece PieceFound)
		{
			// Reading BusinessTreeState first builds it if needed, so state1 holds the tier from
			// before this piece. A PieceIndex outside the array throws IndexOutOfRangeException on
			// the next line.
			BusinessTreeTypes state1 = this.BusinessTreeState.CurrentRarity;
			this.GetPiecesCollected()[PieceFound.PieceIndex] = true;
			this.RecalculateRarityMultiplier();
			BusinessTreeTypes state2 = this.BusinessTreeState.CurrentRarity;
			if(state1 != state2)
			{
				this.LocationState.RefreshStrainStatus();
			}
		}

		public int TotalPiecesCount()
		{
			// All three counts cover only the next tier's pieces. At Legendary
			// NextLevelPiecesIndexes is null, so each returns 0.
			if(this.BusinessTreeState.NextLevelPiecesIndexes != null)
			{
				return this.BusinessTreeState.NextLevelPiecesIndexes.Count();
			}
			return 0;
		}

		public int UnlockedPiecesCount()
		{
			if(this.BusinessTreeState.NextLevelPiecesIndexes != null)
			{
				// Filters by array position: index i counts when it belongs to the next tier's
				// indexes and its flag is set.
				return this.GetPiecesCollected().Where((bool e, int i) => this.BusinessTreeState.NextLevelPiecesIndexes.Contains(i) && e).Count();
			}
			return 0;
		}

		public int LockedPiecesCount()
		{
			if(this.BusinessTreeState.NextLevelPiecesIndexes != null)
			{
				return this.GetPiecesCollected().Where((bool e, int i) => this.BusinessTreeState.NextLevelPiecesIndexes.Contains(i) && !e).Count();
			}
			return 0;
		}


		[JsonIgnore]
		protected BusinessSetting mBusinessSetting { get; set; }
		[JsonIgnore]
		public BusinessSetting BusinessSetting
		{
			get
			{
				// Looked up by Key once and cached; a null result is looked up again on every
				// read.
				if(mBusinessSetting == null)
				{
					mBusinessSetting = GameSettingsManager.GetBusinessSetting(Key);
				}
				
				return mBusinessSetting;
			}
		}
		
		[JsonIgnore]
		protected GrowLocationState LocationState
		{
			get
			{
				// Resolved on each access from the setting's LocationId, which need not be the
				// current location.
				return this.PlayerStateManager.GetLocationState(BusinessSetting.LocationId);
			}
		}
	}
}

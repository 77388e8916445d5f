/*
 * Holds the business states and returns the one for a key, creating, registering and adding a new
 * state when none matches, so GetByKey never returns null. Construct must supply the factory
 * before GetByKey runs.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using MelleVel.Collections;
using MelleVel.Utils.Attributes;
using Zenject;
using MelleVel.Dependency;

namespace MelleVel.State.Elements
{
	[ListDefination("BusinessStateCollection", typeof(BusinessState))]
	public class BusinessStateCollection : BaseListCollection<BusinessState>
	{
		[JsonIgnore, NonSerialized]
		protected DependencyManager DependencyManager;
		
		public BusinessState GetByKey(string key)
		{
			BusinessState Business = this.Where(x => x.Key == key).FirstOrDefault();
			if(Business == null)
			{
				Business = DependencyManager.Create<BusinessState>();
				Business.Key = key;
				this.Add(Business);
			}
			return Business;
		}
		
		[Inject]
		public void Construct(DependencyManager dependencyManager)
		{
			this.DependencyManager = dependencyManager;
		}
	}
}

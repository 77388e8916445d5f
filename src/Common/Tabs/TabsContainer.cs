using System.Linq;
using UnityEngine;

namespace MelleVel.Common.Tabs
{
	/// <summary>
	/// Shows the content of the selected tab among the TabItems below it and hides the others.
	/// </summary>
	public class TabsContainer : MonoBehaviour
	{
		public TabItem SelectedTab { get; protected set; }

		public void SetTab(TabItem Tab)
		{
			if (Tab == null || !Tab.IsEnabled)
			{
				return;
			}
			this.SelectedTab = Tab;
			foreach (var Item in this.GetComponentsInChildren<TabItem>(true))
			{
				Item.SetSelected(Item == Tab);
			}
		}

		/// <summary>
		/// Selects the tab whose Key, or else whose object name, is Name.
		/// </summary>
		public void SetTab(string Name)
		{
			var Tabs = this.GetComponentsInChildren<TabItem>(true);
			this.SetTab(Tabs.FirstOrDefault(x => x.Key == Name) ?? Tabs.FirstOrDefault(x => x.name == Name));
		}
	}
}

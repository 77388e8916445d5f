using UnityEngine;
using UnityEngine.UI;

namespace MelleVel.Common.Tabs
{
	/// <summary>
	/// One tab of a TabsContainer: its button, and the content shown while it is selected. A
	/// disabled tab hides its button and can't be selected.
	/// </summary>
	public class TabItem : MonoBehaviour
	{
		public string Key;
		public Button Button;
		public GameObject Content;

		protected bool mIsEnabled = true;

		public bool IsEnabled
		{
			get { return this.mIsEnabled; }
			set
			{
				this.mIsEnabled = value;
				this.gameObject.SetActive(value);
			}
		}

		public void OnTabClicked()
		{
			var Container = this.GetComponentInParent<TabsContainer>();
			if (Container != null)
			{
				Container.SetTab(this);
			}
		}

		public void SetSelected(bool Selected)
		{
			if (this.Content != null)
			{
				this.Content.SetActive(Selected);
			}
			if (this.Button != null)
			{
				this.Button.interactable = !Selected;
			}
		}
	}
}

/*
 * Base for selectable location cards: a card shows its title and icon and switches between an
 * available and an unavailable container. By default a location can be visited when its LocationID
 * differs from PlayerStateManager.CurrentLocationID. Clicks reach OnClicked only while the
 * location can be visited, so subclasses supply LocationID and OnClicked and may override the
 * availability rules.
 */
using System;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using MelleVel.Extensions;
using MelleVel.Localization;
using MelleVel.State;

namespace MelleVel.Location.Popups
{
	public abstract class BaseLocationCard : MonoBehaviour
	{
		public				TextMeshProUGUI 		TextTitle;
		public				Image 					ImageIcon;
		public				GameObject				ContainerAvailable;
		public				GameObject				ContainerNotAvailable;
		
		protected			LocationManager			LocationManager;
		protected			PlayerStateManager		PlayerStateManager;

		[Inject]
		public void Construct(LocationManager locationManager, PlayerStateManager playerStateManager)
		{
			this.LocationManager	= locationManager;
			PlayerStateManager		= playerStateManager;
			
		}

		protected virtual bool		CanVisitLocation
		{
			get{ return !IsCurrentLocation;}
		}

		protected virtual bool		IsCurrentLocation
		{
			get{ return PlayerStateManager.CurrentLocationID == LocationID;}
		}

		protected abstract string		LocationID					{ get; }

		protected virtual void		SetIcon( Sprite pIcon)
		{
			// A null icon leaves the current sprite and its visibility untouched.
			if (ImageIcon != null && ImageIcon.gameObject != null && pIcon != null)
			{
				ImageIcon.sprite = pIcon;
				ImageIcon.SetActiveOptimized(true);
			}
		}

		public void					SetTitle( string Title)
		{
			TextTitle.SetLocalText(Title);
		}
		
		protected virtual void		Setup()
		{
		}

		protected virtual void		Refresh()
		{
			RefreshAvailabilityContainers();
		}

		public virtual void			OnClicked()
		{
		}

		protected void				ClearSubcriber( IDisposable Subscriber)
		{
			if (	Subscriber != null)
			{
				Subscriber.Dispose();
			}
		}

		protected virtual void		SetAvailability( bool Availability)
		{
			ContainerAvailable		.SetActiveOptimized(	Availability);
			ContainerNotAvailable	.SetActiveOptimized(	!Availability);
		}

		protected void				RefreshAvailabilityContainers()
		{
			SetAvailability( CanVisitLocation);
		}
		
		public void					CardClicked()
		{
			// Ignores clicks on the current location or one a subclass marks as unavailable.
			if (CanVisitLocation)
			{
				OnClicked();
			}
		}
	}
}

/*
 * Turns touch or mouse input into game interactions on each OnTouched call. Screen positions are
 * projected through the main camera and hit-tested with a 2D raycast on the interactable layer.
 * The hits are resolved to IInteractable components and sorted by priority. Across calls it
 * remembers which objects were already touched in the current gesture, so each gets Interact once
 * and Clicked on a down-then-up sequence. It disables the current EventSystem while such an object
 * lies under UI, and restores it once no input remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelleVel.Common.Interfaces;
using MelleVel.GameTime;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MelleVel.Scenes.Game.Controllers
{
  public class TouchController : MonoBehaviour
  {
    public TrailRenderer TrailCursorRenderer;
    public int InteractableLayer;
    /// <summary>
    /// Input state recorded when an object was last newly touched; it is compared with the current
    /// state to detect a click.
    /// </summary>
    protected InputStates mLastTouchedState;
    
    public long TimeLastInteraction = 0;

    /// <summary>
    /// Objects already sent Interact during the current gesture; cleared when the touch ends or
    /// hits nothing.
    /// </summary>
    protected List<IInteractable> LastTouched = new List<IInteractable>();
    protected List<EventSystem> DisabledEventSystem = new List<EventSystem>();
    

    /// <summary>
    /// Zero until the first interaction is recorded; after that, the elapsed TimeManager time since
    /// it.
    /// </summary>
    public long TimeSinceLastInteraction
    {
      get
      {
        if (TimeLastInteraction > 0)
        {
          var currentTime =  GameTime.TimeManager.Time;
          var timeSinceLastInteraction = currentTime-TimeLastInteraction;
          return timeSinceLastInteraction;
        }
        return 0;
      }
    }
    
    public void OnEnable()
    {
      InteractableLayer = LayerMask.NameToLayer("Gameplay Interactable");
      TrailCursorRenderer.sortingLayerName = "Gameplay [Trail]";
    }

    public Touch[] GetTouches()
    {
      // Real touches take precedence, and the mouse is read only when there are none.
      if (Input.touches.Length > 0)
      {
        return Input.touches;
      }
      else if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0))
      {
        // A held mouse button maps to Moved, a press frame to Began and a release frame to Ended,
        // yielding a single synthetic touch.
        TouchPhase Phase = TouchPhase.Moved;
        if(Input.GetMouseButtonDown(0))
        {
          Phase = TouchPhase.Began;
        }
        else if (Input.GetMouseButtonUp(0))
        {
          Phase = TouchPhase.Ended;
        }
        
        return new Touch[] {new Touch() { phase = Phase, position = Input.mousePosition } };
      }
      return new Touch[]{};
    }
    
    public Vector3 GetWorldPosition(Vector2 ScreenPosition)
    {
      Vector3 worldPosition = Camera.main.ScreenToWorldPoint(ScreenPosition);   
      return worldPosition;
    }

    public IInteractable[] GetTouchedObject(Vector3 WorldPosition)
    {
      // A zero direction makes this a point query, returning every collider under the position on
      // the interactable layer.
      var targets = Physics2D.RaycastAll(new Vector2(WorldPosition.x, WorldPosition.y), Vector2.zero, Mathf.Infinity,1 << InteractableLayer);
      // Hits with no IInteractable on themselves or a parent are dropped; the rest are ordered
      // from highest priority down, with objects that have no priority counted as 0.
      return targets
        .Where(x => x.collider != null && x.transform != null).Select(x => GetInteractable(x.transform)).Where(x => x != null)
        .OrderByDescending(x => GetPriority(x)).ToArray();
    }

    protected IInteractable GetInteractable(Transform Item)
    {
      var interactable = Item.GetComponent<IInteractable>();
      if (interactable == null)
      {
        interactable = Item.GetComponentInParent<IInteractable>();
      }
      return interactable;
    }
    
    public bool OnTouched(GameInterfaceType GameMode)
    {
      var Touches = GetTouches();
      // No input means the gesture is over, so any EventSystem disabled during it is re-enabled.
      if (Touches.Length == 0)
      {
        RevertEventSystem();
        return false;
      }

      LastTouchPosition = Touches.FirstOrDefault().position;
      TimeLastInteraction = TimeManager.Time;
      if (GameMode == GameInterfaceType.Gameplay || GameMode == GameInterfaceType.Harvesting 
                                                 || GameMode == GameInterfaceType.Friends
                                                 || GameMode == GameInterfaceType.PlotUpgrades)
      {
        // In these modes only the first touch is used.
        var Touch = Touches[0];
        if (Touch.phase == TouchPhase.Began || Touch.phase == TouchPhase.Moved || Touch.phase == TouchPhase.Ended)
        {
          var State = Touch.GetInputState();
          var WorldPoint = GetWorldPosition(Touch.position);
          if (GameMode == GameInterfaceType.Gameplay || GameMode == GameInterfaceType.Harvesting)
            TrailCursorRenderer.transform.position = WorldPoint;
          var Object = GetTouchedObject(WorldPoint);
          if (Object.Length > 0)
          {
            bool IgnoreAll = false;
            for (int TouchedIndex = 0; TouchedIndex < Object.Length; TouchedIndex++)
            {
              var Item = Object[TouchedIndex];
              // An object that skips others stops the loop after it is handled, so lower-priority
              // objects under it receive nothing.
              IgnoreAll = GetSkipOtherInteractable(Item);
              DisableEventSystem(Item);
              // A new object gets Interact and is remembered; a remembered one gets only Clicked,
              // and only when the recorded state is Down and the current one is Up.
              if (!LastTouched.Contains(Item))
              {
                Item.Interact(State, GameMode);
                LastTouched.Add(Item);
                mLastTouchedState = State;
              } else if (mLastTouchedState == InputStates.Down && State == InputStates.Up)
              {
                Item.Clicked(GameMode);
              }
              
              if(IgnoreAll)
                break;
            }
          }
          else
          {
            LastTouched.Clear();
          }
        }

        if (Touch.phase == TouchPhase.Ended)
        {
          LastTouched.Clear();
        }
      }
      else if (GameMode == GameInterfaceType.Planting)
      {
        // Planting handles every touch and sends Interact to every hit object, with no priority
        // skipping or gesture tracking.
        for (int TouchIndex = 0; TouchIndex < Touches.Length; TouchIndex++)
        {
          var Touch = Touches[TouchIndex];
          var State = Touch.GetInputState();
          var WorldPoint = GetWorldPosition(Touch.position);
          var Object = GetTouchedObject(WorldPoint);

          foreach (var Item in Object)
          {
            Item.Interact(State, GameInterfaceType.Planting);
          }
        }
      }

      // Returns false only when there was no input at all; in other modes the position and time
      // are still recorded.
      return true;
    }
    
    public Vector2 LastTouchPosition
    {
      get;
      private set;
    }
    
    protected void RevertEventSystem()
    {
      if (DisabledEventSystem.Count > 0)
      {
        DisabledEventSystem.ForEach(ActiveSystem => ActiveSystem.enabled = true);
        DisabledEventSystem.Clear();
      }
    }

    protected void DisableEventSystem(IInteractable TouchedObject)
    {
      if (TouchedObject == null)
      {
        return;
      }
      if (!TouchedObject.DisableUIWhenClicked)
      {
        return;
      }
      
      var CurrentEventSystem = EventSystem.current;
      if (CurrentEventSystem == null)
      {
        return;
      }
      
      // The EventSystem is turned off only when the pointer is over a UI object, and it is kept so
      // RevertEventSystem can turn it back on.
      if (CurrentEventSystem.IsPointerOverGameObject())
      {
        CurrentEventSystem.enabled = false;
        DisabledEventSystem.Add(CurrentEventSystem);
      }
    }

    protected int GetPriority(IInteractable Element)
    {
      if (Element is IInteractablePriority)
        return (Element as IInteractablePriority).Priority;
      return 0;
    }

    protected bool GetSkipOtherInteractable(IInteractable Element)
    {
      if (Element is IInteractablePriority)
        return (Element as IInteractablePriority).DoesSkipOtherInteractable;
      return false;
    }
    
  }
}

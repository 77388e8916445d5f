/*
 * Walks the player through tutorial steps, one child of StepContentRoot at a time. CurrentStep is
 * 1-based, and only the child at index CurrentStep−1 is shown. Advancing past the last child
 * closes the tutorial and marks it as seen.
 */
using MelleVel.DestinationEvent.Popups;
using UnityEngine;
namespace MelleVel.Scenes.Game.Popups.DestinationEvent
{
    public class DestinationEventTutorial : BaseDestinationEventPopup
    {

        public int CurrentStep;

        public Transform StepContentRoot;


        public void OnEnable()
        {
            GoToNextStep();
        }

        public void OnButtonClicked()
        {
            GoToNextStep();
        }

        public void GoToNextStep()
        {
            // Starting from 0, the first call on enable shows step 1. With 3 children the fourth
            // call reaches 4 > 3 and closes, and with no children the first call closes at once.
            CurrentStep++;
            int TotalSteps = StepContentRoot.childCount;
            if (CurrentStep > TotalSteps)
            {
                Close();
            }
            else
            {
                for (int i = 0; i < TotalSteps; i++)
                {
                    Transform StepItem = StepContentRoot.GetChild(i);
                    int StepNumber = i + 1;
                    StepItem.gameObject.SetActive(StepNumber == CurrentStep);
                }
            }
        }

        public void Close()
        {
            // Resetting to 0 makes the next enable start again at step 1.
            EventSetting.EventState.HasSeenTutorial = true;
            CurrentStep = 0;
            ManualHide();
        }

    }

}

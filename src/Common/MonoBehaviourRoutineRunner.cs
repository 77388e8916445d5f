/*
 * Runs plain IEnumerator routines itself, one step per frame from Update, instead of as Unity
 * coroutines; subclasses queue them with ExecuteRoutine.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
namespace MelleVel.Common {
    public class Routine {
        public Routine(IEnumerator Task) {
            this.Task = Task;
        }
        public IEnumerator Task { get; protected set; }
        public bool IsCompleted { get; set; }
    }

    public class MonoBehaviourRoutineRunner : MonoBehaviour {

        private List<Routine> mRoutines;

        protected List<Routine> Routines {
            get {
                if(mRoutines == null)
                    mRoutines = new List<Routine>();
                return mRoutines;
            }
        }

        public virtual void Update() {
            // Walking backwards lets finished routines be removed without skipping the next one.
            // Yielded values are never read, so each yield waits exactly one frame.
            for(int i = Routines.Count -1; i >= 0; --i) {
                var routine = Routines[i];
                if(!routine.IsCompleted && !routine.Task.MoveNext()) {
                    routine.IsCompleted = true;
                    Routines.RemoveAt(i);
                }
            }
        }

        protected void ExecuteRoutine(Routine Routine) {
            Routines.Add(Routine);
        }
    }
}

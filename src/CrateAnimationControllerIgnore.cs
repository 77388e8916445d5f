using UnityEngine;

/// <summary>
/// Sits on objects that share the crate's animation clips but have no crate controller, so their
/// OnCrateAppeared event still finds a receiver.
/// </summary>
public class CrateAnimationControllerIgnore : MonoBehaviour
{
    private void OnCrateAppeared()
    {
        // This function needs to exist to ignore the function defined in CrateAnimationController
    }
}

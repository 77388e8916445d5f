namespace MelleVel.Assets
{
    using UnityEngine;

    /// <summary>
    ///     Created when an item is requested, as the callback returning the result.
    /// </summary>
    public delegate void ItemCreateCallBack(GameObject gameObject);
    
}

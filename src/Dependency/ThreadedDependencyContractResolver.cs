/*
 * Defers each injection to Unity's main thread, so objects deserialized on worker threads are
 * returned before their injected members are filled.
 */
using UnityEngine;
using MelleVel.Extensions;
using UniRx;

namespace MelleVel.Dependency
{
  public class ThreadedDependencyContractResolver : DependencyContractResolver
  {
    protected override void Inject(object ResponseObject)
    {
      // Execute on main thread is important
      MainThreadDispatcher.Post((Stream) =>
      {
        base.Inject(ResponseObject);
      }, null);
    }
  }
}

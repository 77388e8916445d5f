/*
 * Json.NET contract resolver that passes deserialized objects and non-array collections to a
 * Zenject container for injection right after they are constructed. Object and collection
 * contracts get an override creator: a public parameterless constructor goes through the default
 * creator, otherwise the constructor with the fewest parameters is used. Time spent injecting adds
 * up in InjectionTime until ClearBenchmark resets it. DiContainer must be injected before any
 * deserialization.
 */
using System;
using System.Linq;
using System.Reflection;

using UniRx;

using UnityEngine;

using Zenject;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MelleVel.Dependency
{
  public class DependencyContractResolver : DefaultContractResolver
  {
    #region Injection

    [Inject]
    protected DiContainer DiContainer { get; set; }

    #endregion

    #region Properties

    public double InjectionTime { get; private set; }

    #endregion

    #region Methods

    protected override JsonArrayContract CreateArrayContract(Type ObjectType)
    {
      var contract = base.CreateArrayContract(ObjectType);

      // True arrays keep the base contract unchanged; only other collection types get an injecting
      // creator.
      if (ObjectType.IsArray)
      {
        return contract;
      }

      var objectConstructor = this.CreateOverrideCreator(contract.DefaultCreator, ObjectType);
      if (objectConstructor != null)
      {
        contract.OverrideCreator = objectConstructor;
      }

      return contract;
    }

    protected override JsonObjectContract CreateObjectContract(Type ObjectType)
    {
      var contract = base.CreateObjectContract(ObjectType);

      var objectConstructor = this.CreateOverrideCreator(contract.DefaultCreator, ObjectType);
      if (objectConstructor != null)
      {
        contract.OverrideCreator = objectConstructor;
      }

      return contract;
    }

    protected ObjectConstructor<object> CreateOverrideCreator(Func<object> DefaultCreator, Type ObjectType)
    {
      // An empty type array matches only a public parameterless constructor.
      var defaultConstructor = ObjectType.GetConstructor(new Type[] { });
      if (defaultConstructor != null)
      {
        return args =>
        {
          var ResponseObject = DefaultCreator();
          this.Inject(ResponseObject);
          return ResponseObject;
        };
      }
      else
      {
        // Get constructor infos
        var constructorInfos = ObjectType.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
          .OrderBy(e => e.GetParameters().Length).ToList();

        // Public or non-public, the fewest parameters wins: with 3- and 1-parameter constructors,
        // the 1-parameter one is chosen. With none, null leaves the contract's own creator in
        // place.
        var bestConstructor = constructorInfos.FirstOrDefault();
        return bestConstructor == null ? null : this.CreateParameterizedConstructor(bestConstructor);
      }
    }


    protected ObjectConstructor<object> CreateParameterizedConstructor(ConstructorInfo Constructor)
    {
      return Parameters =>
      {
        var ResponseObject = Constructor.Invoke(Parameters);

        this.Inject(ResponseObject);
        return ResponseObject;
      };
    }

    protected virtual void Inject(object ResponseObject)
    {
      // Start using reflection
      var StartedAt = DateTime.UtcNow;
      this.DiContainer.Inject(ResponseObject);

      // Adds seconds across calls, e.g. injections of 0.002 s and 0.003 s give 0.005.
      this.InjectionTime += DateTime.UtcNow.Subtract(StartedAt).TotalSeconds;
    }

    public void ClearBenchmark()
    {
      this.InjectionTime = 0f;
    }
    #endregion
  }
}

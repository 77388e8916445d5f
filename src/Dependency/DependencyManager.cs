/*
 * Central service for JSON conversion and dependency-injected object creation. It keeps two lazily
 * built serializer settings. The main-thread settings inject each created object at once. The
 * threaded settings use a resolver that defers injection to the main thread, so background jobs
 * can serialize and deserialize. Construct must run before any other member, because every one of
 * them reaches the DiContainer, either directly or through Create.
 */
using System;
using System.Collections;
using UnityEngine;
using Zenject;

using MelleVel.JobSystem;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using MelleVel.Persisting.Base;

using System.Collections.Generic;

using System.Runtime.Serialization.Formatters;
using MelleVel.Utils.Attributes;
using MelleVel.Extensions;
using MelleVel.Utils;
using System.Linq.Expressions;

namespace MelleVel.Dependency
{
  public class DependencyManager : BasePersistingSubManager
  {
    /// <summary>
    /// Zenject method injection stores the container that Create, Populate and both resolvers rely
    /// on.
    /// </summary>
    [Inject]
    public void Construct(DiContainer diContainer)
    {
      this.DiContainer = diContainer;
    }

    #region Serialization Fields

    protected JsonSerializerSettings mJsonSerializerSettings;
    protected JsonSerializerSettings mThreadedJsonSerializerSettings;

    #endregion

    #region Injection

    protected DiContainer DiContainer;

    #endregion

    #region Properties

    protected JsonSerializerSettings JsonSerializerSettings
    {
      get
      {
        if (this.mJsonSerializerSettings == null)
        {
          // DefaultValueHandling.Ignore omits default values when writing and skips them when
          // reading. TypeNameHandling.Auto writes a simple assembly-qualified $type only where the
          // runtime type differs from the declared type, which preserves subclasses such as the
          // reward settings.
          this.mJsonSerializerSettings = new JsonSerializerSettings()
          {
            Error = this.OnConvertError,
            ContractResolver = this.Create<DependencyContractResolver>(),

            DefaultValueHandling = DefaultValueHandling.Ignore,

            TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple,
            TypeNameHandling = TypeNameHandling.Auto,

            Formatting = Formatting.None
          };
        }

        return this.mJsonSerializerSettings;
      }
    }
    protected JsonSerializerSettings ThreadedJsonSerializerSettings
    {
      get
      {
        if (this.mThreadedJsonSerializerSettings == null)
        {
          this.mThreadedJsonSerializerSettings = new JsonSerializerSettings()
          {
            Error = this.OnConvertError,
            ContractResolver = JobManager.ExecuteOnMainThread(this.Create<ThreadedDependencyContractResolver>),

            DefaultValueHandling = DefaultValueHandling.Ignore,

            TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple,
            TypeNameHandling = TypeNameHandling.Auto,

            Formatting = Formatting.None
          };
        }

        return this.mThreadedJsonSerializerSettings;
      }
    }

    #endregion

    #region Methods

    public string Serialize(object data)
    {
      return JsonConvert.SerializeObject(data, this.JsonSerializerSettings);
    }

    public IJob Serialize(string Tag, object InputObject, Action<string> CallBack)
    {
      // Null input starts no job and returns null, and the callback is never invoked.
      if (InputObject == null)
      {
        return null;
      }

      return JobManager.StartJob("Serialize-" + Tag, this.SerializeInternal(InputObject, CallBack));
    }

    protected IEnumerator SerializeInternal(object InputObject, Action<string> CallBack)
    {
      // This serialization runs inside the job. After one yield the callback is posted to the main
      // thread, so CallBack always fires there.
      var Response = JsonConvert.SerializeObject(InputObject, this.ThreadedJsonSerializerSettings);

      yield return true;

      JobManager.ExecuteOnMainThread(() =>
      {
        CallBack.Trigger(Response);
      });
    }

    public T Deserialize<T>(string Json)
    {
      // Null or empty JSON throws instead of returning default(T).
      if (string.IsNullOrEmpty(Json))
      {
        throw new Exception("JSON Is Empty or Null");
      }

      // Reset Benchmark
      var now = DateTime.UtcNow;

      var DependencyContractResolver = this.JsonSerializerSettings.ContractResolver as DependencyContractResolver;
      // Resetting the resolver's timer first makes InjectionTime afterwards cover only this call.
      DependencyContractResolver.ClearBenchmark();

      var output = JsonConvert.DeserializeObject<T>(Json, this.JsonSerializerSettings);

      double SerializationTimeUsingStopWatch = DateTime.UtcNow.Subtract(now).TotalSeconds;

      return output;
    }

    public T DeserializeThreaded<T>(string Json)
    {
      // Unlike Deserialize, this method has no empty-input check and leaves the injection timer
      // alone.
      return JsonConvert.DeserializeObject<T>(Json, this.ThreadedJsonSerializerSettings);
    }

    /// <summary>
    /// Collects the path, message and target type for the log, each left empty when absent. Handled
    /// is never set, so Json.NET rethrows the error after logging it.
    /// </summary>
    protected void OnConvertError(object sender, ErrorEventArgs e)
    {
      var path = string.Empty;
      var target = string.Empty;
      var message = string.Empty;

      if (e != null)
      {
        if (e.ErrorContext != null)
        {
          path = e.ErrorContext.Path;

          if (e.ErrorContext.Error != null)
          {
            message = e.ErrorContext.Error.Message;
          }
        }

        if (e.CurrentObject != null)
        {
          target = e.CurrentObject.GetType().ToString();
        }
      }

      var json = Diagnostics.LogError2("DependencyManager", "Error", path, message, target);
    }

    public T Create<T>() where T : new()
    {
      return this.Create<T>(null);
    }

    public T Create<T>(Action<T> InitializeCallBack) where T : new()
    {
      // Injection runs before the callback, so InitializeCallBack already sees injected members.
      var obj = new T();

      this.DiContainer.Inject(obj);

      if (InitializeCallBack != null)
      {
        InitializeCallBack(obj);
      }

      return obj;
    }

    public void Populate<T>(T Object)
    {
      // Injects into an object that already exists, without creating a new one.
      this.DiContainer.Inject(Object);
    }

    #endregion
  }
}

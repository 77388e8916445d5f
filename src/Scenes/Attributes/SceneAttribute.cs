/*
 * Tags a class with a scene name. Only one is allowed per class, and subclasses inherit it.
 */
using System;
using UnityEngine;


namespace MelleVel.Scenes.Attributes
{
    [AttributeUsage( AttributeTargets.Class, Inherited = true, AllowMultiple = false )]
    public class SceneAttribute : Attribute
    {
        public SceneAttribute(string mSceneName)
        {
            SceneName = mSceneName;
        }

        public string SceneName { get; set; }

    }
}

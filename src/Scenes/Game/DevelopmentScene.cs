/*
 * Logs a warning on Awake, then immediately loads the scene at build index 0.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MelleVel.Scenes.Game
{
  public class DevelopmentScene : MonoBehaviour
  {
    void Awake()
    {
      Debug.LogWarning("Development Scene::Awake");
      SceneManager.LoadScene(0);
    }
  }
}

using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Singleton class. Any singleton class can simply inherit from
/// this class rather than implementing singleton template.
/// </summary>
/// <typeparam name="T">Type of the Singleton class</typeparam>

[Serializable()]
public abstract class SingletonComponent<T> : MonoBehaviour where T : SingletonComponent<T>
{
  private static T _instance;

  protected abstract void Setup();

  public static T instance
  {
    get
    {
      /* 
       * This is how lazy evaluation is done. 
       * Here the '_instance' object will be constructed
       * only at the time when it being accessed for
       * the first time.
       * */

      if (_instance == null) {
        // Creates a new GameObject named after the type and calls Setup on it.
        _instance = GameObjectUtils.InstantiateWithComponent<T>(typeof(T).Name, null);
        _instance.Setup();
      }

      return _instance;
    }

    // Assigning replaces the instance without calling Setup.
    set
    {
      _instance = value;
    }
  }

  protected void SelfDestruct()
  {
    GameObject.Destroy(this.gameObject);
    _instance = null;
  }

  /// <summary>
  /// Checks for an instance without creating one, unlike reading instance.
  /// </summary>
  public static bool Exists
  {
    get
    {
        return _instance != null;
    }
  }
}

/*
 * Calls a named parameterless instance method on each component of a GameObject that has one,
 * through cached delegates rather than reflection per call. Each send compares the current
 * component array with the cached one and rebuilds the delegate list only when they differ.
 * Lookups are cached per component, so reflection runs once per component.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

public class MessageSender
{
  private Component[] components;
  private GameObject gameObject;
  private string methodName;

  public delegate void SendMessageMethod();
	
  // This allows us to cache one delegate per component.
  private List<SendMessageMethod> methodDelegates = new List<SendMessageMethod>();
  private Dictionary<Component, SendMessageMethod> delegateForInstanceID = new Dictionary<Component, SendMessageMethod>();

  public MessageSender(GameObject gameObject, string methodName)
  {
    this.gameObject = gameObject;
    this.methodName = methodName;

    // Make a copy in case render is called before full creation
    components = gameObject.GetComponents<Component>();

    RefreshDelegates();
  }

  public void SendMessage()
  {
    Component[] newComponents = gameObject.GetComponents<Component>();
    bool refreshList = false;

    if(newComponents.Length != components.Length)
      refreshList = true;
    else
    {
      for(int i = 0; i < newComponents.Length; i++)
      {
        // Compares identity at each index, so a reordered, swapped or replaced component forces a
        // rebuild even when the count is unchanged.
        if(! ReferenceEquals(newComponents[i], components[i]))
          refreshList = true;
      }
    }

    if(refreshList)
    {
      components = newComponents;
      RefreshDelegates();
    }

    for(int i = 0; i < methodDelegates.Count; i++)
      methodDelegates[i]();

  }

  private void RefreshDelegates()
  {
    methodDelegates.Clear();

    for(int i = 0; i < components.Length; i++)
    {
      Component component = components[i];

      if(component == null)
        Debug.LogWarningf("{0} contains a null component. Check for a broken script reference.", gameObject.name);
      else
      {
        SendMessageMethod mi = null;

        if(delegateForInstanceID.ContainsKey(component))
          mi = delegateForInstanceID[component];
        else
        {
          // Only public or non-public instance overloads taking no parameters match; an overload
          // with parameters is ignored.
          MethodInfo info = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);

          if(info != null)
            mi = (SendMessageMethod)Delegate.CreateDelegate(typeof(SendMessageMethod), component, info);

          // A null is stored too, so components without the method are not reflected over again on
          // later rebuilds.
          delegateForInstanceID[component] = mi;
        }

        if(mi != null)
          methodDelegates.Add(mi);
      }
    }


  }
}

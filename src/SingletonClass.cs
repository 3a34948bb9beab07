using System;
using System.Linq;

/// <summary>
/// Singleton class. Any singleton class can simply inherit from
/// this class rather than implementing singleton template.
/// </summary>
/// <typeparam name="T">Type of the Singleton class</typeparam>

[Serializable ()]
public abstract class SingletonClass<T> where T : SingletonClass<T>, new()
{
    private static T _instance;

    protected SingletonClass()
    {
    }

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

            if (_instance == null)
            {
                // The above statement wont fail because a new() constraint 
                // has been applied to 'T'
                T t = new T();

                // Setup runs whenever _instance was null at the check, including after
                // SelfDestruct.
                if (_instance == null)
                {
                    _instance = t;
                }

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

    protected virtual void Setup() { }

    protected void SelfDestruct()
    {
        // Only clears the reference. The next read creates and sets up a new instance.
        _instance = null;
    }
}

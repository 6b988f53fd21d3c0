/*
 * Finds the scene's T object lazily for the static Instance property and caches it; when none
 * exists it logs an error and returns null.
 */
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    static private T instance;
    static public T Instance
    {
        get
        {
            if (instance == null)
            {
                 instance = (T)FindObjectOfType(typeof(T));
                 if (instance == null)
                {
                    Debug.LogError( typeof(T) + "is nothing" );
                }
            }
            return instance;
        }
    }
}

/*
 * Holds a sprite array on an object that is kept alive across scene loads.
 */
using UnityEngine;

public class AssetsHolder : MonoBehaviour
{
    public Sprite[] sprites;

    void Start()
    {
        DontDestroyOnLoad(gameObject);
    }
}

/*
 * Erases all saved PlayerPrefs keys and values as soon as the object awakes.
 */
using UnityEngine;

public class Player_restart : MonoBehaviour
{
    void Awake()
    {
        PlayerPrefs.DeleteAll();
    }
}

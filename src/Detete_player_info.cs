/*
 * Erases all saved PlayerPrefs keys and values as soon as the object awakes.
 */
using UnityEngine;

public class Detete_player_info : MonoBehaviour
{
    void Awake()
    {
        PlayerPrefs.DeleteAll();
    }
}

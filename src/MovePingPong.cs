/*
 * Moves the object back and forth along moveVector from Awake onward, using chained iTween
 * relative moves of 0.5 seconds each.
 */
using UnityEngine;
using System.Collections;

public class MovePingPong : MonoBehaviour 
{
    public Vector3 moveVector;

	void Awake() 
    {
        MoveUp();
	}
	
    void MoveUp()
    {
        // The oncomplete value is a method name looked up by string, so renaming MoveUp or
        // MoveDown breaks the loop. The object swings between its start and start + moveVector
        // with a period of one second.
        iTween.MoveAdd(gameObject, new Hashtable() { { "amount", moveVector }, { "time", 0.5f }, { "easetype", iTween.EaseType.linear }, { "oncomplete", "MoveDown" } });
    }

    void MoveDown()
    {
        iTween.MoveAdd(gameObject, new Hashtable() { { "amount", -moveVector }, { "time", 0.5f }, { "easetype", iTween.EaseType.linear }, { "oncomplete", "MoveUp" } });
    }
}

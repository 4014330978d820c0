/*
 * Input abstraction for key, axis and mouse queries, with mouse buttons identified by an integer
 * index.
 */
using UnityEngine;

public interface IInputAdapter
{
    bool GetKeyDown(KeyCode key);
    bool GetKeyUp(KeyCode key);
    float GetAxis(string axisName);

    Vector2 GetMousePosition();
    bool GetMouseButton(int button);
    bool GetMouseButtonDown(int button);
    bool GetMouseButtonUp(int button);
}

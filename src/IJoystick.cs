/*
 * Joystick contract exposing up, down and hold events, a JoystickType set through SetType, move
 * and target directions, and Init, Reset, Enable and Disable calls.
 */
using System;
using UnityEngine;

public interface IJoystick
{
    event System.Action eventJoystickUp;
    event System.Action eventJoystickDown;
    event System.Action eventJoystickHold;

    JoystickType Type { get; }
    Vector2 MoveDirection { get; }
    Vector2 TargetDirection { get; }
    bool IsEnabled { get; }
    bool IsUsed { get; }

    void SetType(JoystickType type);
    void Enable();
    void Disable();
    void Init();
    void Reset();
}

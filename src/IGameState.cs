/*
 * Game state contract with separate enter and exit calls for logic and for GUI.
 */
using UnityEngine;
using Assets._Controllable.BasicEntity;

public interface IGameState
{
    void EnterLogic();
    void ExitLogic();
    void EnterGUI();
    void ExitGUI();
}

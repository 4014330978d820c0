/*
 * Declares an empty singleton manager that adds no members of its own.
 */
using UnityEngine;
using Towers = Assets._Controllable.Tower;

namespace Assets._Manager
{
    public class TowerManager : Singleton<TowerManager>
    {
        
    }
}

/*
 * Serializable colour and light values for the character view: gradient, hero particles, ambient
 * light and directional light.
 */
using UnityEngine;

namespace _GUI._Daikon.Menu.Profile
{
    [System.Serializable]
    public class UICharacterViewSettings
    {

        public Color gradientColor;
        public Color heroParticlesColor;
        public Color ambientColor;
        public Color directionalColor;
        public float directionalIntensity;
        
    }

}

/*
 * Plain serializable record of two name strings and an icon texture.
 */
using System;
using UnityEngine;

namespace Assets._Boosts
{
  [Serializable]
  public class Boost
  {
    public string DBName;
    public string Name;
    public Texture2D Icon;
  }
}

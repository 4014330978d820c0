/*
 * Serializable pairing of a base material with a list of shader property names and textures.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MaterialTemplatePack
{
  public Material template;
  public List<MaterialTemplatePack.TextureFieldTemp> textures;

  [Serializable]
  public class TextureFieldTemp
  {
    public string paramName;
    public Texture texture;
  }
}

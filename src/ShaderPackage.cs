/*
 * Unity component holding an inspector-assigned list of shaders.
 */
using System.Collections.Generic;

using UnityEngine;

public class ShaderPackage : MonoBehaviour
{
    public List<Shader> shaderList;
}

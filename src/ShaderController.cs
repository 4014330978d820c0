/*
 * Switches the global FOW_DEBUG_ON and FOW_DEBUG_OFF shader keywords as a pair, enabling one and
 * disabling the other, so exactly one of them is active for all shaders.
 */
using UnityEngine;

public class ShaderController
{
    public static void SetFowDebug(bool on)
    {
        if (on)
        {
            Shader.EnableKeyword("FOW_DEBUG_ON");
            Shader.DisableKeyword("FOW_DEBUG_OFF");
        }
        else
        {
            Shader.EnableKeyword("FOW_DEBUG_OFF");
            Shader.DisableKeyword("FOW_DEBUG_ON");
        }
    }
}

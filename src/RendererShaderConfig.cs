/*
 * A serializable record tying a renderer to two shaders, main and dissolve, filled through its
 * constructor or the inspector.
 */
using UnityEngine;

[System.Serializable]
public class RendererShaderConfig
{
	public Renderer renderer;
	public Shader mainShader;
	public Shader dissolveShader;

	public RendererShaderConfig(Renderer renderer, Shader mainShader, Shader dissolveShader)
	{
		this.renderer = renderer;
		this.mainShader = mainShader;
		this.dissolveShader = dissolveShader;
	}
}

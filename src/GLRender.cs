/*
 * Draws the pixel renderer's output with immediate-mode GL after Unity finishes its normal
 * rendering each frame. One material is built lazily and shared by every instance through a static
 * field; it blends by alpha, does not cull and does not write depth.
 */
using UnityEngine;


public class GLRender : MonoBehaviour {
	static Material lineMaterial;
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	static Material CreateLineMaterial()
	{
		if (!lineMaterial)
		{
			// Unity has a built-in shader that is useful for drawing
			// simple colored things.
			lineMaterial = new Material(Shader.Find("Hidden/Internal-Colored"));
			// Keeps the material out of the hierarchy and out of saved scenes.
			lineMaterial.hideFlags = HideFlags.HideAndDontSave;
			// Turn on alpha blending
			lineMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
			lineMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
			// Turn backface culling off
			lineMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
			// Turn off depth writes
			lineMaterial.SetInt("_ZWrite", 0);
		}
		return lineMaterial;
	}
	
	// Will be called after all regular rendering is done
	void OnRenderObject()
	{
		CreateLineMaterial();
		// Apply the line material
		lineMaterial.SetPass(0);
		
		GL.PushMatrix();
		
		GL.Begin(GL.TRIANGLES);

		// The rasterizer is reset to the origin and unit scale before Draw. Draw runs between
		// GL.Begin and GL.End, so any vertices it issues form triangles with this material.
		Rasterizer r = PixelRender.Instance.Rasterizer;
		r.SetCenter(Vector3.zero, false);
		r.SetScale(1f);

		PixelRender.Instance.Draw();

		GL.End();
		GL.PopMatrix();
	}
}

/*
 * Swaps every body renderer between one shared "mystery" material and the materials it had before.
 * InitializeDefaultMaterials must run first, because setNormalPreview restores from the array it
 * fills.
 */
using UnityEngine;

public class MysteryLook : MonoBehaviour
{
	public Material mysteryMat;

	public Renderer[] bodyRenderers = new Renderer[0];

	/// <summary>
	/// Holds one entry per body renderer, at the same index, and is captured by
	/// InitializeDefaultMaterials.
	/// </summary>
	public Material[] defaultMaterials;

	private void Start()
	{
	}

	/// <summary>
	/// Returns itself so the call can be chained.
	/// </summary>
	public MysteryLook InitializeDefaultMaterials()
	{
		defaultMaterials = new Material[bodyRenderers.Length];
		for (int i = 0; i < bodyRenderers.Length; i++)
		{
			defaultMaterials[i] = bodyRenderers[i].material;
		}
		return this;
	}

	public void setMysteryPreview()
	{
		for (int i = 0; i < bodyRenderers.Length; i++)
		{
			bodyRenderers[i].material = mysteryMat;
		}
	}

	public void setNormalPreview()
	{
		for (int i = 0; i < bodyRenderers.Length; i++)
		{
			bodyRenderers[i].material = defaultMaterials[i];
		}
	}
}

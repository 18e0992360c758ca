/*
 * Highlights a mesh by writing a highlight colour into the renderer's _EmissionColor through a
 * material property block, and removes it by clearing that block.
 */
using UnityEngine;

public class HandleHighLighter : MonoBehaviour
{
    public Color hightlightColor;
    public MeshRenderer meshRenderer;

    public bool _isHighlighted;

    public MaterialPropertyBlock block;

    private void Awake()
    {
        block = new MaterialPropertyBlock();
        // Overwrites any renderer assigned in the Inspector with the one on this object.
        meshRenderer = gameObject.GetComponent<MeshRenderer>();
    }

    [ContextMenu("StartHightLight")]
    public void StartHighlight()
    {
        GetPropertyBlock();
        block.SetColor("_EmissionColor", hightlightColor);
        SetPropertyBlock();
        _isHighlighted = true;
    }
    
    [ContextMenu("StopHightLight")]
    public void StopHighlight()
    {
        GetPropertyBlock();
        // Clear drops every property in the block, not just the emission colour.
        block.Clear();
        SetPropertyBlock();
        _isHighlighted = false;
    }

    private void GetPropertyBlock()
    {
        if (block == null)
        {
            block = new MaterialPropertyBlock();
        }
        meshRenderer.GetPropertyBlock(block);
    }

    private void SetPropertyBlock()
    {
        meshRenderer.SetPropertyBlock(block);
    }
}

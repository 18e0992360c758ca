/*
 * Highlights an object by setting the _BaseColor of each of its renderer's materials to a fixed
 * signal yellow from the colour manager, and restores the colours saved in Awake. Pointer enter
 * and exit drive this when setOnMouseHover is set, and ToggleHighlight lets other code choose.
 */
using System.Linq;
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;
using UnityEngine.EventSystems;

public class ObjectHighlighter : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private bool setOnMouseHover = true;

    private Material[] _objectMaterials;

    private Color[] _originalColors;
    private bool _isHighlighted;

    public bool IsHighlighted => _isHighlighted;

    private void Awake()
    {
        // Renderer.materials returns per-renderer material instances, so colour changes here do
        // not touch shared material assets.
        _objectMaterials = GetComponent<Renderer>().materials;

        _originalColors = _objectMaterials.Select(m => m.GetColor("_BaseColor")).ToArray();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (setOnMouseHover)
            StartHighlight();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (setOnMouseHover)
            StopHighlight();
    }

    public void StartHighlight()
    {
        foreach (var mat in _objectMaterials)
        {
            mat.SetColor("_BaseColor", StudioColorManager.GetColor(StudioColorTags.SignalYellow500));
        }

        _isHighlighted = true;
    }

    public void StopHighlight()
    {
        for (int i = 0; i < _objectMaterials.Length; i++)
        {
            // Indexes line up because _originalColors was built from this same array in the same
            // order.
            _objectMaterials[i].SetColor("_BaseColor", _originalColors[i]);

        }

        _isHighlighted = false;
    }

    public void ToggleHighlight(bool toggle)
    {
        if (toggle)
        {
            StartHighlight();
        }
        else
        {
            StopHighlight();
        }
    }
}

/*
 * Property with a change event that exposes the game object it belongs to.
 */
using System;
using UnityEngine;

public interface ISerializedProperty
{
    event EventHandler onValueChanged;
    
    GameObject gameObject { get; }
}

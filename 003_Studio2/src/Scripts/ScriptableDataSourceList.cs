using Entities.Abstractions.Generics;
using UnityEngine;

/// <summary>
/// Defines a ScriptableDataSourceList template that can be used as easily as an EventList and it is serializable.
/// </summary>
/// <typeparam name="T">Type of the elements we want on the DataSourceList.</typeparam>
public abstract class ScriptableDataSourceList<T> : ScriptableObject
{
    /// <summary>
    /// The EventList that holds all the information that might be stored on a ScriptableDataSourceList.
    /// </summary>
    public EventList<T> source = new EventList<T>();
}

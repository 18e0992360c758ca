using System;

namespace StudioRuntimes
{
    /// <summary>A change another user made to a scene element, by the path of the changed property
    /// ("&lt;kind&gt;/&lt;element id&gt;/&lt;property&gt;", the kind being take, component, action or entity).</summary>
    public class SerializedPropertyChange : EventArgs
    {
        public string path { get; }

        public SerializedPropertyChange(string path)
        {
            this.path = path;
        }

        public PropertyChangeObjectType GetChangeType() => path.Split('/')[0] switch
        {
            "take" => PropertyChangeObjectType.Take,
            "component" => PropertyChangeObjectType.Component,
            "action" => PropertyChangeObjectType.ActionInstance,
            _ => PropertyChangeObjectType.Edit,
        };
    }
}

/*
 * Secondary selection state and the relationship behind it; setting the state defaults the
 * relationship to None.
 */
namespace Assets.Studio2.Scripts.Views.SceneView
{
    public interface ISecondarySelectable
    {
        public Relationship SelectionRelationship { get; }
        
        bool IsSecondarySelected { get; }

        void SetSecondarySelected(
            bool state, Relationship relationship = Relationship.None);
    }
}

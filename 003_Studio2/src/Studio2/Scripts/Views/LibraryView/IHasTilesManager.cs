/*
 * Lets an implementer hand out its MotionLibraryTilesManager through one getter.
 */
using Studio2.Scripts.Views.LibraryView.TileManagement;

namespace Studio2.Scripts.Views.LibraryView
{
    public interface IHasTilesManager
    {
        MotionLibraryTilesManager GetTilesManager();
    }
}

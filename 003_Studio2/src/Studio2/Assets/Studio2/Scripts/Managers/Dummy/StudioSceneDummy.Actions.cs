using System.Threading.Tasks;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Persistence;

namespace Assets.Studio2.Scripts.Managers.Dummy
{
    public partial class StudioSceneDummy
    {
        /// <summary>
        /// Puts a live action into the world and marks it as syncing, as the offline scene does with its other elements.
        /// </summary>
        /// <param name="action">Live action to create.</param>
        /// <returns>Task returning true once the action is in the world.</returns>
        public Task<bool> CreateAction(BaseLiveAction action)
        {
            world.Add(action);
            action.SetIsSyncing(true);
            return Task.FromResult(world.animation.sceneLiveActions.Contains(action));
        }
    }
}

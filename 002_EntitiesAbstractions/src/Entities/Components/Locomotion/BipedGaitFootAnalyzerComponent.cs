using System.Linq;
using System.Numerics;

namespace Entities.Components.Locomotion {
    /// <summary>One foot of a biped, on the foot bone's entity: where its lowest point and its centre are (the foot with
    /// its toes), and whether it is locked to the floor, as the foot locks of the played motion say.</summary>
    public class BipedGaitFootAnalyzerComponent : EntityComponent {
        private bool _isLocked;

        public bool isLocked {
            get => _isLocked;
            set => SetProperty(ref _isLocked, value, nameof(isLocked));
        }

        /// <summary>The lowest world point of the foot and its toes.</summary>
        public Vector3 LowestWorldPoint() => entity.GetHierarchy().Select(e => e.transform.position).OrderBy(p => p.Y).First();

        /// <summary>The mean world point of the foot and its toes.</summary>
        public Vector3 FootCenterWorldPoint() {
            var points = entity.GetHierarchy().Select(e => e.transform.position).ToList();
            return points.Aggregate(Vector3.Zero, (sum, p) => sum + p) / points.Count;
        }
    }
}

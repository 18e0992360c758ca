using System;
using Entities.Helper;
using UnityEngine;

namespace Assets.Studio2.Scripts.Managers
{
    /// <summary>The pictures tooltips show (for each actor profile measurement, where it is taken on the body), set in its scene.</summary>
    public class TooltipImageManager : MonoBehaviour
    {
        private static TooltipImageManager s_instance;

        [SerializeField]
        private TooltipImageManagerConfig _config = new TooltipImageManagerConfig();

        public static TooltipImageManagerConfig Config => s_instance?._config;

        private void Awake()
        {
            s_instance = this;
        }

        [Serializable]
        public class TooltipImageManagerConfig
        {
            public SerializedDictionary<ActorDimension, Sprite> ActorProfileDimensions = new SerializedDictionary<ActorDimension, Sprite>();
        }
    }
}

using System;
using UnityEngine;

namespace Studio.Tests.Timeline
{
    /// <summary>Entry prefabs as the scene's assets hold them: kept under one inactive object, so they never run.</summary>
    static class Prefabs
    {
        static readonly GameObject assets = Inactive();
        static GameObject Inactive() { var a = new GameObject("timeline assets"); a.SetActive(false); return a; }

        public static T Of<T>(params Type[] more) where T : Component
        {
            var go = new GameObject(typeof(T).Name, typeof(RectTransform));
            go.transform.SetParent(assets.transform);
            foreach (var t in more) go.AddComponent(t);
            return go.AddComponent<T>();
        }
    }
}

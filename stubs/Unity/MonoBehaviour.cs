// Stands in for UnityEngine.MonoBehaviour: a Behaviour with coroutines.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// The coroutine starts even when the object is inactive, unlike Unity, which refuses to
        /// start it and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopAllCoroutines() => PlayerLoop.StopCoroutines(this);
    }
}

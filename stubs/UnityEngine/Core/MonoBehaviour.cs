// Stand-in for Unity's MonoBehaviour (UnityEngine): script base; messages are found by reflection (see Messages), coroutines run by Coroutines.
using System.Collections;
using UnityStandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
    }
}

// Stand-in for the SmoothTrail effect (a trail drawn behind a moving object): nothing is drawn,
// it keeps whether it emits and how long its trail lives.
using UnityEngine;

namespace MeltaRa.Effects.Trails
{
    public class TrailData
    {
        public float Lifetime = 1f;
    }

    public class SmoothTrail : MonoBehaviour
    {
        public bool Emit = true;
        public TrailData TrailData = new TrailData();

        // Drops the trail drawn so far (none here) and sets whether a new one is emitted.
        public void ClearSystem(bool emitState)
        {
            Emit = emitState;
        }
    }
}

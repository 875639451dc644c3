// Stand-in for the outline effect component (namespace OL), written from the calls in src/: the game only finds it
// and switches it on and off (Behaviour.enabled); nothing is drawn.
using UnityEngine;

namespace OL
{
    public class Outline : MonoBehaviour
    {
    }
}

// Stand-in for RayFire (namespace RayFire), written from the calls in src/: the game only keeps lists of RayfireRigid
// bodies, so it is a plain component; demolition does nothing visible.
using UnityEngine;

namespace RayFire
{
    public class RayfireRigid : MonoBehaviour
    {
    }
}

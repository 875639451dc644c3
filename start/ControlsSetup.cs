using UnityEngine;

namespace Start
{
    /// <summary>
    /// What GameScene holds for the in-game controls: the ground the castles stand on, a solid
    /// floor (SettingsHelper.FloorMask's layer) that a carried object's placement ray meets in front
    /// of its carrier.
    /// </summary>
    public static class ControlsSetup
    {
        public static void Build()
        {
            var ground = new GameObject("Ground");
            ground.layer = 9;
            ground.transform.position = new Vector3(0, -0.55f, 0);
            ground.AddComponent<BoxCollider>().size = new Vector3(200, 1, 200);
        }
    }
}

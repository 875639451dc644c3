using Newtonsoft.Json;
using UnityEngine;

namespace Start
{
    /// <summary>
    /// GameScene's TutorialHelper as its inspector held it: the missions, the trash step and the
    /// texts of burned and broken output come from a data file, and the instruction boxes go into
    /// their panel on the canvas. TutorialHelper removes itself when the match is not a tutorial.
    /// </summary>
    public static class TutorialSetup
    {
        /// <summary>TutorialHelper's inspector values (Missions, TrashTutorialStep, BurnedItemKey, BrokenItemKey).</summary>
        public const string DataPath = "Data/Tutorial";

        public static void Build(Transform canvas)
        {
            var helper = new GameObject("TutorialHelper").AddComponent<TutorialHelper>();
            JsonConvert.PopulateObject(Resources.Load<TextAsset>(DataPath).text, helper);
            helper.InstructionsPanel = Scenes.Ui<RectTransform>("InstructionsPanel", canvas);
        }
    }
}

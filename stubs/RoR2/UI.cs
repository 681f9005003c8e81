// Stand-in for the game's HUD and character-select pieces (not the game's code): the objects the mod's HUD code attaches to; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.UI
{
    public class MPEventSystem : UnityEngine.EventSystems.EventSystem { }

    public class BuffDisplay : MonoBehaviour { public GameObject buffIconPrefab; }
    /// <summary>
    /// Empty here, whereas the game's skill icon shows a skill's icon, cooldown and stock.
    /// </summary>
    public class SkillIcon : MonoBehaviour { }

    public class HUD : MonoBehaviour
    {
        public GameObject mainContainer;
        public BuffDisplay buffDisplay;
        public SkillIcon[] skillIcons = new SkillIcon[0];
        public LocalUser localUserViewer;
        public GameObject targetBodyObject { get; set; }
        public CharacterMaster targetMaster;

        // Hooked through On.RoR2.UI.HUD.Awake.
        void Awake() => On.RoR2.UI.HUD.Invoke_Awake(this, self => self.AwakeCore());
        void AwakeCore()
        {
            if (!mainContainer)
            {
                mainContainer = new GameObject("MainContainer", typeof(RectTransform));
                mainContainer.transform.SetParent(transform, false);
            }
            if (!buffDisplay)
            {
                var b = new GameObject("BuffDisplayRoot", typeof(RectTransform));
                b.transform.SetParent(mainContainer.transform, false);
                buffDisplay = b.AddComponent<BuffDisplay>();
                buffDisplay.buffIconPrefab = new GameObject("BuffIcon", typeof(RectTransform));
            }
            if (skillIcons.Length == 0)
            {
                // The game's four skill icons, 64 wide, side by side in one holder.
                var holder = new GameObject("SkillIconContainer", typeof(RectTransform));
                holder.transform.SetParent(mainContainer.transform, false);
                skillIcons = new SkillIcon[4];
                for (int i = 0; i < 4; i++)
                {
                    var icon = new GameObject("SkillIcon" + i, typeof(RectTransform));
                    icon.transform.SetParent(holder.transform, false);
                    ((RectTransform)icon.transform).sizeDelta = new Vector2(64f, 64f);
                    icon.transform.localPosition = new Vector3(-140f + i * 72f, 0f, 0f);
                    skillIcons[i] = icon.AddComponent<SkillIcon>();
                }
            }
        }
    }

    /// <summary>
    /// Only holds its fields here. The game's indicator moves itself to track the target on screen
    /// and switches between the inside-view and outside-view objects.
    /// </summary>
    public class PositionIndicator : MonoBehaviour
    {
        public Transform targetTransform;
        public GameObject insideViewObject, outsideViewObject;
    }
}

namespace RoR2.SurvivorMannequins
{
    public class SurvivorMannequinSlotController : MonoBehaviour { public NetworkUser networkUser; }
}

namespace RoR2.Orbs { public class Orb { } }
namespace RoR2.Stats { public class StatDef { } }
namespace RoR2.EntityLogic { public class DelayedEvent : MonoBehaviour { } }
namespace RoR2.Networking { public class NetworkManagerSystem { } }

// Stand-in for the game's HUD and character-select pieces (not the game's code): the objects the mod's HUD code attaches to; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.UI
{
    public class MPEventSystem : UnityEngine.EventSystems.EventSystem { }

    public class BuffDisplay : MonoBehaviour { public GameObject buffIconPrefab; }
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
        }
    }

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

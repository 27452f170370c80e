/*
 * Scene component that initializes DialogSystemInternal with its database and optional quest
 * lookup on Awake, then ticks it every frame. With AutoUpdate off it disables itself, leaving the
 * ticking to other code.
 */
using UnityEngine;

using ObvoLin.Quests;

namespace ObvoLin.DialogSystem
{
    public class DialogSystem : MonoBehaviour
    {
        public bool AutoUpdate = true;
        public ConversationDatabase Database;
        public QuestLookup Quests;

        private void Awake()
        {
            DialogSystemInternal.Init(Database);

            if (Quests != null)
            {
                Quests.Init();
            }

            if (!AutoUpdate)
            {
                this.enabled = false;
            }
        }

        // Update is called once per frame
        private void Update()
        {
            DialogSystemInternal.Update(Time.deltaTime);
        }
    }
}

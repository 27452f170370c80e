using System;
using UnityEngine;

namespace ObvoLin.Quests {
	/// <summary>
	/// The game's quests, each with its state.
	/// </summary>
	[CreateAssetMenu(menuName = "ObvoLin/Quests/QuestLookup")]
	public class QuestLookup : ScriptableObject {
		[Serializable]
		public class Quest {
			public string Name;
			public QuestState State;
		}

		public Quest[] Quests;

		/// <summary>
		/// Readies the quests for a new run: every quest back to Inactive.
		/// </summary>
		public void Init() {
			foreach(var q in Quests)
				q.State = QuestState.Inactive;
		}
	}
}

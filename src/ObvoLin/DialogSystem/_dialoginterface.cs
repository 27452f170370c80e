/*
 * Declares the contracts linking dialog parts: a response menu reports a chosen DialogChoice or a
 * SkipType, conversation listeners and editors hear node and event changes, an inventory listener
 * hears item changes, and a speaker plays and stops dialog audio for lipsync actors registered by
 * int id. The serializable structs group choices by ID and hold lists of skip settings.
 */
using System;
using ObvoLin.Audio;
using ObvoLin.Lipsync;
using ObvoLin.UpdateManager;
using UnityEngine;
using static ObvoLin.Audio.AudioManagerInternal;

namespace ObvoLin.DialogSystem {
	public interface IResponseMenuListener {
		void ResponseSelected(DialogChoice c);
		void DialogSkipped(SkipType t);
	}

	public interface IConversationEditor {
		public void DisplayingNode(Conversation conversation, int nodeID, bool displaying);
	}
	
	public interface IConversationListener {
		public void OnConversationEvent(Conversation conversation, Conversation.ConversationEventData eventData);
		public void OnNodeEntered(int nodeID);
	}

	public interface IInventoryListener {
		void OnItemRecieved(InventoryItem item);
		void OnItemRemoved(InventoryItem item);
		void OnInventoryReset();
	}

	public struct Subtitle {
		public bool Localized;
		public string Text;
		public DialogAudioReference AudioReference;
		public int Priority;
	}
	
	public interface IDialogSpeaker {
		/// <summary>
		/// The returned reference is what the one-argument StopDialog takes to stop that line; the
		/// parameterless overload takes none.
		/// </summary>
		DialogAudioReference PlayDialog(DialogPlayData r);
		void StopDialog(DialogAudioReference r);
		void StopDialog();
		void ConversationStarted(ConversationController c);
		void ConversationFinished(ConversationController c);
		void RegisterLipsyncActor(int id, LipsyncBehaviour a);
		void UnregisterLipsyncActor(int id);
		void SetCurrentLipsyncActor(int id);
		ILookTarget lookTarget { get; }
	}
	
	[Serializable]
	public struct DialogChoiceConfiguration {
		public int ID;
		public string Description;
		public DialogChoice[] Choices;
	};
	
	[Serializable]
	public struct SkipConfigurations {
		public SkipConfiguration[] Skips;
	}
}

/*
 * A ScriptableObject describing one dialog line: its FMOD sound name, folder, optional lipsync
 * data, length and subtitle key. Its virtual members let subclasses resolve to another reference
 * and report a different length.
 */
using ObvoLin.Lipsync;
using UnityEngine;

namespace ObvoLin.Audio
{
    [CreateAssetMenu(menuName = "ObvoLin/Audio/DialogReference")]
    public class DialogReference : ScriptableObject
    {
        public string DialogName;
        public string FMODName;
        public string FolderPath;
        public LipsyncedAudio Lipsync;

        public float DialogLength;
        public string SubtitleKey;

        public bool hasSubtitle
        {
            get { return !string.IsNullOrEmpty(SubtitleKey); }
        }

        public void SetPath(string dialogName, string folderPath, string fmodName)
        {
            DialogName = dialogName;
            FolderPath = folderPath;
            FMODName = fmodName;
        }

        /// <summary>
        /// A plain reference plays itself; PlayDialog calls this so subclasses can substitute a
        /// chosen variation.
        /// </summary>
        public virtual DialogReference GetReference()
        {
            return this;
        }

        /// <summary>
        /// Reports the stored DialogLength and always succeeds.
        /// </summary>
        public virtual bool Verify(out float length)
        {
            length = DialogLength;
            return true;
        }

        public void UpdateLength(float l)
        {
        }

        public AudioClip GetAudioClipEditor()
        {
            return null;
        }

        public virtual float GetLengthForEditor()
        {
            return DialogLength;
        }
    }
}

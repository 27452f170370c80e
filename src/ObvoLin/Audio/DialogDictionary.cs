/*
 * Declares a serializable string-keyed dictionary of DialogReference assets. Also declares a
 * ScriptableObject that holds one as the project's dialog lookup, with constant asset paths and an
 * addressables group name.
 */
using UnityEngine;
using ObvoLin.Utils;

namespace ObvoLin.Audio
{
    [System.Serializable]
    public class DialogDictionary : SerializableDictionary<string, DialogReference>
    {
    }

    //Used to store a main lookup for all dialog in the project
    public class DialogLookup : ScriptableObject
    {
        public const string ASSET_CREATE_FOLDER = "Assets/Audio/Dialog/";
        public const string ASSET_CREATE_PATH = ASSET_CREATE_FOLDER + "Dialog_Lookup.asset";

        public const string DIALOG_PATH_FULL = "Assets/Audio/Dialog/Dialog/default/";
        /// <summary>
        /// The same folder as DIALOG_PATH_FULL without the leading Assets.
        /// </summary>
        public const string DIALOG_PATH = "/Audio/Dialog/Dialog/default/";
        public const string DIALOG_REF_PATH = "/Audio/Dialog/DialogRefs/";
        public const string ADDRESSABLE_ASSETS_GROUP = "dialog-assets";

        public DialogDictionary m_dialogEntries;
    }
}

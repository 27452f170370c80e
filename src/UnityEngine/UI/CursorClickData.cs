namespace UnityEngine.UI
{
    /// <summary>
    /// What a cursor click on a selectable did: its interaction type (-1 when the click does
    /// nothing, as on a CursorBlocker) and any data the selectable passes along.
    /// </summary>
    public struct CursorClickData
    {
        public int interactionType;
        public object data;
    }
}

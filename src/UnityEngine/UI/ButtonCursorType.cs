namespace UnityEngine.UI
{
    /// <summary>
    /// The cursor shown over a selectable, read as an int through ICursorSelectable.cursorType.
    /// </summary>
    public enum ButtonCursorType
    {
        UIArrow
    }
}

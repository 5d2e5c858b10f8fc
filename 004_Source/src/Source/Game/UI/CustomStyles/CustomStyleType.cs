/*
 * Lists four text style kinds; Body is the zero value.
 */
namespace Source.Game.UI.CustomStyles
{
    public enum CustomStyleType
    {
        Body,
        Caps,
        Header,
        ImportantText
    }
}

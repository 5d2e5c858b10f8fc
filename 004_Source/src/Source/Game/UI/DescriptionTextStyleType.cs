/*
 * Lists five description text styles; Caps is 4 here but 1 in CustomStyleType.
 */
namespace Source.Game.UI
{
    public enum DescriptionTextStyleType
    {
        Body,
        Important,
        Header,
        Magnetic,
        Caps
    }
}

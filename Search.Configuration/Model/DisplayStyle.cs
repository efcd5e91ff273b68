/*
 * Layout styles for a category; CategoryDisplayInfo treats Unknown, the zero value, as invalid.
 */
namespace Search.Configuration.Model
{
    public enum DisplayStyle
    {
        Unknown,
        Thumbnail,
        Web,
        Text,
        IconAndText,
        Music,
        Video,
        App,
        TitleAndDescription,
        MultipleColumnText,
        File,
        History,
        Mock,
        Games,
        LargeIcon,
        Icons,
        Widgets
    }
}
